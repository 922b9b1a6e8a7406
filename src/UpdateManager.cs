/*
 * Keeps one instance alive across scenes that shows or hides the version label, answers a
 * Ctrl+Shift+Alt hotkey, and checks a supplied version string against Application.version. Awake
 * enforces the single instance. OnEnable and OnDisable subscribe and unsubscribe the sceneLoaded
 * handler, so the label's visibility is refreshed on every load. CompareVersions stores the newer
 * version, which IgnoreUpdate later snoozes for three days through PlayerPrefs, and
 * CompareVersions reads that snooze back on the next check. UpdateApp opens a per-platform store
 * page, or quits on Windows players.
 */
using System;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UpdateManager : MonoBehaviour
{
    /// <summary>
    /// The label object whose TextMeshProUGUI receives the current version. It is hidden in
    /// VideoScene.
    /// </summary>
    public GameObject currentVersionText;
    public GameObject currentVersionModal;
    /// <summary>
    /// The un-suffixed modals serve macOS, iOS, Android and Linux players, and the "2" modals serve
    /// Windows players.
    /// </summary>
    public GameObject updateRecommendedModal;
    public GameObject updateRecommendedModal2;
    public GameObject updateMandatoryModal;
    public GameObject updateMandatoryModal2;
    public static UpdateManager Instance { get; private set; }
    /// <summary>
    /// Set only by a successful CompareVersions and read by IgnoreUpdate. It stays null until then.
    /// </summary>
    private Version _newVersion;

    // Deep link constants
    private const string UrlAndroid = "https://play.google.com/store/apps/details?id=ma.fenvivo.pxjr";
    private const string UrlIOS = "https://apps.apple.com/us/app/pixel-junior/id6755625912";
    private const string UrlMacOS = "https://apps.apple.com/us/app/pixel-junior/id6755625912?platform=mac";
    private const string UrlLinux = "https://flathub.org/en/apps/com.ralronorstudios.pxjr";
    private const string UrlDefault = "https://app-site.example/app";

    private void Awake()
    {
        // The first instance wins and survives scene loads, and any later copy destroys itself.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
        // Refreshes right away so the label is correct without waiting for the next scene load.
        UpdateVersionTextVisibility();
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        UpdateVersionTextVisibility();
    }

    private void UpdateVersionTextVisibility()
    {
        if (currentVersionText == null) return;
        var sceneName = SceneManager.GetActiveScene().name;
        currentVersionText.SetActive(sceneName != "VideoScene");
    }

    private void Update()
    {
        // Check for Ctrl+Shift+Alt modifiers
        if (!Input.GetKey(KeyCode.LeftControl) ||
            !Input.GetKey(KeyCode.LeftShift) ||
            !Input.GetKey(KeyCode.LeftAlt))
        {
            return;
        }

        // If V and R go down in the same frame, only V is handled.
        if (Input.GetKeyDown(KeyCode.V))
        {
            ShowCurrentVersionModal();
        }
        else if (Input.GetKeyDown(KeyCode.R))
        {
            TriggerFullReset();
        }
    }

    public void ShowCurrentVersionModal()
    {
        if (currentVersionModal)
        {
            currentVersionModal.GetComponent<LeanWindow>().TurnOn();
        }
    }

    private void TriggerFullReset()
    {
        Debug.Log("Full data reset triggered via hotkey (Ctrl+Shift+Alt+R)");
        // A failure to show the notification must not stop the reset that follows.
        try
        {
            Notification.Show("Reset local data...", NotificationType.Success, 750);
        }
        catch { }

        PlayerDataUtility.FullReset(true);
    }

    public void CompareVersions(string newVersion)
    {
        if (string.IsNullOrEmpty(newVersion))
        {
            Debug.LogError("New version string is null or empty.");
            return;
        }

        // System.Version needs two to four numeric parts, so input such as "1" or "1.2.x" throws
        // here.
        _newVersion = new Version(newVersion);
        var ignoredVersion = PlayerPrefs.GetString("ignoredVersion");
        // IgnoreUpdate stores the same ToString form, so "1.4.0" matches "1.4.0" as written there.
        if (_newVersion.ToString() == ignoredVersion)
        {
            // The date is parsed with the current culture, which is the culture IgnoreUpdate used
            // to write it.
            var ignoredDate = DateTime.Parse(PlayerPrefs.GetString("ignoredDate"));
            if (DateTime.Now < ignoredDate)
            {
                // While the snooze is active this returns before any UI change, so the version
                // labels are not filled either.
                return;
            }
        }

        var currentVersion = new Version(Application.version);
        // Expects the child path Panel/Text2 under the current-version modal.
        var versionText = currentVersionModal.transform.Find("Panel").Find("Text2").GetComponent<TextMeshProUGUI>();
        versionText.text = "Version: " + currentVersion;

        currentVersionText.GetComponent<TextMeshProUGUI>().text = currentVersion.ToString();

        // An equal or older version stops here. For example, 1.4.0 against 1.3.9 continues, and
        // 1.3.9 against 1.3.9 stops.
        if (_newVersion.CompareTo(currentVersion) <= 0) return;

        // Only a higher major number is mandatory: 2.0 against 1.9 opens the mandatory modal,
        // while 1.5 against 1.4 opens the recommended one.
        var isMajor = (_newVersion.Major > currentVersion.Major);

        switch (Application.platform)
        {
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.Android:
            case RuntimePlatform.LinuxPlayer:
                if (isMajor)
                {
                    updateMandatoryModal.GetComponent<LeanWindow>().TurnOn();
                }
                else
                {
                    updateRecommendedModal.GetComponent<LeanWindow>().TurnOn();
                }

                break;
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WSAPlayerX86:
            case RuntimePlatform.WSAPlayerX64:
            case RuntimePlatform.WSAPlayerARM:
                if (isMajor)
                {
                    updateMandatoryModal2.GetComponent<LeanWindow>().TurnOn();
                }
                else
                {
                    updateRecommendedModal2.GetComponent<LeanWindow>().TurnOn();
                }

                break;
            // The editor and any other unlisted platform only log a message, and no modal opens.
            default:
                Debug.Log("Update check ignored for platform: " + Application.platform);
                break;
        }
    }

    /// <summary>
    /// Windows players quit instead of opening a page, and unlisted platforms get the default page.
    /// </summary>
    public static void UpdateApp()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                Application.OpenURL(UrlAndroid);
                break;
            case RuntimePlatform.IPhonePlayer:
                Application.OpenURL(UrlIOS);
                break;
            case RuntimePlatform.OSXPlayer:
                Application.OpenURL(UrlMacOS);
                break;
            case RuntimePlatform.LinuxPlayer:
                Application.OpenURL(UrlLinux);
                break;
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WSAPlayerX86:
            case RuntimePlatform.WSAPlayerX64:
            case RuntimePlatform.WSAPlayerARM:
                QuitTheGame();
                break;
            default:
                Application.OpenURL(UrlDefault);
                break;
        }
    }

    public void IgnoreUpdate()
    {
        // Does nothing if CompareVersions has not yet parsed a newer version.
        if (_newVersion == null) return;
        PlayerPrefs.SetString("ignoredVersion", _newVersion.ToString());
        // Snoozes the prompt for three days from now. The date is saved as a current-culture
        // string for CompareVersions to parse.
        PlayerPrefs.SetString("ignoredDate", DateTime.Now.AddDays(3).ToString(System.Globalization.CultureInfo.CurrentCulture));
        PlayerPrefs.Save();
    }

    public static void QuitTheGame()
    {
        Application.Quit();
    }
}
