/*
 * On start, requests "quizzes/" through GameManager's API and, once data arrives, instantiates one
 * numbered card per entry under quizzesParent. Clicking a card stores that quiz's name and id in
 * PlayerPrefs and loads QuizScene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class GetQuizzes : MonoBehaviour
{
    [SerializeField] private GameObject quizPrefab;
    [SerializeField] private Transform quizzesParent;
    
    
    void Start()
    {
        StartCoroutine(GetQuizzesData());
    }

    private IEnumerator GetQuizzesData()
    {
        yield return GameManager.Instance.lormelinApi.GetData("quizzes/", HandleQuizzes);
    }

    private void HandleQuizzes(SimpleJSON.JSONNode data)
    {
        int i = 1;
        // Enumerating a SimpleJSON node yields key/value pairs, which is why each field is read
        // through quiz.Value.
        foreach (var quiz in data)
        {
            // Create a new quiz card
            var quizAdd = Instantiate(quizPrefab, quizzesParent);
            // Cards are numbered from 1 in the order the data enumerates.
            quizAdd.transform.Find("Icon").GetComponent<Text>().text = i.ToString();
            quizAdd.transform.Find("Title").GetComponent<Text>().text = quiz.Value["name"];
            // The foreach variable is fresh on each iteration, so every card's listener keeps its
            // own quiz.
            quizAdd.GetComponent<Button>().onClick.AddListener(() =>
            {
                // The quiz's name and id are handed to QuizScene through PlayerPrefs; QuizManager loads by the id.
                PlayerPrefs.SetString(GameUtility.PlayerPrefKeyQuiz + "title", quiz.Value["name"]);
                // The literal key equals GameUtility.PlayerPrefKeyGlobal + "loadQuiz".
                PlayerPrefs.SetInt("lormelin_pxjr_global_loadQuiz", quiz.Value["id"].AsInt);
                PlayerPrefs.Save();
                SceneManager.LoadScene("QuizScene");
            });
            
            i++;
        }
    }
}
