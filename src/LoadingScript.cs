/*
 * Controls a single shared loading overlay, found by its hierarchy path and cached in a static
 * field. Loading shows white text and hides Retry. When given a runner, it also starts a 30-second
 * timeout on it, replacing any earlier one. LoadingError shows red text and Retry, and StopLoading
 * hides the overlay and cancels the timeout. When the timeout expires it calls LoadingError on the
 * coroutine path.
 */
using System.Collections;
using TMPro;
using UnityEngine;
public static class LoadingScript
{
    /// <summary>
    /// The static field outlives scene loads. If the cached object is destroyed, Unity's overloaded
    /// == null reports true and triggers a fresh lookup.
    /// </summary>
    static GameObject loadingObject;
    private static MonoBehaviour coroutineRunner;
    private static Coroutine timeoutCoroutine;

    public static void Loading(string loadingText = "", MonoBehaviour runner = null)
    {
        if (string.IsNullOrEmpty(loadingText))
        {
            loadingText = LocalizationHelper.GetStringSync("Loading", "loading_default");
        }

        if (loadingObject == null)
        {
            // Requires an active object named Settings_Help with Canvas/Loading_lormelin beneath
            // it; the result is cached after the first lookup.
            loadingObject = GameObject.Find("Settings_Help").transform.Find("Canvas").Find("Loading_lormelin").gameObject;
        }
        loadingObject.SetActive(true);
        loadingObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = loadingText;
        loadingObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = new Color(1, 1, 1);
        loadingObject.transform.Find("Retry").gameObject.SetActive(false);

        // Without a runner no timeout is started, and any timeout already running is left alone.
        if (runner == null)
        {
            return;
        }
        // Only one timeout runs at a time, so each call with a runner restarts the 30-second
        // window.
        if (coroutineRunner != null && timeoutCoroutine != null)
        {
            coroutineRunner.StopCoroutine(timeoutCoroutine);
        }
        coroutineRunner = runner;
        
        timeoutCoroutine = coroutineRunner.StartCoroutine(LoadingTimeout());
    }

    public static void LoadingError(string loadingText = "", bool fromCoroutine = false)
    {
        // If StopLoading has already cleared the runner, a late timeout call shows nothing.
        if (fromCoroutine && coroutineRunner == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(loadingText))
        {
            loadingText = LocalizationHelper.GetStringSync("Loading", "loading_error");
        }
        
        if (loadingObject == null)
        {
            loadingObject = GameObject.Find("Settings_Help").transform.Find("Canvas").Find("Loading_lormelin").gameObject;
        }
        loadingObject.SetActive(true);
        loadingObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = loadingText;
        loadingObject.transform.Find("Text").GetComponent<TextMeshProUGUI>().color = new Color(1, 0, 0);
        loadingObject.transform.Find("Retry").gameObject.SetActive(true);
    }
 
    public static void StopLoading()
    {
        if (loadingObject == null)
        {
            loadingObject = GameObject.Find("Settings_Help").transform.Find("Canvas").Find("Loading_lormelin").gameObject;
        }
        loadingObject.SetActive(false);
        
        // The timeout fields are cleared only when a runner was registered.
        if (coroutineRunner == null)
        {
            return;
        }

        if (timeoutCoroutine != null)
        {
            coroutineRunner.StopCoroutine(timeoutCoroutine);
        }
        timeoutCoroutine = null;
        coroutineRunner = null;
    }
    
    private static IEnumerator LoadingTimeout()
    {
        // WaitForSeconds uses scaled time, so a timeScale of 0 pauses the countdown. The coroutine
        // also stops if the runner is disabled or destroyed.
        yield return new WaitForSeconds(30);
        LoadingError("", true);
    }
}
