/*
 * Configures a list button for one activity from a JSON node. It shows the icon or a default logo,
 * a localized title and color, and done and coming-soon badges. Clicks are enabled only for active
 * activities that are not finished evaluations. A click stores the activity id, asks the API for
 * the full activity and writes its fields to PlayerPrefs for the next scene. It then loads the
 * video or quiz scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lean.Gui;
using Quizzes.Scripts.Utilities;
using UnityEngine.Events;
using System.Collections;           // for IEnumerator
using System.Collections.Generic;   // for List<string>, Queue<>, etc.

namespace Activities
{
    public class ActivityButton : MonoBehaviour
    {
        public void SetActivity(SimpleJSON.JSONNode activity, string type)
        {  
            // The stored grade picks the background color below; grade 3 reads LevelsColors[2], so
            // a value of at least 1 is expected.
            int currentGrade = PlayerPrefs.GetInt("lormelin_pxjr_global_activeGrade");
            Transform cap = transform.Find("Cap");
            
            // image
            Image image = cap.Find("Image").GetComponent<Image>();
            
            // title
            Transform bulle = cap.Find("Title").Find("Text");
            
            if (image)
            {
                // With a non-empty icon URL the sprite is downloaded by a coroutine running on
                // this button; otherwise the bundled logo is loaded from Resources.
                if (activity["icon"] != null && !string.IsNullOrEmpty(activity["icon"].Value))
                {
                    StartCoroutine(GameManager.LoadSpriteFromUrl(activity["icon"].Value, image));
                }
                else
                {
                    image.sprite = Resources.Load<Sprite>("logo_pixel_junior");
                }
            }
            
            if (bulle)
            {
                if (activity["icon"] != null && !string.IsNullOrEmpty(activity["icon"].Value))
                {
                    bulle.GetComponent<TextMeshProUGUI>().text = GetLocalizedTitle(activity);
                }
                else
                {
                    bulle.GetComponent<TextMeshProUGUI>().text = LocalizationHelper.GetStringSync("Activities", "action_open_activity");;
                }
                
                // The color applies only when TryParseHtmlString accepts the value, such as
                // "#FF0000"; an unparsable string leaves the text color unchanged.
                if (activity["color"] != null && !string.IsNullOrEmpty(activity["color"].Value) && ColorUtility.TryParseHtmlString(activity["color"], out Color newCol))
                    bulle.GetComponent<TextMeshProUGUI>().color = newCol;
            }

            // A missing flag defaults to "0", so an activity without isDone counts as not done and
            // one without isActive counts as inactive.
            bool isDone = (activity["isDone"] ?? "0") == 1, isActive = (activity["isActive"] ?? "0") == 1;
            transform.Find("isDone").gameObject.SetActive(isDone);
            transform.Find("isSoon").gameObject.SetActive(!isActive);

            // && binds tighter than ||, so the button is disabled when the activity is inactive,
            // or when it is done and of type "evaluation"; a done activity of another type stays
            // clickable.
            if (isDone && type == "evaluation" || !isActive) gameObject.GetComponent<LeanButton>().interactable = false;
            else
            {
                cap.Find("bg").GetComponent<Image>().color = GameUtility.LevelsColors[currentGrade-1];
                gameObject.GetComponent<LeanButton>().interactable = true;
                GetComponent<LeanButton>().OnClick.AddListener(() =>
                {
                    // The id is stored as text for later scenes and passed as an int to fetch the
                    // full activity.
                    PlayerPrefs.SetString("lormelin_pxjr_global_activityId", (string)activity["id"]);
                    PlayerPrefs.Save();
                    LoadActivity((int)activity["id"]);
                });
            }
        }
        
        private void LoadActivity(int activityId)
        {
            StartCoroutine(GameManager.Instance.lormelinApi.GetData("activities/get/" + activityId,
                activity =>
                {
                    PlayerPrefs.SetString("lormelin_pxjr_quiz_title", GetLocalizedTitle(activity));
                    PlayerPrefs.SetString("lormelin_pxjr_quiz_quiz_type", (string)activity["quiz_type"]);
                    
                    // The switch below compares this text with "1" for the video scene and "2" for
                    // the quiz scene; any other value only logs.
                    string next = activity["next"].ToString();
                    
                    // Prepare the next part
                    if (activity["quiz"] != null) PlayerPrefs.SetInt("lormelin_pxjr_global_loadQuiz", activity["quiz"]);
                    else PlayerPrefs.SetInt("lormelin_pxjr_global_loadQuiz", 0);
                    // Deleting the key when there is no video keeps a URL from a previously
                    // launched activity from being reused.
                    if (activity["video"] != null) PlayerPrefs.SetString("lormelin_pxjr_global_videoURL", GetLocalizedVideo(activity));
                    else PlayerPrefs.DeleteKey("lormelin_pxjr_global_videoURL");
                    
                    PlayerPrefs.SetInt("lormelin_pxjr_global_competitionVideoId", 0);
                    
                    // Saved before the scene load so the next scene reads the written values.
                    PlayerPrefs.Save();
                    
                    // Load the next part
                    switch (next)
                    {
                        case "1":
                            GameManager.Instance.LoadScene("VideoScene");
                            break;
                        case "2":
                            GameManager.Instance.LoadScene("QuizScene");
                            break;
                        default:
                            Debug.Log("No video or quiz found for this activity.");
                            break;
                    }
                }));
        }
        
        /// <summary>
        /// Tries "title_" plus the current language code (e.g. "title_en"), then "title_fr", then
        /// "title", skipping missing or empty values, and ends with "Activity".
        /// </summary>
        private string GetLocalizedTitle(SimpleJSON.JSONNode activity)
        {
            string currentLang = LocalizationHelper.GetCurrentLanguageCode();
            string titleKey = "title_" + currentLang;
            if (activity[titleKey] != null && !string.IsNullOrEmpty(activity[titleKey].Value))
                return activity[titleKey].Value;
            if (activity["title_fr"] != null && !string.IsNullOrEmpty(activity["title_fr"].Value))
                return activity["title_fr"].Value;
            if (activity["title"] != null && !string.IsNullOrEmpty(activity["title"].Value))
                return activity["title"].Value;
            return "Activity";
        }
        
        /// <summary>
        /// Same fallback order with "video_" keys; returns an empty string when no video field has
        /// a value.
        /// </summary>
        private string GetLocalizedVideo(SimpleJSON.JSONNode activity)
        {
            string currentLang = LocalizationHelper.GetCurrentLanguageCode();
            string videoKey = "video_" + currentLang;
            if (activity[videoKey] != null && !string.IsNullOrEmpty(activity[videoKey].Value))
                return activity[videoKey].Value;
            if (activity["video_fr"] != null && !string.IsNullOrEmpty(activity["video_fr"].Value))
                return activity["video_fr"].Value;
            if (activity["video"] != null && !string.IsNullOrEmpty(activity["video"].Value))
                return activity["video"].Value;
            return "";
        }
    }
}
