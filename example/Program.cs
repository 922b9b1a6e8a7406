// Starts the app on the engine stand-in: the boot scene, then frames until the app quits or the time is up.
using System;
using System.Globalization;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 10f;
        BootScene.Setup();
        Engine.Start(BootScene.Name);
        Engine.RunUntil(() => Engine.QuitRequested, seconds);
        Console.WriteLine("Active scene: " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        return 0;
    }
}
