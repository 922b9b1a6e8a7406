/*
 * Drives the quiz screen from QuizEvents through three handlers. UpdateQuizUI refreshes the
 * header's grade label and panel colors for the quiz type. UpdateQuestionUI chooses the text
 * layout with a question image or the media layout, then spawns shuffled answer prefabs.
 * DisplayResolutionScreen shows the result overlay; correct and incorrect results hide it after
 * two seconds, while a finished result stays open, counts the score up frame by frame and can mark
 * a competition done once. _quizType, set by UpdateQuizUI, later decides how CalculateScore shows
 * the score.
 */
namespace Quizzes.Scripts.Monos
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Competition;
    using Quizzes.Scripts.ScriptableObjects;
    using TMPro;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;

    public class QuizUIManager : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] private QuizEvents quizEvents;
        
        [Header("UI Elements (prefabs)")]
        [SerializeField] private AnswerData answerPrefab;
        [SerializeField] private AnswerData answer2Prefab;
        [SerializeField] private UIElements uiElements;

        [Space]
        [SerializeField] private UIManagerParameters quizParameters;
        /// <summary>
        /// Holds the answer objects spawned for the current question; EraseAnswers destroys them
        /// and empties the list before each new set is created.
        /// </summary>
        private List<AnswerData> _currentAnswers = new List<AnswerData>();
        /// <summary>
        /// Animator parameter hash computed in Start; it is set to 2 when the overlay opens and to
        /// 1 when the timed close runs.
        /// </summary>
        private int _resStateHash;
        /// <summary>
        /// Keeps the running close timer so a new result can stop the previous timer before it
        /// closes the new overlay early.
        /// </summary>
        private IEnumerator _ieDisplayTimedResolution;
        /// <summary>
        /// Read in Start; PlayerPrefs.GetInt returns 0 for a missing key, and 0 skips the
        /// competition report in UpdateResUI.
        /// </summary>
        private int _competitionDone;
        /// <summary>
        /// Set after the first SetCompetitionDone call, so later Finished screens in this instance
        /// don't report again.
        /// </summary>
        private bool _proceed;
        private string _quizType;

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable with the same method groups keeps events
        /// from reaching a disabled object and prevents duplicate handlers when it is re-enabled.
        /// </summary>
        private void OnEnable()
        {
            quizEvents.UpdateQuizUI += UpdateQuizUI;
            quizEvents.UpdateQuestionUI += UpdateQuestionUI;
            quizEvents.DisplayResolutionScreen += DisplayResolutionScreen;
        }

        private void OnDisable()
        {
            quizEvents.UpdateQuizUI -= UpdateQuizUI;
            quizEvents.UpdateQuestionUI -= UpdateQuestionUI;
            quizEvents.DisplayResolutionScreen -= DisplayResolutionScreen;
        }

        private void Start()
        {
            // Start runs after OnEnable, so an event raised between the two would still see the
            // hash and competition id as 0.
            _competitionDone = PlayerPrefs.GetInt("lormelin_pxjr_global_competitionVideoId");
            uiElements.QuizTitle.text = PlayerPrefs.GetString("lormelin_pxjr_quiz_title", "Quiz");
            _resStateHash = Animator.StringToHash("ScreenState");
        }

        private void UpdateQuizUI()
        {
            _quizType = PlayerPrefs.GetString("lormelin_pxjr_quiz_quiz_type");
            var currentGrade = PlayerPrefs.GetInt("lormelin_pxjr_global_activeGrade");
            var gradeObject = uiElements.MainCanvas.Find("TitleParent").Find("GradeParent").Find("Grade");
            var progressionLevel = gradeObject.Find("Text").GetComponent<TextMeshProUGUI>();
            // The grade is one-based, so grade 1 takes element 0 of LevelsColors.
            gradeObject.GetComponent<Image>().color = GameUtility.LevelsColors[currentGrade - 1];

            // Grades 1 to 13 map to fixed labels; any other value keeps the label's current text.
            progressionLevel.text = currentGrade switch
            {
                1 => "CP",
                2 => "CE1",
                3 => "CE2",
                4 => "CM1",
                5 => "CM2",
                6 => "CE6",
                7 => "1AC",
                8 => "2AC",
                9 => "3AC",
                10 => "TC",
                11 => "PS",
                12 => "MS",
                13 => "GS",
                _ => progressionLevel.text
            };
            
            // Only "discover" and "evaluation" recolor both panels; any other type keeps the
            // colors already on them.
            switch (_quizType)
            {
                case "discover":
                    uiElements.MainCanvas.Find("Quiz").GetComponent<Image>().color = new Color(0.988f, 0.725f, 0.314f, 1f);
                    uiElements.MainCanvas.Find("Quiz2").GetComponent<Image>().color = new Color(0.988f, 0.725f, 0.314f, 1f);
                    break;
                case "evaluation":
                    uiElements.MainCanvas.Find("Quiz").GetComponent<Image>().color = new Color(0.600f, 0.255f, 0.596f, 1f);
                    uiElements.MainCanvas.Find("Quiz2").GetComponent<Image>().color = new Color(0.600f, 0.255f, 0.596f, 1f);
                    break;
            }
        }

        private void UpdateQuestionUI(Question question)
        {
            // If any option has a non-empty localized media URL, the whole question uses the Quiz2
            // layout, and the question's own image is not loaded.
            var answer2 = question.options.Any(answer => !string.IsNullOrEmpty(answer.GetLocalizedMediaURL()));
            
            if (answer2)
            {
                uiElements.MainCanvas.Find("Quiz").gameObject.SetActive(false);
                uiElements.MainCanvas.Find("Image").gameObject.SetActive(false);
                uiElements.MainCanvas.Find("Next").gameObject.SetActive(false);
                
                uiElements.MainCanvas.Find("Quiz2").gameObject.SetActive(true);
                
                uiElements.Question2InfoTextObject.text = question.GetLocalizedQuestion();
            }
            else
            {
                uiElements.MainCanvas.Find("Quiz2").gameObject.SetActive(false);
                uiElements.MainCanvas.Find("Quiz").gameObject.SetActive(true);
                uiElements.MainCanvas.Find("Image").gameObject.SetActive(true);
                uiElements.MainCanvas.Find("Next").gameObject.SetActive(true);
                
                uiElements.QuestionInfoTextObject.text = question.GetLocalizedQuestion();

                var imageComponent = uiElements.QuizImageFull.transform.Find("QuestionImage").GetComponent<Image>();
                // The image is loaded only when both targets exist. A URL starts one load
                // coroutine each for the inline and the zoomed image; an empty URL uses the
                // bundled "logo_pixel_junior" sprite for both.
                if (uiElements.QuizImage != null && imageComponent != null)
                {
                    var imageUrl = question.GetLocalizedMediaURL();
        
                    if (!string.IsNullOrEmpty(imageUrl))
                    {
                        StartCoroutine(GameManager.LoadSpriteFromUrl(imageUrl, uiElements.QuizImage));
                        StartCoroutine(GameManager.LoadSpriteFromUrl(imageUrl, imageComponent));
                    }
                    else
                    {
                        uiElements.QuizImage.sprite = Resources.Load<Sprite>("logo_pixel_junior");
                        imageComponent.sprite = Resources.Load<Sprite>("logo_pixel_junior");
                    }
                }
            }
            
            // The same flag that chose the layout picks the answer prefab and its parent area, so
            // the answers land in the panel that was just activated.
            CreateAnswers(question, answer2);
        }

        private void DisplayResolutionScreen(ResolutionScreenType type, string score)
        {
            // The text is filled before the animator opens the overlay, and turning off
            // blocksRaycasts stops taps on the quiz behind it.
            UpdateResUI(type, score);
            
            uiElements.ResolutionScreenAnimator.SetInteger(_resStateHash, 2);
            uiElements.MainCanvasGroup.blocksRaycasts = false;

            // Finished returns before the timer is scheduled, so the final overlay stays open and
            // the main canvas stays non-interactive.
            if (type == ResolutionScreenType.Finished) return;
            
            // Without this stop, after two quick results the first timer would close the second
            // overlay in under two seconds.
            if (_ieDisplayTimedResolution is not null) StopCoroutine(_ieDisplayTimedResolution);
            _ieDisplayTimedResolution = DisplayTimedResolution();
            StartCoroutine(_ieDisplayTimedResolution);
        }

        private IEnumerator DisplayTimedResolution()
        {
            yield return new WaitForSeconds(2f);
            
            uiElements.ResolutionScreenAnimator.SetInteger(_resStateHash, 1);
            uiElements.MainCanvasGroup.blocksRaycasts = true;
        }

        private void UpdateResUI(ResolutionScreenType type, string score)
        {
            switch (type)
            {
                case ResolutionScreenType.Correct:
                    uiElements.ResolutionBg.color = quizParameters.CorrectBgColor;
                    uiElements.ResolutionStateInfoText.text = LocalizationHelper.GetStringSync("Quiz", "quiz_correct");
                    uiElements.ResolutionStateInfoDesc.text = LocalizationHelper.GetStringSync("Quiz", "quiz_congratulations");
                    uiElements.FinalScoreText.text = score;

                    uiElements.DoneButton.SetActive(false);

                    break;

                case ResolutionScreenType.Incorrect:
                    uiElements.ResolutionBg.color = quizParameters.IncorrectBgColor;
                    uiElements.ResolutionStateInfoText.text = LocalizationHelper.GetStringSync("Quiz", "quiz_incorrect");
                    uiElements.ResolutionStateInfoDesc.text = LocalizationHelper.GetStringSync("Quiz", "quiz_incorrect_message");
                    uiElements.FinalScoreText.text = score;

                    uiElements.DoneButton.SetActive(false);
                    break;

                case ResolutionScreenType.Finished:
                default:
                    uiElements.ResolutionBg.color = quizParameters.FinalBgColor;
                    uiElements.ResolutionStateInfoText.text = LocalizationHelper.GetStringSync("Quiz", "quiz_finish");
                    uiElements.ResolutionStateInfoDesc.text = "";
               
                    // StartCoroutine runs CalculateScore up to its first yield right away, so the
                    // description text is already set before the code below runs.
                    StartCoroutine(CalculateScore());
                    
                    // This check reads quizEvents.currentFinalScore directly, not the counted
                    // display. For example, competition id 5 with a score of 3 is reported once; a
                    // score of 1 is never reported.
                    if (_competitionDone > 0 && quizEvents.currentFinalScore >= 2 && !_proceed)
                    {
                        CompetitionUtility.SetCompetitionDone(this, _competitionDone);
                        _proceed = true; 
                    }

                    uiElements.ResultUIElements.gameObject.SetActive(true);
                    uiElements.DoneButton.SetActive(true);
                    break;
            }
        }

        /// <summary>
        /// For "discover" quizzes the score stays blank, and a score of 0 or less shows the
        /// no-points message. Otherwise the description is replaced and the count rises by one per
        /// frame; a score of 3 shows "1", "2" and then "3", each followed by the points word, over
        /// three frames.
        /// </summary>
        private IEnumerator CalculateScore()
        {
            if (_quizType == "discover")
            {
                uiElements.FinalScoreText.text = "";
                yield break;
            }
            
            if (quizEvents.currentFinalScore <= 0)
            { 
                uiElements.FinalScoreText.text = LocalizationHelper.GetStringSync("Quiz", "quiz_no_points");
                yield break;
            }
            
            uiElements.ResolutionStateInfoDesc.text = LocalizationHelper.GetStringSync("Quiz", "quiz_final_score");

            var score = 0;
            
            while (score < quizEvents.currentFinalScore)
            {
                score++;
                uiElements.FinalScoreText.text = score.ToString() + " " + LocalizationHelper.GetStringSync("Quiz", "quiz_points");
                yield return null;
            }
        }

        // Generates dynamically the answers and randomize their order
        private void CreateAnswers(Question question, bool isAnswer2 = false)
        {
            EraseAnswers();

            // This is a Fisher–Yates shuffle of option indices: moving down from the last slot,
            // each slot swaps with a random slot from 0 to n. With 4 options, n goes 3, 2, 1, and
            // every order is equally likely.
            var randomOrder = Enumerable.Range(0, question.options.Length).ToList();
            var rand = new System.Random();

            var n = randomOrder.Count;
            
            while (n > 1)
            {
                n--;
                var k = rand.Next(n + 1);

                (randomOrder[k], randomOrder[n]) = (randomOrder[n], randomOrder[k]);
            }

            if (isAnswer2)
            {
                foreach (var option in randomOrder)
                {
                    var answer = Instantiate(answer2Prefab, uiElements.Answers2ContentArea);
                    // The original index is passed along with the text, so each answer keeps its
                    // identity whatever its display position.
                    answer.UpdateData(question.options[option].GetLocalizedText(), option, question.options[option].GetLocalizedMediaURL());
                    _currentAnswers.Add(answer);
                }
            }
            else
            {
                foreach (var option in randomOrder)
                {
                    var answer = Instantiate(answerPrefab, uiElements.AnswersContentArea);
                    // The text layout passes "" as the media URL, so these answers show text only.
                    answer.UpdateData(question.options[option].GetLocalizedText(), option, "");
                    _currentAnswers.Add(answer);
                }
            }
        }

        private void EraseAnswers()
        {
            foreach (var answer in _currentAnswers)
            {
                // Unity's Destroy takes effect at the end of the frame, but the list is cleared at
                // once, so new answers are tracked apart from the ones being removed.
                Destroy(answer.gameObject);
            }

            _currentAnswers.Clear();
        }

        /// <summary>
        /// Shows the full-size image and hides the top buttons; CloseZoomImage reverses both steps.
        /// </summary>
        public void ZoomImage()
        {
            uiElements.QuizImageFull.SetActive(true);

            foreach (var button in uiElements.QuizTopButtons)
            {
                button.SetActive(false);
            }
        }

        public void CloseZoomImage()
        {
            uiElements.QuizImageFull.SetActive(false);

            foreach (var button in uiElements.QuizTopButtons)
            {
                button.SetActive(true);
            }
        }

        /// <summary>
        /// Finished is also the branch that UpdateResUI's default case uses, so any other value
        /// behaves like a finished quiz.
        /// </summary>
        public enum ResolutionScreenType
        {
            Correct,
            Incorrect,
            Finished
        }
    }
}
