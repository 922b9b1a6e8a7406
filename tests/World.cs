// Test helper: a fresh world per test — its own data folder, the boot scene, and optionally the API server stand-in.
using System;
using System.IO;
using ServerStandIn;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public sealed class World : IDisposable
    {
        public ApiServer Server { get; }
        public string DataPath { get; } = Path.Combine(Path.GetTempPath(), "lormelin-test-" + Guid.NewGuid().ToString("N"));

        public World(bool server = true, double tokenLifetime = 3600)
        {
            Directory.CreateDirectory(DataPath);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataPath);
            if (server)
            {
                Server = ApiServer.Start(tokenLifetimeSeconds: tokenLifetime);
                UnityWebRequest.UrlMap = $"https://api.example/={Server.BaseUrl};https://app.example/={Server.BaseUrl}";
            }
            else UnityWebRequest.UrlMap = "https://api.example/=http://127.0.0.1:9/;https://app.example/=http://127.0.0.1:9/";
            BootScene.Setup();
        }

        /// <summary>Starts the boot scene and runs until the app settles in the named scene.</summary>
        public void Boot(string untilScene = null)
        {
            Engine.Start(BootScene.Name);
            if (untilScene != null) Assert.True(RunUntilScene(untilScene), "never reached " + untilScene);
        }

        /// <summary>Logs in through the app's own call and stores the token, role and active grade as Login does.</summary>
        public static void LogIn(string email = "lea.martin@example.org", string password = "Lea-2024")
        {
            GameManager.Instance.lormelinApi.StartCoroutine(LormelinApi.PostSignUpLogin(d =>
            {
                PlayerPrefs.SetString("lormelin_pxjr_global_token", d["token"]);
                PlayerPrefs.SetString("lormelin_pxjr_global_role", d["role"]);
                PlayerPrefs.SetInt("lormelin_pxjr_global_activeGrade", d["activeGrade"]);
            }, new SimpleJSON.JSONObject { ["email"] = email, ["password"] = password }, true));
            Engine.Frame();
        }

        /// <summary>Logs in, then boots again with the stored token, as a returning user: the app opens MainMenuScene.</summary>
        public static World AtMainMenu(string email = "lea.martin@example.org", string password = "Lea-2024")
        {
            var world = new World();
            world.Boot("LoginScene");
            LogIn(email, password);
            PlayerPrefs.Save();
            BootScene.Setup();
            world.Boot("MainMenuScene");
            return world;
        }

        public static string Scene => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;

        public static bool RunUntilScene(string scene, float seconds = 20f) => Engine.RunUntil(() => Scene == scene, seconds);

        // Whether AudioManager's source for the named sound is playing.
        public static bool Playing(string sound) => Array.Exists(Challenges.Scripts.AudioManager.Instance.GetComponents<AudioSource>(),
            s => s.clip && s.clip.name == sound && s.isPlaying);

        public void Dispose()
        {
            Engine.Reset();
            Server?.Dispose();
            try { Directory.Delete(DataPath, true); } catch (IOException) { }
        }
    }
}
