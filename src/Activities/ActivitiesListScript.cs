/*
 * Builds the list of activities for the type picked in the categories scene. Start reads that type
 * from PlayerPrefs, sets the localized title and starts a request for the stored active grade and
 * type. The response handler either shows the "levels_empty" object or creates one button per
 * returned entry under the canvas. The loading indicator is shown in Start, shown again with a
 * different message before the request, and stopped by the handler.
 */
using System.Collections;
using System.Collections.Generic;
using SimpleJSON;
using TMPro;
using UnityEngine;

namespace Activities
{
    public class ActivitiesListScript : MonoBehaviour
    {
        public GameObject buttonPrefab;
        public Transform canvas;
        public GameObject title;

        /// <summary>
        /// Activity type read once in Start; used for the title, the request route and each button.
        /// </summary>
        private string _type;

        private void Start()
        {
            LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_page"), this);

            _type = PlayerPrefs.GetString("lormelin_pxjr_global_activityType");
            var t = title.GetComponent<TextMeshProUGUI>();
            // Any value other than the three listed, including a missing key, gets the discovery
            // title.
            t.text = _type switch
            {
                "guided" => LocalizationHelper.GetStringSync("Activities", "activity_type_guided"),
                "production" => LocalizationHelper.GetStringSync("Activities", "activity_type_production"),
                "evaluation" => LocalizationHelper.GetStringSync("Activities", "activity_type_evaluation"),
                _ => LocalizationHelper.GetStringSync("Activities", "activity_type_discovery")
            };

            StartCoroutine(GetActivitiesList());
        }

        private IEnumerator GetActivitiesList()
        {
            // A missing grade key reads as 0. With grade 3 and type "guided" the route becomes
            // "activities/list/3/guided".
            var grade = PlayerPrefs.GetInt("lormelin_pxjr_global_activeGrade");
            LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_activities"), this);
            yield return GameManager.Instance.lormelinApi.GetData("activities/list/" + grade + "/" + _type, HandleActivitiesList);
        }

        private void HandleActivitiesList(JSONNode data)
        {
            // An empty response shows the empty-state object and creates no buttons.
            if (data.Count == 0)
            {
                GameObject.Find("levels_empty").SetActive(true);
            }
            else
            {
                GameObject.Find("levels_empty").SetActive(false);
                // Buttons are appended under the canvas; existing children are not removed first.
                foreach (var activity in data)
                {
                    var ob = Instantiate(buttonPrefab, canvas);
                    // Each button receives its entry and the type so it can act on the chosen
                    // activity.
                    ob.GetComponent<ActivityButton>().SetActivity(activity, _type);
                }
            }

            LoadingScript.StopLoading();
        }
    }
}
