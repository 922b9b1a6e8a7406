/*
 * Marks a competition as done on the server. SetCompetitionDone shows a saving overlay and runs a
 * coroutine on the caller's component that posts to "scratch/done/{id}", for example
 * "scratch/done/7". The reply callback clears the stored competition video id to 0, hides the
 * overlay and steps back two scenes.
 */
using System.Collections;
using UnityEngine;

namespace Competition
{
    public static class CompetitionUtility
    {
        public static void SetCompetitionDone(MonoBehaviour monoBehaviour, int competitionId)
        {
            LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_saving_progress"), monoBehaviour);
            // The coroutine belongs to the passed MonoBehaviour, so it stops if that object is
            // destroyed or deactivated before the reply arrives.
            monoBehaviour.StartCoroutine(SaveProgressCoroutine(competitionId));
        }

        private static IEnumerator SaveProgressCoroutine(int competitionId)
        {
            yield return GameManager.Instance.lormelinApi.PostData(
                "scratch/done/" + competitionId,
                response =>
                {
                    Debug.Log(response);
                    
                    // Clear competition video id.
                    PlayerPrefs.SetInt("lormelin_pxjr_global_competitionVideoId", 0);
                    PlayerPrefs.Save();

                    LoadingScript.StopLoading();
                    
                    // This runs only inside the response callback, after the stored id is reset
                    // and saved.
                    GameManager.Instance.PreviousScene(2);
                }
            );
        }
    }
}
