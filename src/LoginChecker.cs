/*
 * Decides at scene start whether a stored login still applies. A sentinel file marks the install;
 * if it is missing while a token is stored, auth data is wiped, and then the sentinel is written
 * with a UTC timestamp. CheckToken then either asks the server to validate the token, goes home
 * when a token is stored, or marks the login as checked so waiting API requests can proceed.
 */
using System.Collections;
using System.IO;
using SimpleJSON;
using UnityEngine;

public class LoginChecker : MonoBehaviour
{
    /// <summary>
    /// When true, the stored token must pass the server check, or the user is logged out.
    /// </summary>
    public bool shouldBeLoggedIn = false;

    private void Start()
    {
        // Fresh-install detection: if the install sentinel file is missing but a
        // token is stored, wipe the auth data so the user boots to login.
        string sentinelPath = PlayerDataUtility.GetSentinelPath();
        if (!File.Exists(sentinelPath))
        {
            if (PlayerPrefs.HasKey("lormelin_pxjr_global_token"))
            {
                Debug.Log("Install sentinel missing but token exists -> wiping auth data (fresh install detected)");
                PlayerDataUtility.ClearAuthData();
                PlayerPrefs.Save();
            }
            // A failed write is only logged, so the next start repeats the wipe check.
            try
            {
                File.WriteAllText(sentinelPath, System.DateTime.UtcNow.ToString("O"));
            }
            catch (System.Exception e)
            {
                Debug.LogWarning("Could not create sentinel file: " + e.Message);
            }
        }

        StartCoroutine(CheckToken());
    }

    private IEnumerator CheckToken()
    {
        if (shouldBeLoggedIn)
        {
            // skipLoginCheck is true because this call's handler is what sets the flag GetData
            // would wait on. With showErrors false, error responses also reach HandleTokenData.
            yield return GameManager.Instance.lormelinApi.GetData("token/check", HandleTokenData, false, true, false, 0, true);
        }
        else if (!string.IsNullOrEmpty(PlayerPrefs.GetString("lormelin_pxjr_global_token")))
        {
            GameManager.Instance.LoadHome();
        }
        else
        {
            GameManager.Instance.lormelinApi.LoginChecked();
        }
    }

    private void HandleTokenData(JSONNode data)
    {
        // Set before branching, so API requests waiting on the flag resume whatever the result.
        GameManager.Instance.lormelinApi.LoginChecked();
        if (!data.HasKey("error"))
        {
            if (shouldBeLoggedIn == false)
            {
                GameManager.Instance.LoadHome();
            }
        }
        else if (shouldBeLoggedIn)
        {
            LormelinApi.LogOut("User is not logged in but should be");

        }
    }
}
