/*
 * Runs the login screen. On start it adapts the buttons to the platform, shows a random character
 * sprite and makes Enter in either field submit. A submit starts PostLogin, which checks that both
 * fields are filled and sends the credentials through LormelinApi.PostSignUpLogin. HandleLoginData
 * then either clears stored auth data and shows an error, or saves the token and profile values to
 * PlayerPrefs and loads home. The loading indicator is stopped on every path.
 */
using System.Collections;
using Lean.Transition;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Login : MonoBehaviour
{
    public TMP_InputField loginInput;
    public TMP_InputField passwordInput;
    [Space] public Image showPasswordBtn;
    public Sprite showPasswordImage;
    public Sprite hidePasswordImage;
    /// <summary>
    /// Starts false, so the password is masked until ShowPassword is first called.
    /// </summary>
    private bool _isPasswordVisible;

    public GameObject qrCodeBtn;
    public GameObject quitBtn;

    [Space]
    public Image character;
    public Sprite[] characterSprites;

    void Start()
    {
        // On Android and iOS the QR button is shown. Elsewhere it is hidden, and the quit button
        // takes its size and vertical position so it fills the same slot.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
            case RuntimePlatform.IPhonePlayer:
                qrCodeBtn.SetActive(true);
                break;
            default:
                //Resize Buttons
                var qrCodeBtnRect = qrCodeBtn.GetComponent<RectTransform>();
                var quitBtnRect = quitBtn.GetComponent<RectTransform>();

                quitBtnRect.sizeDelta = qrCodeBtnRect.sizeDelta;
                quitBtnRect.anchoredPosition = new Vector2(quitBtnRect.anchoredPosition.x, qrCodeBtnRect.anchoredPosition.y);
                qrCodeBtn.SetActive(false);
                break;
        }

        UpdateCharacterSprite();
        loginInput.onSubmit.AddListener(OnInputSubmit);
        passwordInput.onSubmit.AddListener(OnInputSubmit);
    }

    private void Update()
    {
        // Tab swaps focus between the two fields; the else-if keeps one press from moving focus
        // twice in the same frame.
        if (Input.GetKeyDown(KeyCode.Tab) && loginInput.isFocused)
            passwordInput.Select();
        else if (Input.GetKeyDown(KeyCode.Tab) && passwordInput.isFocused)
            loginInput.Select();
    }

    // Callback for input submit
    private void OnInputSubmit(string text)
    {
        // The submitted text is ignored. Login starts only if Return or keypad Enter went down
        // this frame, and PostLogin then reads both fields itself.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            LoginSubmit();
        }
    }

    public void ShowPassword()
    {
        // Each call flips the state. While the password is visible, the button shows the hide
        // sprite. ForceLabelUpdate redraws the existing text under the new input type.
        _isPasswordVisible = !_isPasswordVisible;
        showPasswordBtn.sprite = _isPasswordVisible ? hidePasswordImage : showPasswordImage;
        passwordInput.inputType = _isPasswordVisible ? TMP_InputField.InputType.Standard : TMP_InputField.InputType.Password;
        passwordInput.ForceLabelUpdate();
    }

    void UpdateCharacterSprite()
    {
        // An empty array leaves the current sprite in place. Random.Range with ints excludes the
        // upper bound, so three sprites give index 0, 1 or 2.
        if (characterSprites.Length == 0)
        {
            return;
        }

        int randomIndex = Random.Range(0, characterSprites.Length);
        character.sprite = characterSprites[randomIndex];
    }

    // Public function to be called when the login button is pressed
    public void LoginSubmit()
    {
        StartCoroutine(PostLogin());
    }

    IEnumerator PostLogin()
    {
        // The indicator starts before validation, so the empty-field branch must stop it itself
        // before yield break.
        LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_connecting"), this);
        var email = loginInput.text;
        var password = passwordInput.text;

        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_error_fill_all_fields"), NotificationType.Error);
            LoadingScript.StopLoading();
            yield break;
        }

        // Passing true as the last argument makes PostSignUpLogin post to the token endpoint and
        // store encrypted credentials on success.
        var jsonObject = new JSONObject
        {
            ["email"] = email,
            ["password"] = password,
            ["version"] = Application.version,
            ["firebase_token"] = ""
        };

        // Waits until the request and HandleLoginData have both finished before the indicator is
        // stopped.
        yield return LormelinApi.PostSignUpLogin(HandleLoginData, jsonObject, true);

        LoadingScript.StopLoading();
    }

    private static void HandleLoginData(JSONNode obj)
    {
        var tokenNode = obj["token"] ?? "";
        var gradeNode = obj["grade"] ?? 0;
        var activeGradeNode = obj["activeGrade"] ?? 0;
        var roleNode = obj["role"] ?? 0;
        var nameNode = obj["name"] ?? "";
        var avatarNode = obj["avatar"] ?? "";

        // PostSignUpLogin sets the token to "error" on non-401 failures, so this branch covers
        // connection errors as well as a missing token.
        if (string.IsNullOrEmpty(tokenNode) || tokenNode == "error")
        {
            PlayerDataUtility.ClearAuthData();
            PlayerPrefs.Save();
            Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_error_connection"), NotificationType.Error);
            return;
        }

        // A 401 from PostSignUpLogin arrives here as "invalid", meaning wrong credentials.
        if (tokenNode == "invalid")
        {
            PlayerDataUtility.ClearAuthData();
            PlayerPrefs.Save();
            Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_error_invalid_credentials"), NotificationType.Error);
            return;
        }

        Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_login_success"), NotificationType.Success);

        // LormelinApi later sends this token as the Bearer header. Save persists all keys before
        // the scene changes.
        PlayerPrefs.SetString("lormelin_pxjr_global_token", tokenNode);
        PlayerPrefs.SetString("lormelin_pxjr_global_grade", gradeNode);
        PlayerPrefs.SetInt("lormelin_pxjr_global_activeGrade", activeGradeNode);
        PlayerPrefs.SetString("lormelin_pxjr_global_role", roleNode);
        PlayerPrefs.SetString("lormelin_pxjr_global_name", nameNode);
        PlayerPrefs.SetString("lormelin_pxjr_global_avatar", avatarNode);
        PlayerPrefs.Save();

        GameManager.Instance.LoadHome();
    }

    public void ToQrScene()
    {
        GameManager.Instance.LoadScene("QrScene");
    }

    public void LoadPxBotJrOffline()
    {
        GameManager.Instance.LoadScene("PxBotJrOfflineScene");
    }
}
