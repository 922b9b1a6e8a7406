/*
 * Fills a video list button from a JSON node: a localized title, the closed and done markers and,
 * for open videos, a click handler. The handler stores the video's URL, id, quiz flag and title in
 * PlayerPrefs, then loads VideoScene, whose VideoURL script reads those keys back.
 */
using Lean.Gui;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

public class VideoButton : MonoBehaviour
{
    public void SetVideo(JSONNode video)
    {
        var cap = transform.Find("Cap");

        cap.Find("Text").GetComponent<Text>().text = GetLocalizedTitle(video);

        // An absent flag counts as "0", and only a value equal to 1 turns the flag on.
        var isDone = (video["isDone"] ?? "0") == 1;
        var isClosed = (video["isClosed"] ?? "0") == 1;

        cap.Find("isClosed").gameObject.SetActive(isClosed);
        cap.Find("Image").gameObject.SetActive(!isClosed);
        transform.Find("isDone").gameObject.SetActive(isDone);

        if (isClosed)
        {
            // Closed videos are dimmed to 0.8 alpha, made non-interactive and given no click
            // listener.
            transform.gameObject.GetComponent<LeanButton>().interactable = false;
            transform.gameObject.GetComponent<CanvasGroup>().alpha = 0.8f;
        }
        else
        {
            transform.gameObject.GetComponent<LeanButton>().interactable = true;
            transform.gameObject.GetComponent<CanvasGroup>().alpha = 1f;
            // The listener captures this video node, so each button stores its own video's values
            // when clicked.
            GetComponent<LeanButton>().OnClick.AddListener(() =>
                {
                    PlayerPrefs.SetString("lormelin_pxjr_global_videoURL", video["url"]);
                    PlayerPrefs.SetInt("lormelin_pxjr_global_competitionVideoId", video["id"]);
                    PlayerPrefs.SetInt("lormelin_pxjr_global_loadQuiz", video["quiz"]);
                    PlayerPrefs.SetString("lormelin_pxjr_quiz_title", GetLocalizedTitle(video));
                    PlayerPrefs.Save();
                    GameManager.Instance.LoadScene("VideoScene");
                }
            );
        }
    }

    /// <summary>
    /// Tries "title_" plus the current language code, then title_fr, then title, and finally the
    /// literal "Video". For example, with code "en", an empty title_en and a set title_fr, the
    /// French title is returned.
    /// </summary>
    private string GetLocalizedTitle(JSONNode video)
    {
        var langCode = LocalizationHelper.GetCurrentLanguageCode();
        var titleKey = "title_" + langCode;

        // Try exact match for current language
        if (video[titleKey] != null && !string.IsNullOrEmpty(video[titleKey].Value))
            return video[titleKey].Value;

        // Fallback to French
        if (video["title_fr"] != null && !string.IsNullOrEmpty(video["title_fr"].Value))
            return video["title_fr"].Value;

        // Fallback to default title
        if (video["title"] != null && !string.IsNullOrEmpty(video["title"].Value))
            return video["title"].Value;

        // Last resort fallback
        return "Video";
    }
}
