/*
 * Drives a menu overlay. On Start it shows the QR button only on phones and, unless ignorePix is
 * set, fetches the pix count from the API and fills the grade selector, avatar and greeting from
 * PlayerPrefs. Escape calls GoBack, and locale changes re-render the greeting until OnDestroy
 * removes that subscription. The public methods are button targets that delegate to GameManager
 * for navigation, reload and grade changes, or open modals under the Settings_Help object.
 */
using System.Collections;
using System.Linq;
using Lean.Gui;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class XtraMenuScript : MonoBehaviour
{
    /// <summary>
    /// When set, skips the pix, grade, avatar and greeting setup.
    /// </summary>
    public bool ignorePix;
    public GameObject pixElement;
    public GameObject qrCodeBtn;
    public GameObject avatarImage;
    public TextMeshProUGUI usernameText;

    [Space]
    public GameObject gradeSelectButton;
    /// <summary>
    /// Each gradeButtonN is shown only when "N" appears in the saved grade list. Sprites grade1 to
    /// grade6 map the active grade number to the selector icon.
    /// </summary>
    public GameObject gradeButton1;
    public GameObject gradeButton2;
    public GameObject gradeButton3;
    public GameObject gradeButton4;
    public GameObject gradeButton5;
    public GameObject gradeButton6;

    public Sprite grade1;
    public Sprite grade2;
    public Sprite grade3;
    public Sprite grade4;
    public Sprite grade5;
    public Sprite grade6;

    private void Start()
    {
        ActivateQrCodeBtn();
        if (!ignorePix)
        {
            UpdatePix();
            UpdateActiveGradeUI();
            UpdateAvatarUI();
            DisplayUsername();
        }

        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;

        // Keeps the screen from dimming while the menu is up. This is an app-wide setting.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    private void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            GoBack();
        }
    }

    private void OnLocaleChanged(UnityEngine.Localization.Locale newLocale)
    {
        DisplayUsername();
    }

    private void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    private void ActivateQrCodeBtn()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
            case RuntimePlatform.Android:
                qrCodeBtn.SetActive(true);
                break;
            default:
                qrCodeBtn.SetActive(false);
                break;
        }
    }

    private void DisplayUsername()
    {
        var username = PlayerPrefs.GetString("lormelin_pxjr_global_name");
        // With no saved name, the greeting text is left unchanged.
        if (string.IsNullOrEmpty(username)) return;

        // Formats "hi_with_name" from the "UI" table with the username as its argument. The label
        // is set asynchronously when the callback fires.
        LocalizationHelper.GetFormattedStringAsync("UI", "hi_with_name", (string formattedText) =>
        {
            usernameText.text = formattedText;
        }, username);
    }

    public void GoHome()
    {
        GameManager.Instance.LoadHome();
    }

    public void GoBack()
    {
        GameManager.Instance.PreviousScene();
    }

    public void LogOut()
    {
        // Passes the caller's name, "XtraMenuScript.LogOut", as a string.
        LormelinApi.LogOut(nameof(XtraMenuScript) + "." + nameof(LogOut));
    }

    public static void ConfirmQuitTheGame()
    {
        // GameObject.Find only returns an active object named Settings_Help, which must contain
        // Canvas/Modal (Quit).
        GameObject.Find("Settings_Help").transform.Find("Canvas").Find("Modal (Quit)").GetComponent<LeanWindow>().TurnOn();
    }

    public void QuitTheGame()
    {
        Application.Quit();
    }

    public void ReloadScene()
    {
        GameManager.ReloadScene();
    }

    private void UpdateAvatarUI()
    {
        var avatarUrl = PlayerPrefs.GetString("lormelin_pxjr_global_avatar");
        // Needs both a saved avatar URL and an assigned image object.
        if (string.IsNullOrEmpty(avatarUrl) || !avatarImage) return;
        StartCoroutine(
            GameManager.LoadSpriteFromUrl(avatarUrl, avatarImage.GetComponent<Image>())
        );
    }

    public static void ShowActiveGradeModal()
    {
        GameObject.Find("Settings_Help").transform.Find("Canvas").Find("Modal (Grade)").GetComponent<LeanWindow>().TurnOn();
    }

    private void UpdatePixUI()
    {
        pixElement.SetActive(true);
        var pix = PlayerPrefs.GetInt("lormelin_pxjr_global_pix");
        pixElement.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = pix.ToString();
    }

    private void UpdatePix()
    {
        StartCoroutine(GetPix());
    }

    private IEnumerator GetPix()
    {
        // Waits on the API's GetData coroutine, which delivers the JSON response to HandleGetPix.
        yield return GameManager.Instance.lormelinApi.GetData(
            "pix",
            HandleGetPix
        );
    }

    private void HandleGetPix(JSONNode data)
    {
        // On error it shows a notification and stops the loading indicator, leaving the cached pix
        // and its UI untouched.
        if (data.HasKey("error"))
        {
            Notification.Show("Impossible de récupérer les Pix. Veuillez réessayer plus tard.", NotificationType.Error);
            LoadingScript.StopLoading();
            return;
        }
        var pix = data["pix"].AsInt;
        // The count is cached so UpdatePixUI can read it back from PlayerPrefs.
        PlayerPrefs.SetInt("lormelin_pxjr_global_pix", pix);
        PlayerPrefs.Save();
        UpdatePixUI();
        LoadingScript.StopLoading();
    }

    private void UpdateActiveGradeUI()
    {
        // Students never see the grade selector.
        if (GameManager.IsStudent())
        {
            gradeSelectButton.SetActive(false);
            return;
        }
        
        var grades = PlayerPrefs.GetString("lormelin_pxjr_global_grade");
        var gradeNumber = PlayerPrefs.GetInt("lormelin_pxjr_global_activeGrade");
        gradeSelectButton.SetActive(true);

        // The split does not trim entries. For example, "1,3" shows buttons 1 and 3, but "1, 3"
        // yields " 3", which matches nothing.
        var gradesArray = grades.Split(',');
        var button = gradeSelectButton.transform.Find("Cap").GetComponent<Image>();
        // Any active grade outside 1–6, including 0 when the key is absent, keeps the current
        // sprite.
        var img = gradeNumber switch
        {
            1 => grade1,
            2 => grade2,
            3 => grade3,
            4 => grade4,
            5 => grade5,
            6 => grade6,
            _ => gradeSelectButton.transform.Find("Cap").GetComponent<Image>().sprite
        };
        button.sprite = img;

        gradeButton1.SetActive(gradesArray.Contains("1"));
        gradeButton2.SetActive(gradesArray.Contains("2"));
        gradeButton3.SetActive(gradesArray.Contains("3"));
        gradeButton4.SetActive(gradesArray.Contains("4"));
        gradeButton5.SetActive(gradesArray.Contains("5"));
        gradeButton6.SetActive(gradesArray.Contains("6"));
    }

    public void SetActiveGrade(int grade)
    {
        // Only non-students may change the grade. Students get an error and nothing is saved.
        if (GameManager.IsStudent())
        {
            Notification.Show("Seuls les enseignants peuvent changer de classe.", NotificationType.Error);
            return;
        }
        PlayerPrefs.SetInt("lormelin_pxjr_global_activeGrade", grade);
        PlayerPrefs.Save();
        // The reload re-runs Start, so the selector and buttons are rebuilt with the new grade.
        GameManager.ReloadScene();
    }

    public void LoadAr()
    {
        GameManager.Instance.LoadScene("ActivitiesQrScene");
    }
}
