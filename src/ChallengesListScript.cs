/*
 * Lists the challenges of the active grade while a loading indicator shows. The callback creates
 * one button per challenge, or shows the empty element when the result is null or empty. It then
 * stops the loading indicator.
 */
using Challenges.Scripts;
using UnityEngine;

public class ChallengesListScript : MonoBehaviour
{
    public GameObject challengePrefab;
    public Transform contentHolder;

    public GameObject emptyElement;

    private void Start()
    {
        GetChallengesList();
    }

    /// <summary>
    ///     Fetch challenges of the active grade from the server
    /// </summary>
    private void GetChallengesList()
    {
        // Falls back to grade 1 when no grade has been saved.
        var grade = PlayerPrefs.GetInt("lormelin_pxjr_global_activeGrade", 1);
        LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_challenges"), this);
        // Old entries are destroyed before the request, so new results never pile onto a previous
        // list.
        foreach (Transform child in contentHolder) Destroy(child.gameObject);
        ChallengeUtility.GetChallenges(this, grade, HandleChallengesList);
    }

    private void HandleChallengesList(ChallengeBase[] challenges)
    {
        if (challenges == null || challenges.Length == 0)
            // No challenges available
            emptyElement.SetActive(true);
        else
            // Display the challenges
            foreach (var challenge in challenges)
            {
                emptyElement.SetActive(false);
                var newChallenge = Instantiate(challengePrefab, contentHolder);
                newChallenge.GetComponent<ChallengeButton>().SetChallenge(challenge);
            }

        LoadingScript.StopLoading();
    }
}
