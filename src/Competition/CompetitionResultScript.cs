/*
 * Results screen for a competition. Start shows a loading overlay and runs a coroutine that
 * requests "scratch/results" from the game manager's API client. The JSON reply goes to
 * HandleStudentsList, which shows either the empty placeholder or the six score rows, copies each
 * score string into its row and then hides the overlay.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Competition
{
    public class CompetitionResultScript : MonoBehaviour
    {
        public Transform total;
        public Transform originality;
        public Transform code;
        public Transform functionality;
        public Transform design;
        public Transform difficulty;
        public Transform empty;

        private void Start()
        {
            // StartCoroutine runs GetResults at once up to its first yield, so this page message
            // is replaced by the results message before any frame is drawn.
            LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_page"), this);
            
            // Data loading.
            StartCoroutine(GetResults());
        }
        
        /// <summary>
        /// Get the competition results from the server.
        /// </summary>
        private IEnumerator GetResults()
        {
            LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_results"), this);

            yield return GameManager.Instance.lormelinApi.GetData("scratch/results",
                HandleStudentsList);
        }
        
        /// <summary>
        /// Handle the competition results.
        /// </summary>
        /// <param name="results">The list or results.</param>
        private void HandleStudentsList(SimpleJSON.JSONNode results)
        {
            // Emptiness is detected by comparing strings exactly. Only a total of exactly "0/100"
            // hides the rows; any other text, for example "0 / 100", takes the else branch.
            if (results["total"].Value == "0/100")
            {
                // Empty collection.
                empty.gameObject.SetActive(true);
                total.gameObject.SetActive(false);
                originality.gameObject.SetActive(false);
                code.gameObject.SetActive(false);
                functionality.gameObject.SetActive(false);
                design.gameObject.SetActive(false);
                difficulty.gameObject.SetActive(false);

            } else
            {
                empty.gameObject.SetActive(false);
                total.gameObject.SetActive(true);
                originality.gameObject.SetActive(true);
                code.gameObject.SetActive(true);
                functionality.gameObject.SetActive(true);
                design.gameObject.SetActive(true);
                difficulty.gameObject.SetActive(true);

                // Each row Transform needs a child named "Result" holding a TextMeshProUGUI. If
                // there is no such child, Find returns null and this line throws. Values are shown
                // verbatim, for example "72/100".
                total.Find("Result").GetComponent<TextMeshProUGUI>().text = results["total"].Value;
                originality.Find("Result").GetComponent<TextMeshProUGUI>().text = results["originality"].Value;
                code.Find("Result").GetComponent<TextMeshProUGUI>().text = results["code"].Value;
                functionality.Find("Result").GetComponent<TextMeshProUGUI>().text = results["functionality"].Value;
                design.Find("Result").GetComponent<TextMeshProUGUI>().text = results["design"].Value;
                difficulty.Find("Result").GetComponent<TextMeshProUGUI>().text = results["difficulty"].Value;
            }

            // Reached in both branches, so the overlay is hidden whether or not there are results.
            LoadingScript.StopLoading();
        }
    }
}
