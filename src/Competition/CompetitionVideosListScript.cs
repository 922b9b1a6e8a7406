/*
 * Competition video list screen. Start shows a loading overlay and runs a coroutine that fetches
 * "scratch/videos" through the game manager's API client. HandleVideosList then shows an empty
 * placeholder or creates one prefab button per returned node, and hides the overlay in both cases.
 */
using System.Collections;
using UnityEngine;

namespace Competition
{
    public class CompetitionVideosListScript : MonoBehaviour
    {
        public GameObject videoPrefab;
        public GameObject emptyElement;
        public Transform contentHolder;
        
        private Challenges.Scripts.ChallengeBase[] _challengesList;
        
        private void Start()
        {
            LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_page"), this);
            
            // Data loading.
            StartCoroutine(GetVideosList());
        }

        /// <summary>
        /// Get a list of competition videos from the server.
        /// </summary>
        private IEnumerator GetVideosList()
        {
            // This replaces the page message set in Start before the first frame, because the
            // coroutine runs synchronously up to its yield.
            LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_lessons"), this);

            yield return GameManager.Instance.lormelinApi.GetData("scratch/videos",
                HandleVideosList);
        }

        /// <summary>
        /// Handel the videos list.
        /// </summary>
        /// <param name="data">Videos list.</param>
        private void HandleVideosList(SimpleJSON.JSONNode data)
        {
            // A reply with zero nodes shows the placeholder and creates no buttons.
            if (data.Count == 0)
            {
                emptyElement.SetActive(true);
                
            } else
            {
                emptyElement.SetActive(false);
                
                // Each node becomes one prefab instance parented under contentHolder, in reply
                // order. The prefab must carry a VideoButton component. Existing children are not
                // cleared, so this relies on the method running once per screen load.
                foreach (var competition in data)
                {
                    var instance = Instantiate(videoPrefab, contentHolder);
                    instance.GetComponent<VideoButton>().SetVideo(competition);
                }
            }

            LoadingScript.StopLoading();
        }
    }
}
