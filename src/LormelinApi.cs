using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using SimpleJSON;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

// --- LormelinApi Class ---
// This class handles communication with the LormeLin API, including login checks,
// data retrieval, posting data, and token refresh management.
public class LormelinApi : MonoBehaviour
{
    // Base URL for the API. Update this if your API endpoint changes.
    private const string URL = "https://api.example/api/unity/";
    
    // Maximum number of retry attempts (adjust as needed)
    private const int MaxRetryAttempts = 3;
    /// <summary>
    /// Retry delay doubles per attempt: attempts 0, 1 and 2 wait 0.5, 1 and 2 seconds.
    /// </summary>
    private const float BaseRetryDelay = 0.5f; // In seconds
    
    // A flag to indicate that the user has been verified (e.g. token is present and valid).
    private volatile bool _isLoginChecked;
    
    // Refresh management
    private bool _isRefreshing;
    /// <summary>
    /// Retries parked while a refresh runs. They are started on refresh success and dropped on
    /// failure.
    /// </summary>
    private readonly Queue<Action> _pendingRequests = new();

    // Sets the flag indicating that the user has passed login check.
    public void LoginChecked()
    {
        _isLoginChecked = true;
    }

    // Returns the current platform as a string (e.g., "android", "ios", "windows", "macos", "linux").
    private static string GetPlatform()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return "android";
            case RuntimePlatform.IPhonePlayer:
                return "ios";
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.WindowsEditor:
            case RuntimePlatform.WSAPlayerX86:
            case RuntimePlatform.WSAPlayerX64:
            case RuntimePlatform.WSAPlayerARM:
                return "windows";
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.OSXEditor:
                return "macos";
            case RuntimePlatform.LinuxPlayer:
            case RuntimePlatform.LinuxEditor:
                return "linux";
            default:
                return "unknown";
        }
    }

    // Returns the user type. Extend or modify this as needed.
    private static string GetUserType()
    {
        return "student";
    }

    // Coroutine to make a GET request to an external URL and return the response as a string (null on failure).
    public static IEnumerator GetExternalData(string url, Action<string> callback)
    {
        // The callback gets null on any failure. The request is disposed after the callback
        // returns.
        using (UnityWebRequest request = UnityWebRequest.Get(url))
        {
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                string responseText = request.downloadHandler.text;
                callback(responseText);
            }
            else
            {
                Debug.Log(request.error);
                callback(null);
            }
        }
    }
    
    // Async version for better exception handling
    public static async Task<string> GetExternalDataAsync(string url)
    {
        using (var webRequest = UnityWebRequest.Get(url))
        {
            var operation = webRequest.SendWebRequest();
            
            // Polls isDone every yield and returns null on any result other than Success.
            while (!operation.isDone)
                await Task.Yield();
            
            if (webRequest.result == UnityWebRequest.Result.Success)
            {
                return webRequest.downloadHandler.text;
            }
            else
            {
                Debug.LogError($"Error fetching data: {webRequest.error}");
                return null;
            }
        }
    }

    // Coroutine to send a GET request to the API with token authentication and retry logic. Once the response is received, it calls the provided callback with the parsed JSON data.
    public IEnumerator GetData(string url, Action<JSONNode> callback, bool isRetry = false, bool isToken = true, bool showErrors = true, int retryAttempt = 0, bool skipLoginCheck = false, Dictionary<string, string> query = null)
    {
        // First, wait until the user has been verified (e.g. via token check)
        if (isToken && !skipLoginCheck)
        {
            // Waits with no timeout until LoginChecked is called somewhere. skipLoginCheck
            // bypasses the wait for the token check itself.
            while (!_isLoginChecked)
                yield return null;
        }

        // Next, wait until an auth token is available in PlayerPrefs
        if (isToken && !PlayerPrefs.HasKey("lormelin_pxjr_global_token"))
        {
            Debug.Log("No token available.");
            // With no token, the user is logged out and the callback is never invoked.
            LogOut("GetData - No token available.");
            yield break;
        }

        // Construct the full url (query string encoded via Unity's escape routine).
        var fullUrl = URL + url;
        if (query != null && query.Count > 0)
        {
            // Example: {"page":"2","sort":"name"} becomes "?page=2&sort=name". Keys and values are
            // escaped.
            var queryString = query.Aggregate("", (current, kvp) =>
                current + (current == "" ? "?" : "&") + UnityWebRequest.EscapeURL(kvp.Key) + "=" + UnityWebRequest.EscapeURL(kvp.Value));
            fullUrl += queryString;
        }
        using UnityWebRequest webRequest = UnityWebRequest.Get(fullUrl);

        // Retrieve the token from PlayerPrefs and add it to the request header as a Bearer token.
        string token = PlayerPrefs.GetString("lormelin_pxjr_global_token");
        if (isToken)
        {
            webRequest.SetRequestHeader("Authorization", "Bearer " + token);
        }

        // Send the request and wait for the response.
        yield return webRequest.SendWebRequest();

        // Parse the JSON response from the server.
        JSONNode response = JSON.Parse(webRequest.downloadHandler.text);

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            // Handle token expiration with retry.
            if (response["error"] == "token expired")
            {
                // retryAttempt starts at 0, so at most three refresh-and-retry rounds run before
                // logging out.
                if (retryAttempt < MaxRetryAttempts)
                {
                    Debug.Log($"Session expired. Retry attempt {retryAttempt + 1}/{MaxRetryAttempts}");
                    
                    // Another refresh is already running, so this retry waits in the queue. The
                    // callback is then invoked from that later coroutine, not from this one.
                    if (_isRefreshing)
                    {
                        // Queue this request for retry after refresh completes
                        _pendingRequests.Enqueue(() => StartCoroutine(GetData(url, callback, true, isToken, showErrors, retryAttempt + 1, skipLoginCheck, query)));
                        yield break;
                    }
                    
                    // Exponential backoff delay
                    float delay = BaseRetryDelay * Mathf.Pow(2, retryAttempt);
                    yield return new WaitForSeconds(delay);
                    
                    // Attempt to refresh token
                    yield return RefreshToken();
                    
                    // Retry the original request
                    yield return GetData(url, callback, true, isToken, showErrors, retryAttempt + 1, skipLoginCheck, query);
                    // The nested call has already handled the callback, so the error handling
                    // below must not run as well.
                    yield break;
                }
                else
                {
                    Debug.LogError($"Session refresh failed after {MaxRetryAttempts} attempts.");
                    // LogOut loads the login scene, but execution continues into the error
                    // reporting below.
                    LogOut("GetData - Maximum retry attempts exceeded");
                }
            }
            else if (webRequest.responseCode == 401)
            {
                LogOut("webRequest.responseCode == 401");
            }

            Debug.Log(webRequest.error);
            Debug.Log(URL + url);
            Debug.Log(response["error"]);
            // With showErrors, the callback is never called. Without it, the callback receives the
            // whole response holding "error", not the "data" node.
            if (showErrors)
            {
                LoadingScript.LoadingError(response["error"], false);
            }
            else
            {
                callback(response);
                Debug.Log(response["error"]);
            }
        }
        else
        {
            if (response["success"])
            {
                // UpdateManager is added to this object if none exists, so the version check
                // always has an instance.
                if (!UpdateManager.Instance) gameObject.AddComponent<UpdateManager>();
                UpdateManager.Instance.CompareVersions(response["version"]);

                // On success the callback receives only the "data" node.
                callback(response["data"]);
            }
            else
            {
                if (showErrors)
                {
                    LoadingScript.LoadingError(response["error"], false);
                }
                else
                {
                    callback(response);
                }
            }
        }
    }

    // Coroutine to send a POST request to the API. This function sends data and token then calls the callback with a boolean indicating whether the request succeeded.
    public IEnumerator PostData(string url, Action<bool> callback, bool logOut = true, JSONNode data = null, int retryAttempt = 0, bool skipLoginCheck = false)
    {
        // Wait until login check is complete.
        if (!skipLoginCheck)
        {
            // Unlike GetData, a token is always required and sent.
            while (!_isLoginChecked)
                yield return null;
        }

        // Ensure there is an auth token.
        if (!PlayerPrefs.HasKey("lormelin_pxjr_global_token"))
        {
            Debug.Log("No token available.");
            // With logOut false, the caller gets false instead of being sent to the login scene.
            if (logOut)
            {
                LogOut("PostData - No token available.");
            }
            else
            {
                callback(false);
            }
            yield break;
        }

        if (data == null)
        {
            // A missing body is sent as an empty JSON object "{}".
            data = new JSONObject();
        }

        // Create a POST request with the given URL and data.
        using UnityWebRequest webRequest = new UnityWebRequest(URL + url, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(data.ToString());
        webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
        webRequest.downloadHandler = new DownloadHandlerBuffer();

        string token = PlayerPrefs.GetString("lormelin_pxjr_global_token");
        webRequest.SetRequestHeader("Authorization", "Bearer " + token);
        webRequest.SetRequestHeader("Content-Type", "application/json");

        yield return webRequest.SendWebRequest();

        JSONNode response = JSON.Parse(webRequest.downloadHandler.text);

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            // When skipLoginCheck is set, every failed request takes the refresh-and-retry path,
            // not only "token expired".
            if (response["error"] == "token expired" || skipLoginCheck)
            {
                if (retryAttempt < MaxRetryAttempts)
                {
                    Debug.Log($"Session expired. Retry attempt {retryAttempt + 1}/{MaxRetryAttempts}");
                    
                    if (_isRefreshing)
                    {
                        _pendingRequests.Enqueue(() => StartCoroutine(PostData(url, callback, logOut, data, retryAttempt + 1, skipLoginCheck)));
                        yield break;
                    }
                    
                    float delay = BaseRetryDelay * Mathf.Pow(2, retryAttempt);
                    yield return new WaitForSeconds(delay);
                    
                    yield return RefreshToken();
                    yield return PostData(url, callback, logOut, data, retryAttempt + 1, skipLoginCheck);
                    yield break;
                }
                else
                {
                    Debug.LogError($"Session refresh failed after {MaxRetryAttempts} attempts.");
                    if (logOut)
                    {
                        LogOut("PostData - Maximum retry attempts exceeded");
                    }
                    else
                    {
                        // With logOut true, execution continues past LogOut and still ends in
                        // callback(false) below.
                        callback(false);
                        yield break;
                    }
                }
            }
            else if (webRequest.responseCode == 401)
            {
                LogOut("request.responseCode == 401");
            }

            Debug.Log(response);
        }
        else
        {
            // true is reported only for a transport success with "success" set. Every other path
            // that gets this far reports false.
            if ((bool)(response["success"]))
            {
                callback(true);
                yield break; // Stop execution
            }
        }
        
        callback(false);
    }

    // Coroutine to refresh the token by logging in again using encrypted credentials.
    private IEnumerator RefreshToken()
    {
        // Concurrent callers wait for the running refresh instead of starting another. They do not
        // learn whether it succeeded.
        if (_isRefreshing)
        {
            yield return new WaitUntil(() => !_isRefreshing);
            yield break;
        }

        _isRefreshing = true;
        Debug.Log("Refreshing token...");

        // Written encrypted by PostSignUpLogin after a successful login.
        string encryptedEmail = PlayerPrefs.GetString("lormelin_pxjr_global_email");
        string encryptedPassword = PlayerPrefs.GetString("lormelin_pxjr_global_password");

        string email = AuthCrypto.Decrypt(encryptedEmail);
        string password = AuthCrypto.Decrypt(encryptedPassword);

        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        {
            // Cleared before LogOut so coroutines waiting on the flag are not stuck.
            _isRefreshing = false;
            LogOut("RefreshToken - Missing decrypted credentials");
            yield break;
        }

        var jsonObject = new JSONObject
        {
            ["email"] = email,
            ["password"] = password,
            ["role"] = 2,
            ["version"] = Application.version,
            ["firebase_token"] = ""
        };

        bool refreshSuccess = false;

        // If the server answers with success false, this callback never runs. refreshSuccess then
        // stays false and the failure branch below runs.
        yield return PostSignUpLogin(obj =>
        {
            string tokenNode = obj["token"] ?? "";

            if (string.IsNullOrEmpty(tokenNode) || tokenNode == "error" || tokenNode == "invalid")
            {
                LogOut("RefreshToken - HandleTokenData");
                return;
            }

            PlayerPrefs.SetString("lormelin_pxjr_global_token", tokenNode);
            PlayerPrefs.Save();
            refreshSuccess = true;
        }, jsonObject, true);

        // Cleared before the queue is drained, so the retries started there can begin a new
        // refresh if they need one.
        _isRefreshing = false;

        if (refreshSuccess)
        {
            Debug.Log("Token refresh successful. Processing queued requests...");
            while (_pendingRequests.Count > 0)
            {
                _pendingRequests.Dequeue()?.Invoke();
            }
        }
        else
        {
            Debug.LogError("Token refresh failed. Clearing queued requests.");
            _pendingRequests.Clear();
            LogOut("RefreshToken - Failed to obtain new token");
        }
    }

    // Static function to log out the user and change to the login scene.
    public static void LogOut(string from)
    {
        Debug.Log("Logged out: " + from);
        PlayerDataUtility.ClearAuthData();
        // Saved before the scene loads so the cleared auth persists.
        PlayerPrefs.Save();
        SceneManager.LoadScene("LoginScene");
    }

    // Coroutine to handle sending login/signup data as JSON.
    public static IEnumerator PostSignUpLogin(Action<JSONNode> callback, JSONNode data, bool isLogin = false)
    {
        // isLogin picks the "token" endpoint, otherwise "signup". Only a login stores credentials
        // for RefreshToken.
        string url = "signup";
        if (isLogin)
        {
            url = "token";
        }
        using UnityWebRequest webRequest = new UnityWebRequest(URL + url, "POST");
        byte[] bodyRaw = Encoding.UTF8.GetBytes(data.ToString());
        webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
        webRequest.downloadHandler = new DownloadHandlerBuffer();

        webRequest.SetRequestHeader("Content-Type", "application/json");

        yield return webRequest.SendWebRequest();

        if (webRequest.result != UnityWebRequest.Result.Success)
        {
            Debug.Log(webRequest.error);
            Debug.Log($"request.downloadHandler.text: {webRequest.downloadHandler.text}");
            
            var errorData = new JSONObject();
            
            // 401 maps to "invalid" and any other failure to "error". Login.HandleLoginData and
            // RefreshToken check these values.
            if (webRequest.responseCode == 401)
            {
                errorData["token"] = "invalid"; //Wrong login details
            }
            else
            {
                errorData["token"] = "error"; //Unable to connect.
            }
            
            callback(errorData);
        }
        else
        {
            JSONNode response = JSON.Parse(webRequest.downloadHandler.text);
            if ((bool)(response["success"]))
            {
                if (isLogin)
                {
                    // Encrypt and store email & password
                    PlayerPrefs.SetString("lormelin_pxjr_global_email", AuthCrypto.Encrypt((string)(data["email"])));
                    PlayerPrefs.SetString("lormelin_pxjr_global_password", AuthCrypto.Encrypt((string)(data["password"])));
                    PlayerPrefs.Save();
                }
                callback(response["data"]);
            }
            else
            {
                // With success false, the callback is never invoked and only the loading error is
                // shown.
                LoadingScript.LoadingError(response["error"], false);
            }
        }
    }
}
