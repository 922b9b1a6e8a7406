/*
 * For students only, shows a loading indicator, asks the "activities/new" endpoint for
 * per-category counts, and turns on each category's notification marker whose count is above zero
 * before stopping the indicator. Each Load handler stores the chosen activity type under a shared
 * PlayerPrefs key and switches to the list scene, which reads that key back. For non-students no
 * request is made, so the markers keep the active state set in the scene.
 */
using SimpleJSON;
using TMPro;
using UnityEngine;

namespace Activities
{
    public class ActivitiesCategoriesScript : MonoBehaviour
    {
        public GameObject discoverNoti;
        public GameObject guidedNoti;
        public GameObject productionNoti;
        public GameObject evaluationNoti;

        private void Start()
        {
            if (!GameManager.IsStudent()) return;
            LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_page"), this);

            StartCoroutine(GameManager.Instance.lormelinApi.GetData("activities/new", HandleActivitiesData));
        }

        private void HandleActivitiesData(JSONNode obj)
        {
            // Each marker is shown only for a count of at least 1; a count of zero hides it.
            discoverNoti.SetActive((int)obj["discover"] > 0);
            guidedNoti.SetActive((int)obj["guided"] > 0);
            productionNoti.SetActive((int)obj["production"] > 0);
            evaluationNoti.SetActive((int)obj["evaluation"] > 0);

            LoadingScript.StopLoading();
        }

        public void LoadDiscover()
        {
            // The list scene's title switch recognises "guided", "production" and "evaluation" and
            // treats any other stored value as discovery.
            PlayerPrefs.SetString("lormelin_pxjr_global_activityType", GameUtility.ActivityTypes[0]);
            // Saved before the scene change so the stored type is persisted.
            PlayerPrefs.Save();
            LoadActivitiesList();
        }

        public void LoadGuided()
        {
            PlayerPrefs.SetString("lormelin_pxjr_global_activityType", GameUtility.ActivityTypes[1]);
            PlayerPrefs.Save();
            LoadActivitiesList();
        }

        public void LoadProduction()
        {
            PlayerPrefs.SetString("lormelin_pxjr_global_activityType", GameUtility.ActivityTypes[2]);
            PlayerPrefs.Save();
            LoadActivitiesList();
        }

        public void LoadEvaluation()
        {
            PlayerPrefs.SetString("lormelin_pxjr_global_activityType", GameUtility.ActivityTypes[3]);
            PlayerPrefs.Save();
            LoadActivitiesList();
        }

        private static void LoadActivitiesList()
        {
            GameManager.Instance.LoadScene("ActivitiesListScene");
        }
    }
}
