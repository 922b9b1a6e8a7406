/*
 * Persistent singleton that survives scene loads and holds state shared across scenes: the API
 * component, the current mission and challenge data, teacher best times, and the history of loaded
 * scenes used for back navigation. The first instance registers itself and handles any deep link
 * the app was launched with; later copies destroy themselves. Every deep link is stored in
 * preferences and sends the app to the QR scene. The class also keeps boolean settings in
 * preferences, routes competition entry by role, and downloads sprites through a seven-day file
 * cache keyed by the MD5 hash of the URL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Challenges.Scripts;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance { get; private set; }
    /// <summary>
    /// Best (lowest) time per mission id, held in memory only.
    /// </summary>
    private readonly Dictionary<string, int> _teacherMissionResults = new();
    public ChallengeBase CurrentChallengeData;

    [HideInInspector] public Bot.Mission currentMissionData;

    [HideInInspector] public int currentMissionLevelIndex;

    [HideInInspector] public int currentMissionTotalTime;

    public string deviceType = "Unknown";

    [HideInInspector] public LormelinApi lormelinApi;
    private List<string> _sceneHistory;

    /// <summary>
    /// Only these names are accepted by GetSetting and SetSetting; any other name is logged and
    /// ignored.
    /// </summary>
    private readonly string[] _settings = { "sound", "turbo", "phantom" };

    // Image cache settings
    private const string ImageCacheFolder = "ImageCache";
    private const int ImageCacheDays = 7;

    private void Awake()
    {
        // Seeds the history with the scene this object woke up in.
        _sceneHistory = new List<string> { SceneManager.GetActiveScene().name };
        if (Instance == null)
        {
            Instance = this;
            lormelinApi = gameObject.AddComponent<LormelinApi>();
            DontDestroyOnLoad(gameObject);
            
            // Handles a URL present at launch; links that arrive later come through the
            // deepLinkActivated event.
            HandleDeepLinks();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        Application.deepLinkActivated += OnDeepLinkActivated;
    }

    private void OnDisable()
    {
        Application.deepLinkActivated -= OnDeepLinkActivated;
    }

    private void HandleDeepLinks()
    {
        if (!string.IsNullOrEmpty(Application.absoluteURL))
        {
            Debug.Log("GameManager: App launched with deep link: " + Application.absoluteURL);
            ProcessDeepLink(Application.absoluteURL);
        }
    }

    private void OnDeepLinkActivated(string url)
    {
        Debug.Log("GameManager: Deep link activated: " + url);
        ProcessDeepLink(url);
    }

    private void ProcessDeepLink(string url)
    {
        Debug.Log("GameManager: Processing deep link: " + url);
        // The raw URL is saved under the temporary-code key before the QR scene loads.
        PlayerPrefs.SetString("lormelin_pxjr_global_tmpCode", url);
        PlayerPrefs.Save();
        Debug.Log("GameManager: Stored URL in PlayerPrefs, loading QrScene...");
        LoadScene("QrScene");
    }

    public static void ReloadScene()
    {
        // Reloads by name and leaves the history untouched.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    public void LoadScene(string newScene)
    {
        // Every load appends to the history, and PreviousScene pops entries from its end.
        _sceneHistory.Add(newScene);
        SceneManager.LoadScene(newScene);
    }

    public void LoadLogin()
    {
        // Clearing first makes the target the only entry in the history, so going back from it
        // falls through to LoadHome.
        _sceneHistory.Clear();
        Instance.LoadScene("LoginScene");
    }

    public void LoadHome()
    {
        _sceneHistory.Clear();
        Instance.LoadScene("HomeScene");
    }

    public void LoadMainMenu()
    {
        _sceneHistory.Clear();
        Instance.LoadScene("MainMenuScene");
    }

    public void PreviousScene(int count = 1)
    {
        if (count < 1) count = 1;
        // Going back from the login or main menu scene asks to quit instead of navigating.
        if (SceneManager.GetActiveScene().name == "LoginScene" || SceneManager.GetActiveScene().name == "MainMenuScene")
        {
            // Quit the game
            XtraMenuScript.ConfirmQuitTheGame();
            return;
        }

        // Example: with history [Home, A, B], a count of 1 drops B and loads A, and a count of 2
        // leaves [Home] and loads it. A count of 3 or more calls LoadHome. The scene is loaded
        // directly so it is not appended a second time.
        if (_sceneHistory.Count > count)
        {
            _sceneHistory.RemoveRange(_sceneHistory.Count - count, count);
            var previousScene = _sceneHistory[^1];
            SceneManager.LoadScene(previousScene);
        }
        else
        {
            LoadHome();
        }
    }

    /// <summary>
    ///     Load the compétition scene
    /// </summary>
    /// <param name="sceneName"></param>
    public static void LoadSceneCompetition(string sceneName = "")
    {
        // If the role is not student, open the competitions page in the browser
        if (!IsStudent())
        {
            Application.OpenURL("https://studio.example/competitions/scratch");
            return;
        }

        // An empty name reuses the last saved competition; a non-empty name is saved for the next
        // call.
        if (string.IsNullOrEmpty(sceneName))
            sceneName = PlayerPrefs.GetString("lormelin_pxjr_global_competition");
        else
            PlayerPrefs.SetString("lormelin_pxjr_global_competition", sceneName);

        // The value "results" opens the results scene; any other value opens the formation scene.
        if (sceneName == "results")
            Instance.LoadScene("CompetitionResultsScene");
        else
            Instance.LoadScene("CompetitionFormationScene");
    }

    public bool GetSetting(string setting)
    {
        // Defaults when nothing is stored: sound on, turbo and phantom off.
        Dictionary<string, int> defaults = new()
        {
            { "sound", 1 },
            { "turbo", 0 },
            { "phantom", 0 }
        };
        if (_settings.Contains(setting))
            return PlayerPrefs.GetInt("lormelin_pxjr_settings_" + setting, defaults[setting]) == 1;

        Debug.Log("Trying to get unregistered setting (" + setting + ")");
        return false;
    }

    public void SetSetting(string setting, bool value)
    {
        if (_settings.Contains(setting))
        {
            // Booleans are stored as 1 or 0 ints.
            var valueInt = value ? 1 : 0;
            PlayerPrefs.SetInt("lormelin_pxjr_settings_" + setting, valueInt);
            PlayerPrefs.Save();
        }
        else
        {
            Debug.Log("Trying to set unregistered setting (" + setting + ")");
        }
    }

    /// <summary>
    /// Load a sprite from a URL into the specified Image component. 
    /// (Caches results locally for 7 days to avoid repeated downloads.)
    /// </summary>
    /// <param name="url"></param>
    /// <param name="image"></param>
    public static IEnumerator LoadSpriteFromUrl(string url, Image image)
    {
        string cacheDir = Path.Combine(Application.persistentDataPath, ImageCacheFolder);
        Directory.CreateDirectory(cacheDir);
        // Expired files are purged on every call, before the lookup.
        CleanExpiredCache(cacheDir);

        // The file name is the 32-character hex MD5 of the full URL plus the extension of the URL
        // path, or .cache when the path has none. The URL must be absolute, or the Uri constructor
        // throws.
        string cacheKey = GetMd5Hash(url);
        string extension = Path.GetExtension(new Uri(url).AbsolutePath);
        if (string.IsNullOrEmpty(extension)) extension = ".cache";
        string cachePath = Path.Combine(cacheDir, cacheKey + extension);

        byte[] imageData = null;
        bool usedCache = false;

        // Check cache first
        if (File.Exists(cachePath))
        {
            var fileAge = DateTime.UtcNow - File.GetLastWriteTimeUtc(cachePath);
            // Files seven days old or older are skipped here and removed by the next cleanup.
            if (fileAge.TotalDays < ImageCacheDays)
            {
                imageData = File.ReadAllBytes(cachePath);
                usedCache = true;
            }
        }

        if (!usedCache)
        {
            using var www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();
            if (www.result != UnityWebRequest.Result.Success)
            {
                Debug.LogWarning("Failed to load sprite from URL: " + www.error);
                // On a failed download the image keeps its current sprite.
                yield break;
            }

            imageData = www.downloadHandler.data;
            // A failed cache write is only logged; the downloaded bytes are still used.
            try { File.WriteAllBytes(cachePath, imageData); }
            catch (Exception e) { Debug.LogWarning("Failed to cache image: " + e.Message); }
        }

        // LoadImage replaces the 2 by 2 placeholder size with the decoded dimensions; the sprite
        // covers the whole texture and has a centered pivot.
        var tex = new Texture2D(2, 2);
        tex.LoadImage(imageData);
        image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
    }

    private static void CleanExpiredCache(string cacheDir)
    {
        try
        {
            foreach (var file in Directory.GetFiles(cacheDir))
            {
                var age = DateTime.UtcNow - File.GetLastWriteTimeUtc(file);
                // Age is measured from the last write time, so a file that was rewritten starts a
                // new seven-day window.
                if (age.TotalDays >= ImageCacheDays)
                    File.Delete(file);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("Failed to clean image cache: " + e.Message);
        }
    }

    private static string GetMd5Hash(string input)
    {
        using var md5 = MD5.Create();
        var bytes = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
        // Each byte becomes two lowercase hex digits.
        return string.Concat(bytes.Select(b => b.ToString("x2")));
    }

    public void SetDeviceType(string type)
    {
        deviceType = type;
    }

    public static bool IsStudent()
    {
        // Any role other than the exact string "student", including no stored role, counts as
        // non-student.
        return PlayerPrefs.GetString("lormelin_pxjr_global_role") == "student";
    }

    public void SaveTeacherMissionResult(string missionId, int time)
    {
        // Keeps the best time: a time is stored only when none exists or it is lower. With 40
        // stored, 35 replaces it, while 40 or 50 is ignored.
        if (_teacherMissionResults.TryGetValue(missionId, out var existing) && existing <= time)
            return;
        _teacherMissionResults[missionId] = time;
    }

    public int GetTeacherMissionResult(string missionId)
    {
        // Returns 0 for a mission with no recorded time.
        return _teacherMissionResults.GetValueOrDefault(missionId, 0);
    }
}
