/*
 * Wipes stored player data. ClearAuthData deletes only the five prefixed login keys and does not
 * save, so callers must save afterwards. FullReset deletes all PlayerPrefs and the install
 * sentinel file, saves, and can optionally reload the login scene.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Centralized cleanup for player data (PlayerPrefs) and local markers.
/// Call FullReset() when you want to wipe everything and return to a fresh state.
/// </summary>
public static class PlayerDataUtility
{
    private static readonly string SentinelFileName = "install.sentinel";

    public static string GetSentinelPath()
    {
        // Builds the path under Application.persistentDataPath; FullReset deletes whatever file
        // exists at this path.
        return Path.Combine(Application.persistentDataPath, SentinelFileName);
    }

    public static void ClearAuthData()
    {
        string prefix = "lormelin_pxjr_global_";

        PlayerPrefs.DeleteKey(prefix + "token");
        PlayerPrefs.DeleteKey(prefix + "email");
        PlayerPrefs.DeleteKey(prefix + "password");
        PlayerPrefs.DeleteKey(prefix + "name");
        PlayerPrefs.DeleteKey(prefix + "grade");
    }

    public static void FullReset(bool reloadLoginScene = true)
    {
        try
        {
            PlayerPrefs.DeleteAll();

            string sentinelPath = GetSentinelPath();
            if (File.Exists(sentinelPath))
            {
                File.Delete(sentinelPath);
            }

            PlayerPrefs.Save();
        }
        catch (Exception ex)
        {
            // Failures are only logged, so the scene reload below still runs even if deleting or
            // saving threw.
            Debug.LogWarning("FullReset exception: " + ex.Message);
        }

        if (reloadLoginScene)
        {
            try
            {
                SceneManager.LoadScene("LoginScene");
            }
            catch (Exception ex)
            {
                Debug.LogWarning("Could not load LoginScene after reset: " + ex.Message);
            }
        }
    }
}
