/*
 * Requests the profile from the API and fills the five input fields with it. It also caches the
 * first name and avatar in PlayerPrefs, opens the LeanWindow on this object and hides the loading
 * overlay. CloseProfile closes the window again.
 */
using Lean.Gui;
using UnityEngine;
using UnityEngine.UI;
using SimpleJSON;
using TMPro;

public class ProfileScript : MonoBehaviour
{
    public TMP_InputField loginInput;
    public TMP_InputField fNameInput;
    public TMP_InputField lNameInput;
    public TMP_InputField phoneInput;
    public TMP_InputField emailInput;

    public void GetProfile()
    {
        LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_profile"), this);
        // The window opens only inside HandleProfileData, so it stays closed while the request is
        // pending.
        StartCoroutine(GameManager.Instance.lormelinApi.GetData("profile", HandleProfileData));
    }

    private void HandleProfileData(JSONNode data)
    {
        loginInput.text = (string)data["username"];
        fNameInput.text = (string)data["firstName"];
        lNameInput.text = (string)data["lastName"];
        phoneInput.text = (string)data["phone"];
        emailInput.text = (string)data["email"];

        // Saved immediately so the cached name and avatar persist after the app closes.
        PlayerPrefs.SetString("lormelin_pxjr_global_name", (string)data["firstName"]);
        PlayerPrefs.SetString("lormelin_pxjr_global_avatar", (string)data["avatar"]);
        PlayerPrefs.Save();

        gameObject.GetComponent<LeanWindow>().TurnOn();
        LoadingScript.StopLoading();
    }

    public void CloseProfile()
    {
        gameObject.GetComponent<LeanWindow>().TurnOff();
    }
}
