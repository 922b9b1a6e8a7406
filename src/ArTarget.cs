using System;
using System.Collections;
using UnityEngine;

public class ArTarget : MonoBehaviour
{
    private const string TargetUrl = "https://app.example/checkShort/";

    public static string TargetId;
    private bool _isLoading;

    private void Update()
    {
        for (var i = 0; i < Input.touchCount; i++)
        {
            Touch touch = Input.GetTouch(i);
            if (touch.phase == TouchPhase.Began)
            {
                Debug.Log("Touch detected");

                Debug.Log(TargetId);
            }
        }
    }

    public void LoadVideo()
    {
        // Ignores taps while a request is pending; the flag is cleared only once a response is
        // handled.
        if (_isLoading)
            return;

        StartCoroutine(GetVideoUrl());
    }

    /// <summary>
    ///     Coroutine to fetch the video URL data from the server.
    ///     Starts an HTTP GET request to TargetUrl + TargetId, waits for completion, then calls HandleVideoUrlData.
    ///     Sets _isLoading to true during execution to prevent concurrent requests.
    /// </summary>
    private IEnumerator GetVideoUrl()
    {
        _isLoading = true;
        yield return LormelinApi.GetExternalData(TargetUrl + TargetId, HandleVideoUrlData);
    }

    /// <summary>
    ///     Processes the video URL data received from the new endpoint.
    ///     Expects plain text URL, saves to PlayerPrefs if valid http/https URL, uses default URL if invalid.
    ///     Sets competition video ID to 0, loads VideoScene, and resets _isLoading.
    /// </summary>
    /// <param name="data">Plain text URL received from the network request.</param>
    private void HandleVideoUrlData(string data)
    {
        // Only absolute http or https URLs are stored; anything else, including an empty reply,
        // falls back to the default video.
        if (Uri.TryCreate(data, UriKind.Absolute, out Uri uriResult) &&
            (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
        {
            PlayerPrefs.SetString("lormelin_pxjr_global_videoURL", data);
        }
        else
        {
            Debug.LogError("Invalid URL. Using default URL.");
            PlayerPrefs.SetString("lormelin_pxjr_global_videoURL", "https://app.example/app/videos/example.mp4");
        }

        // Resets the competition video id and the quiz id so the video scene does not treat this as a
        // competition video nor open a stale quiz at its end.
        PlayerPrefs.SetInt("lormelin_pxjr_global_competitionVideoId", 0);
        PlayerPrefs.SetInt("lormelin_pxjr_global_loadQuiz", 0);
        PlayerPrefs.Save();

        _isLoading = false;
        GameManager.Instance.LoadScene("VideoScene");
    }
}
