/*
 * Runs a three-page sign-up. Page one fills a city dropdown from the cities response, and each
 * city's nested schools list feeds the school dropdown. Page two collects names and a group, while
 * the grade comes from PlayerPrefs. Submitting posts everything; the returned login and password
 * are encrypted into PlayerPrefs and shown on the info page. ToLoginScene later logs in with those
 * stored credentials, saves the session values it receives and opens the home screen, or clears
 * the credentials and returns to login on failure.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SimpleJSON;
using TMPro;

public class SignUp : MonoBehaviour
{
    public GameObject cities;
    public GameObject schools;
    public GameObject fName;
    public GameObject lName;
    public GameObject grade;
    public GameObject group;
    public GameObject firstPage;
    public GameObject nextPage;
    public GameObject infoPage;
    public GameObject infoText;

    private string _defaultCityText;
    private string _defaultSchoolText;

    /// <summary>
    /// Both id lists follow the same order as their dropdown options, with "0" at index 0 for the
    /// placeholder, so a dropdown value indexes its id directly.
    /// </summary>
    private List<string> _cityIds = new List<string>();
    private List<string> _schoolIds = new List<string>();

    /// <summary>
    /// The whole cities response is kept so UpdateCities can find the chosen city's nested schools
    /// without another request.
    /// </summary>
    private JSONNode _citiesData;
    private string _cityId;
    private string _schoolId;
    private string _gradeId;
    private string _gradeName;
    private string _groupId;
    private string _fName;
    private string _lName;

    void Start()
    {
        _defaultCityText = LocalizationHelper.GetStringSync("Auth", "auth_select_city");
        _defaultSchoolText = LocalizationHelper.GetStringSync("Auth", "auth_select_school");
        StartCoroutine(GetCities());
        // PlayerPrefs.GetString returns an empty string when these keys are absent.
        _gradeId = PlayerPrefs.GetString("lormelin_pxjr_global_GradeId");
        _gradeName = PlayerPrefs.GetString("lormelin_pxjr_global_GradeName");
        firstPage.SetActive(true);
        nextPage.SetActive(false);
        infoPage.SetActive(false);
    }

    IEnumerator GetCities()
    {
        yield return GameManager.Instance.lormelinApi.GetData("cities", HandleCitiesData, false, false);
    }

    private void HandleCitiesData(JSONNode data)
    {
        _citiesData = data;
        var options = cities.GetComponent<TMP_Dropdown>().options;
        options.Clear();
        _cityIds.Clear();

        // Example: two cities give the options [placeholder, A, B] and the ids ["0", idA, idB].
        TMP_Dropdown.OptionData labelOption = new(_defaultCityText);
        options.Add(labelOption);
        _cityIds.Add("0");

        foreach (var item in data)
        {
            options.Add(new TMP_Dropdown.OptionData((string)item.Value["name"]));
            _cityIds.Add((string)item.Value["id"]);
        }
        // The caption is set directly because editing the options list does not refresh the shown
        // text.
        cities.transform.Find("Label").GetComponent<TMP_Text>().text = _defaultCityText;
        // Re-checks the current selection against the new list; on the placeholder this locks the
        // school dropdown.
        UpdateCities();
    }

    private void HandleSchoolsData(JSONNode schoolsData)
    {
        var options = schools.GetComponent<TMP_Dropdown>().options;
        options.Clear();
        _schoolIds.Clear();

        TMP_Dropdown.OptionData labelOption = new(_defaultSchoolText);
        options.Add(labelOption);
        _schoolIds.Add("0");

        foreach (var school in schoolsData)
        {
            options.Add(new TMP_Dropdown.OptionData((string)school.Value["name"]));
            _schoolIds.Add((string)school.Value["id"]);
        }
        schools.transform.Find("Label").GetComponent<TMP_Text>().text = _defaultSchoolText;
        // The school dropdown becomes usable only after a city's schools have been loaded.
        schools.GetComponent<TMP_Dropdown>().interactable = true;
    }

    public void UpdateCities()
    {
        var cityDropdown = cities.GetComponent<TMP_Dropdown>();

        // Index 0 is the placeholder, and an index past the id list has no id; either way the city
        // is cleared and schools are locked.
        if (cityDropdown.value >= _cityIds.Count || cityDropdown.value == 0)
        {
            schools.GetComponent<TMP_Dropdown>().interactable = false;
            _cityId = null;
            Debug.Log("City ID doesn't exist for the selected index.");
            return;
        }

        _cityId = _cityIds[cityDropdown.value];
        // Clearing the school forces a new choice for the newly selected city.
        _schoolId = null;

        foreach (var item in _citiesData)
        {
            // Matches the node's text form against the selected id and loads that city's nested
            // schools; if nothing matches, the school list stays as it was.
            if (item.Value["id"].ToString() != _cityId) continue;
            HandleSchoolsData(item.Value["schools"]);
            return;
        }
    }

    public void UpdateSchools()
    {
        var schoolDropdown = schools.GetComponent<TMP_Dropdown>();

        // Index 0 is the placeholder: it clears the school, so NextPage asks for one.
        if (schoolDropdown.value >= _schoolIds.Count)
        {
            Debug.Log("School ID doesn't exist for the selected index.");
            return;
        }

        _schoolId = schoolDropdown.value == 0 ? null : _schoolIds[schoolDropdown.value];
    }

    public void NextPage()
    {
        // City is checked before school, so only the first missing choice is reported.
        if (string.IsNullOrEmpty(_cityId))
        {
            Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_warn_select_city"), NotificationType.Warning);
            return;
        }

        if (string.IsNullOrEmpty(_schoolId))
        {
            Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_warn_select_school"), NotificationType.Warning);
            return;
        }

        nextPage.SetActive(true);
        firstPage.SetActive(false);
        infoPage.SetActive(false);

        // The grade name read from PlayerPrefs in Start is only displayed here.
        grade.GetComponent<TMP_InputField>().text = _gradeName;
    }

    public void SubmitSignUp()
    {
        _fName = fName.GetComponent<TMP_InputField>().text;
        _lName = lName.GetComponent<TMP_InputField>().text;
        // Group id is the dropdown index plus one, so the first option sends "1".
        _groupId = (group.GetComponent<TMP_Dropdown>().value + 1).ToString();

        if (string.IsNullOrEmpty(_fName))
        {
            Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_warn_enter_firstname"), NotificationType.Warning);
            return;
        }

        if (string.IsNullOrEmpty(_lName))
        {
            Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_warn_enter_lastname"), NotificationType.Warning);
            return;
        }

        if (string.IsNullOrEmpty(_groupId))
        {
            Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_warn_choose_group"), NotificationType.Warning);
            return;
        }

        StartCoroutine(PostSignUp());
    }

    private IEnumerator PostSignUp()
    {
        // grade_id comes from PlayerPrefs; city and school come from page one, and the names and
        // group from page two.
        JSONObject jsonData = new JSONObject
        {
            ["city_id"] = _cityId,
            ["school_id"] = _schoolId,
            ["first_name"] = _fName,
            ["last_name"] = _lName,
            ["grade_id"] = _gradeId,
            ["group_id"] = _groupId
        };

        yield return LormelinApi.PostSignUpLogin(HandleSignUpData, jsonData, false);
    }

    private void HandleSignUpData(JSONNode obj)
    {
        // Both credentials must be non-empty; otherwise an error notification is shown and the
        // current page stays.
        JSONNode login = obj["login"] ?? "";
        JSONNode password = obj["password"] ?? "";

        if (login == "" || password == "")
        {
            Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_error_signup"), NotificationType.Error);
            return;
        }

        // Stored through AuthCrypto.Encrypt; Login decrypts them with AuthCrypto.Decrypt.
        PlayerPrefs.SetString("lormelin_pxjr_global_email", AuthCrypto.Encrypt(login));
        PlayerPrefs.SetString("lormelin_pxjr_global_password", AuthCrypto.Encrypt(password));
        PlayerPrefs.Save();

        infoPage.SetActive(true);
        nextPage.SetActive(false);
        firstPage.SetActive(false);

        // The info text is filled asynchronously: the password template is fetched only after the
        // login template arrives, and each template's {0} receives the matching value.
        LocalizationHelper.GetStringAsync("Auth", "auth_login_info", loginTemplate =>
        {
            LocalizationHelper.GetStringAsync("Auth", "auth_password_info", passwordTemplate =>
            {
                string infoMessage = string.Format(loginTemplate, login.Value) + "\n" +
                           string.Format(passwordTemplate, password.Value);
                infoText.GetComponent<TextMeshProUGUI>().text = infoMessage;
            });
        });
    }

    public void ToLoginScene()
    {
        StartCoroutine(Login());
    }

    /// <summary>
    /// Static, so it uses no instance state; it relies only on the credentials saved by
    /// HandleSignUpData.
    /// </summary>
    private static IEnumerator Login()
    {
        string email = AuthCrypto.Decrypt(PlayerPrefs.GetString("lormelin_pxjr_global_email"));
        string password = AuthCrypto.Decrypt(PlayerPrefs.GetString("lormelin_pxjr_global_password"));

        JSONObject jsonData = new()
        {
            ["email"] = email,
            ["password"] = password,
            ["version"] = Application.version,
            ["firebase_token"] = ""
        };

        yield return LormelinApi.PostSignUpLogin(HandleLoginData, jsonData);
    }

    private static void HandleLoginData(JSONNode obj)
    {
        JSONNode token = obj["token"] ?? "";
        JSONNode grade = obj["grade"] ?? 0;
        JSONNode activeGrade = obj["activeGrade"] ?? 0;
        JSONNode role = obj["role"] ?? 0;
        JSONNode name = obj["name"] ?? "";
        JSONNode avatar = obj["avatar"] ?? "";

        // An empty token or "error" is treated as a connection failure and "invalid" as bad
        // credentials; both branches clear the saved login keys, save, and return to the login
        // screen.
        if (string.IsNullOrEmpty((string)token) || token == "error")
        {
            PlayerDataUtility.ClearAuthData();
            PlayerPrefs.Save();

            Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_error_connection"), NotificationType.Error);
            GameManager.Instance.LoadLogin();
            return;
        }

        if (token == "invalid")
        {
            PlayerDataUtility.ClearAuthData();
            PlayerPrefs.Save();

            Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_error_invalid_credentials"), NotificationType.Error);
            GameManager.Instance.LoadLogin();
            return;
        }

        Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_login_success"), NotificationType.Success);

        // JSONNode values convert implicitly to string for SetString and to int for the
        // activeGrade SetInt.
        PlayerPrefs.SetString("lormelin_pxjr_global_token", token);
        PlayerPrefs.SetString("lormelin_pxjr_global_grade", grade);
        PlayerPrefs.SetInt("lormelin_pxjr_global_activeGrade", activeGrade);
        PlayerPrefs.SetString("lormelin_pxjr_global_role", role);
        PlayerPrefs.SetString("lormelin_pxjr_global_name", name);
        PlayerPrefs.SetString("lormelin_pxjr_global_avatar", avatar);
        PlayerPrefs.Save();

        // Home loads only after every session value has been saved.
        GameManager.Instance.LoadHome();
    }
}
