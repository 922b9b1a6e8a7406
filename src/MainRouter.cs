/*
 * Checks the stored token with the server at start. It then releases waiting API requests and
 * loads the main menu if no error came back, otherwise the login scene.
 */
using System.Collections;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;

public class MainRouter : MonoBehaviour
{
    private void Start()
    {
        StartCoroutine(CheckToken());
    }
    
    private static IEnumerator CheckToken()
    {
        yield return GameManager.Instance.lormelinApi.GetData("token/check", HandleTokenData, false, true, false, 0, true);
    }

    private static void HandleTokenData(JSONNode data)
    {
        GameManager.Instance.lormelinApi.LoginChecked();
        if (!data.HasKey("error"))
            GameManager.Instance.LoadMainMenu();
        else
        {
            GameManager.Instance.LoadLogin();
        }
    }
}
