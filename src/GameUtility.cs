/*
 * Shared constants and static helpers used across scenes. It holds the PlayerPrefs key prefixes
 * that other scripts join with a suffix, a per-level colour table, and the activity and mission
 * type lists. It also has a phone check, sprite loading from Resources with a two-step fallback,
 * and a lookup of scene names in build settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class GameUtility
{
    // Global PlayerPrefs
    public const string PlayerPrefKeyGlobal = "lormelin_pxjr_global_";
    public const string PlayerPrefKeySettings = "lormelin_pxjr_settings_";
    public const string PlayerPrefKeyQuiz = "lormelin_pxjr_quiz_";
    
    /// <summary>
    /// There are 13 entries, and several share identical values (CE1 and 5e; CM1, Première,
    /// Terminale and StB1), so a colour cannot be mapped back to a single level.
    /// </summary>
    public static readonly List<Color> LevelsColors = new List<Color>
    {
        new Color(0.8f,0,1, 1), // CP
        new Color(0.5f,1,0.5f, 1), // CE1
        new Color(1,0.7f,0, 1), // CE2
        new Color(0,0.75f,1, 1), // CM1
        new Color(1,0,0, 1), // CM2
        new Color(1,0.5f,0, 1), // 6e
        new Color(0.5f,1,0.5f, 1), // 5e
        new Color(1,0.5f,0.4f, 1), // 4e
        new Color(0.4f,0.5f,1, 1), // 3e
        new Color(1,0,0.5f, 1), // Seconde
        new Color(0,0.75f,1, 1), // Première
        new Color(0,0.75f,1, 1), // Terminale
        new Color(0,0.75f,1, 1), // StB1
    };

    public static readonly List<string> ActivityTypes = new List<string>
    {
        "discover",
        "guided",
        "production",
        "evaluation"
    };


    public static readonly List<string> MissionTypes = new List<string>
    {
        "discover",
        "guided",
        "production1",
        "production2",
        "production3"
    };

    /// <summary>
    /// A Handheld device type is enough on its own. Otherwise only Android counts, and only when
    /// GameManager's deviceType is not "PC". On other platforms the &amp;&amp; short-circuits, so
    /// GameManager.Instance is never touched.
    /// </summary>
    public static bool IsPhone()
    {
        if (SystemInfo.deviceType == DeviceType.Handheld)
        {
            return true;
        }
        
        return Application.platform == RuntimePlatform.Android && !(GameManager.Instance.deviceType == "PC");
    }

    /// <summary>
    /// Sprites are resolved in order: resourcePath plus the image name, then defaultImage, then
    /// "logo_pixel_junior". A null or destroyed Image makes the call do nothing.
    /// </summary>
    public static void LoadLocalImage(string resourcePath, string image, Image imageObject, string defaultImage = "")
    {
        // Check if the Image component exists
        if (!imageObject)
        {
            return;
        }
        
        // Check if the image name is valid
        if (string.IsNullOrEmpty(image))
        {
            // An empty defaultImage skips its lookup, so the fixed logo is used directly.
            var backgroundSprite = !string.IsNullOrEmpty(defaultImage) ? Resources.Load<Sprite>(defaultImage) : null;
            imageObject.sprite = backgroundSprite ? backgroundSprite : Resources.Load<Sprite>("logo_pixel_junior");
            return;
        }
        
        // Get the image name without the file extension (such as ".png")
        var extensionIndex = image.LastIndexOf('.');
        // Resources paths take no extension, and LastIndexOf strips only the last one. For
        // example, "Backgrounds/" with "forest.png" loads "Backgrounds/forest", and "a.b.png"
        // becomes "a.b".
        var imageName = extensionIndex >= 0 ? image.Substring(0, extensionIndex) : image;
        var activityBg = Resources.Load<Sprite>(resourcePath + imageName);
        if (activityBg)
        {
            imageObject.sprite = activityBg;
        }
        else
        {
            var backgroundSprite = !string.IsNullOrEmpty(defaultImage) ? Resources.Load<Sprite>(defaultImage) : null;
            imageObject.sprite = backgroundSprite ? backgroundSprite : Resources.Load<Sprite>("logo_pixel_junior");
        }
    }
    
    /// <summary>
    /// Only the file name is compared, case-sensitively, with folder and extension dropped. For
    /// example, "Assets/Scenes/QuizScene.unity" matches "QuizScene".
    /// </summary>
    public static bool SceneExists(string sceneName)
    {
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
            string scene = Path.GetFileNameWithoutExtension(scenePath);
            if (scene == sceneName) return true;
        }
        return false;
    }
}
