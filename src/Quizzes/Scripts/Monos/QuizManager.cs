/*
 * Runs one quiz session: it loads the quiz whose id is stored in player prefs, restores answers
 * saved earlier, then shows questions one at a time in fixed or random order. Answer picks come in
 * through quizEvents and go to UpdateAnswers, which may call BeforeAcceptAnswer and then
 * AcceptAnswer; a countdown can also call AcceptAnswer. AcceptAnswer scores the question, colours
 * its progress marker, posts all submitted answers and schedules the next Display. The methods
 * share _currentQuestionIndex, _pickedAnswers, _finishedQuestions and _submittedAnswers, so the
 * path markers must exist before saved responses are restored.
 */
using Challenges.Scripts;
using Quizzes.Scripts.ScriptableObjects;
using Quizzes.Scripts.Utilities;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Quizzes.Scripts.Monos
{
    public class QuizManager : MonoBehaviour
    {
        [SerializeField] private QuizEvents quizEvents;
        [SerializeField] private Transform questionsPath;
        [SerializeField] private GameObject questionsPathPrefab;

        [SerializeField] private TextMeshProUGUI questionNumText;

        [SerializeField] private TextMeshProUGUI timerText;
        [SerializeField] private Animator timerAnimator;
        [SerializeField] private Image timerCircle;
        [SerializeField] private Color timerHalfWayOutColor = Color.yellow;
        [SerializeField] private Color timerAlmostOutColor = Color.red;
        [SerializeField] private Color timerDefaultColor = Color.black;
        [SerializeField] private Color timerCircleDefaultColor = new(0, 211, 255);

        private Data _data = new();
        private List<AnswerData> _pickedAnswers = new();
        /// <summary>
        /// Question indices in the order they were finished, restored ones first; its Count also
        /// picks the next path marker, so the n-th finished question colours the n-th marker,
        /// whatever its own index.
        /// </summary>
        private List<int> _finishedQuestions = new();
        /// <summary>
        /// Maps a question index to its sorted, distinct option indices; the whole map is sent on
        /// every post, not only the latest answer.
        /// </summary>
        private readonly Dictionary<int, List<int>> _submittedAnswers = new();
        private List<GameObject> _pathQuestions = new();

        /// <summary>
        /// Index into _data.questions of the question on screen; only GetRandomQuestion changes it,
        /// and picking, timing and checking all read it.
        /// </summary>
        private int _currentQuestionIndex;
        private int _timerStateParaHash;

        /// <summary>
        /// Coroutine handles are kept so that a pending next-question wait or a running countdown
        /// can be stopped before a new one starts.
        /// </summary>
        private IEnumerator _ieWaitTillNextQuestion;
        private IEnumerator _ieStartTimer;
        private bool _isRandom;

        /// <summary>
        /// Counts both restored and newly answered questions, so a quiz restored with every
        /// question answered is finished at once.
        /// </summary>
        private bool IsFinished => _finishedQuestions.Count >= _data.questions.Length;

        private void OnEnable()
        {
            quizEvents.UpdateAnswerUI += UpdateAnswers;
        }

        private void OnDisable()
        {
            quizEvents.UpdateAnswerUI -= UpdateAnswers;
        }

        private void Start()
        {
            LoadingScript.Loading("Préparation du quiz...", this);
            LoadData();
        }

        /// <summary>
        /// A question with one correct answer acts like a radio group: picking the selected answer
        /// again clears the selection, and picking another resets the old one. For example, with
        /// option 2 picked, picking 3 leaves [3], and picking 3 again leaves []. Questions with
        /// several correct answers toggle each pick on or off. If any option of the question has a
        /// localized media URL, each new pick goes straight to BeforeAcceptAnswer.
        /// </summary>
        private void UpdateAnswers(AnswerData pickedAnswer)
        {
            bool hasOption = _data.questions[_currentQuestionIndex].options.Any(answer => !string.IsNullOrEmpty(answer.GetLocalizedMediaURL()));
            bool pickIsSelected = _pickedAnswers.Contains(pickedAnswer);

            if (_data.questions[_currentQuestionIndex].GetCorrectAnswers().Count == 1)
            {
                if (pickIsSelected)
                {
                    foreach (AnswerData answer in _pickedAnswers)
                    {
                        answer.Reset();
                    }
                    _pickedAnswers.Clear();
                }
                else
                {
                    foreach (AnswerData answer in _pickedAnswers.Where(answer => answer != pickedAnswer))
                    {
                        answer.Reset();
                    }

                    _pickedAnswers.Clear();
                    _pickedAnswers.Add(pickedAnswer);
                }
            }
            else
            {
                if (pickIsSelected)
                {
                    _pickedAnswers.Remove(pickedAnswer);
                }
                else
                {
                    _pickedAnswers.Add(pickedAnswer);
                }
            }

            if (hasOption && !pickIsSelected)
            {
                BeforeAcceptAnswer(pickedAnswer);
            }
        }

        private void EraseAnswers()
        {
            _pickedAnswers.Clear();
        }

        /// <summary>
        /// With repeatQuestion set, the same question, its UI and the current picks are kept and
        /// only the timer restarts; otherwise the picks are cleared and a new question is chosen.
        /// </summary>
        private void Display(bool repeatQuestion = false)
        {
            LoadingScript.Loading("Préparation de la question...", this);
            // Read before the branch so the repeat path still has a question whose timer can be
            // checked.
            Question question = _data.questions[_currentQuestionIndex];

            if (!repeatQuestion)
            {
                EraseAnswers();

                //Get another random question, according to the data
                question = GetRandomQuestion();

                //Set answers and question UI according to the data
                quizEvents.UpdateQuestionUI?.Invoke(question);

                //Set the question number text
                questionNumText.text = (_finishedQuestions.Count + 1).ToString("00");
            }

            // start or stop timer based on the question's timer
            if (question.timer > 0)
            {
                // Questions with a timer of zero or less get no countdown and wait for an explicit
                // accept.
                UpdateTimer(true);
            }

            LoadingScript.StopLoading();
        }

        /// <summary>
        /// A wrong pick is accepted at once and scored as incorrect. A correct pick is accepted
        /// only when the selection equals the correct set. For example, with correct {1,3}, picking
        /// 1 waits, then picking 3 accepts, while picking 0 accepts at once.
        /// </summary>
        private void BeforeAcceptAnswer(AnswerData pickedAnswer)
        {
            if (_pickedAnswers.Count <= 0)
            {
                return;
            }

            List<int> correctIndices = _data.questions[_currentQuestionIndex].GetCorrectAnswers();
            List<int> selectedIndices = _pickedAnswers.Select(answer => answer.AnswerIndex).ToList();

            if (correctIndices.Contains(pickedAnswer.AnswerIndex))
            {
                List<int> missingIndices = correctIndices.Except(selectedIndices).ToList();
                List<int> extraIndices = selectedIndices.Except(correctIndices).ToList();

                if (!missingIndices.Any() && !extraIndices.Any())
                {
                    AcceptAnswer();
                }
            }
            else
            {
                AcceptAnswer();
            }
        }

        /// <summary>
        /// The countdown is stopped first so that it cannot call AcceptAnswer a second time for the
        /// same question.
        /// </summary>
        public void AcceptAnswer()
        {
            //Stop timer
            UpdateTimer(false);

            // check answer once player accepted it
            bool isCorrect = CheckAnswers();
            string scoreText;
            QuizUIManager.ResolutionScreenType resolutionType;
            // A question flagged shouldBeCorrect that was answered wrongly is not recorded or
            // scored: its explanation is shown and the same question is displayed again.
            bool repeatQuestion = _data.questions[_currentQuestionIndex].shouldBeCorrect && !isCorrect;

            if (repeatQuestion)
            {
                scoreText = _data.questions[_currentQuestionIndex].explanation;
                resolutionType = IsFinished ? QuizUIManager.ResolutionScreenType.Finished :
                                             QuizUIManager.ResolutionScreenType.Incorrect;
            }
            else
            {
                List<int> answerIndices = _pickedAnswers
                                      .Select(answer => answer.AnswerIndex)
                                      .Distinct()
                                      .OrderBy(index => index)
                                      .ToList();

                // The marker index is the count before this question is added, so it is this
                // question's position in answer order.
                _pathQuestions[_finishedQuestions.Count].GetComponent<Image>().color = isCorrect ? Color.green : Color.red;
                _finishedQuestions.Add(_currentQuestionIndex);
                _submittedAnswers[_currentQuestionIndex] = answerIndices;

                StartCoroutine(PostAnswer());

                int score = _data.questions[_currentQuestionIndex].addScore;
                UpdateScore(isCorrect ? score : 0);

                // A wrong answer or a question worth zero shows no score text.
                scoreText = isCorrect && score > 0 ? "+" + score : "";
                resolutionType = IsFinished ? QuizUIManager.ResolutionScreenType.Finished :
                                               isCorrect ? QuizUIManager.ResolutionScreenType.Correct :
                                               QuizUIManager.ResolutionScreenType.Incorrect;
            }

            quizEvents.DisplayResolutionScreen?.Invoke(resolutionType, scoreText);

            // Once the quiz is finished, no further question is scheduled.
            if (resolutionType == QuizUIManager.ResolutionScreenType.Finished)
            {
                return;
            }

            // Stops any earlier pending wait so that two Display calls cannot run back to back.
            if (_ieWaitTillNextQuestion != null)
            {
                StopCoroutine(_ieWaitTillNextQuestion);
            }

            _ieWaitTillNextQuestion = WaitTillNextQuestion(repeatQuestion);
            StartCoroutine(_ieWaitTillNextQuestion);
        }

        /// <summary>
        /// Builds {"options":{"q_&lt;index&gt;":value}} in ascending index order, where one answer
        /// is a number and several are an array. For example, {0:[2], 3:[1,4]} becomes
        /// {"options":{"q_0":2,"q_3":[1,4]}}. Empty answer lists are skipped, and only students
        /// send the request.
        /// </summary>
        private IEnumerator PostAnswer()
        {
            int quizId = PlayerPrefs.GetInt("lormelin_pxjr_global_loadQuiz");
            JSONObject postObj = new();
            JSONObject optionsObj = new();

            foreach (var item in _submittedAnswers.OrderBy(pair => pair.Key))
            {
                string key = "q_" + item.Key.ToString();
                List<int> answerIndices = item.Value;
                if (answerIndices == null || answerIndices.Count == 0)
                {
                    continue;
                }

                if (answerIndices.Count == 1)
                {
                    optionsObj[key] = answerIndices[0];
                }
                else
                {
                    JSONArray answsArray = new();
                    foreach (int answerIndex in answerIndices)
                    {
                        answsArray.Add(answerIndex);
                    }

                    optionsObj[key] = answsArray;
                }
            }

            postObj["options"] = optionsObj;

            if (GameManager.IsStudent())
            {
                yield return GameManager.Instance.lormelinApi.PostData(string.Format("quizzes/submit/{0}", quizId), HandlePostAnswer, true, postObj, 0, false);
            }
        }

        /// <summary>
        /// A failed post is only logged; the quiz carries on.
        /// </summary>
        private static void HandlePostAnswer(bool obj)
        {
            if (!obj)
            {
                Debug.LogError("Failed to post answer to server.");
            }
        }

        /// <summary>
        /// true starts a fresh countdown and sets the animator's TimerState to 2; false stops the
        /// current countdown and sets it to 1.
        /// </summary>
        private void UpdateTimer(bool state)
        {

            if (state)
            {
                //start timer
                _ieStartTimer = StartTimer();
                StartCoroutine(_ieStartTimer);

                //show timer animation
                timerAnimator.SetInteger(_timerStateParaHash, 2);
            }
            else
            {
                if (_ieStartTimer != null)
                {
                    StopCoroutine(_ieStartTimer);
                }
                timerAnimator.SetInteger(_timerStateParaHash, 1);
            }
        }

        /// <summary>
        /// Ticks once per second and colours the text and circle by integer thresholds. For
        /// example, with a total of 10, the thresholds are 10/4=2 and 10/2=5, so 4, 3 and 2 seconds
        /// left show yellow and 1 shows red, and the countdown sound plays on each of those ticks.
        /// At zero it accepts whatever is picked, and an empty pick scores as incorrect.
        /// </summary>
        private IEnumerator StartTimer()
        {
            int totalTime = _data.questions[_currentQuestionIndex].timer;
            int timeLeft = totalTime;

            timerText.color = timerDefaultColor;
            timerCircle.color = timerCircleDefaultColor;

            timerText.text = totalTime.ToString();

            while (timeLeft > 0)
            {
                // The fill goes from 1 down to 1/totalTime; the loop ends before it would reach 0.
                timerCircle.fillAmount = (float)timeLeft / totalTime;

                if (timeLeft < totalTime / 4)
                {
                    timerText.color = timerAlmostOutColor;
                    timerCircle.color = timerAlmostOutColor;
                    AudioManager.Instance.PlaySound("CountdownSFX");
                }
                else if (timeLeft < totalTime / 2)
                {
                    timerText.color = timerHalfWayOutColor;
                    timerCircle.color = timerHalfWayOutColor;
                    AudioManager.Instance.PlaySound("CountdownSFX");
                }

                yield return new WaitForSeconds(1f);
                timeLeft--;
                timerText.text = timeLeft.ToString();
            }

            AcceptAnswer();
        }

        private IEnumerator WaitTillNextQuestion(bool repeatQuestion)
        {
            // The two-second pause leaves the resolution screen visible before the next question.
            yield return new WaitForSeconds(2f);

            //display new question
            Display(repeatQuestion);
        }

        private bool CheckAnswers()
        {
            return CompareAnswers();
        }

        /// <summary>
        /// Compares as sets: duplicates and order are ignored, and an empty selection is always
        /// incorrect.
        /// </summary>
        private bool CompareAnswers()
        {
            if (_pickedAnswers.Count <= 0)
            {
                return false;
            }

            List<int> correctIndices = _data.questions[_currentQuestionIndex].GetCorrectAnswers();
            List<int> selectedIndices = _pickedAnswers.Select(answer => answer.AnswerIndex).ToList();

            List<int> missingIndices = correctIndices.Except(selectedIndices).ToList();
            List<int> extraIndices = selectedIndices.Except(correctIndices).ToList();

            return !missingIndices.Any() && !extraIndices.Any();
        }

        /// <summary>
        /// Data.Fetch reports through a callback, and the TaskCompletionSource turns it into an
        /// awaitable, so UpdateQuizUI fires only after the callback has run. That includes the case
        /// where HandleFetchedData rejected the data. _isRandom is read before HandleFetchedData
        /// because its Display call needs it.
        /// </summary>
        private async void LoadData()
        {
            int id = PlayerPrefs.GetInt("lormelin_pxjr_global_loadQuiz");
            TaskCompletionSource<bool> tcs = new();
            Data.Fetch(
                this,
                id,
                (Data data) =>
                {
                    _isRandom = PlayerPrefs.GetInt("lormelin_pxjr_quiz_isRandom") == 1;
                    HandleFetchedData(data);
                    tcs.SetResult(true);
                });
            await tcs.Task;

            quizEvents.UpdateQuizUI?.Invoke();
        }

        /// <summary>
        /// Null data or data with no questions shows a loading error, and nothing else is set up.
        /// The path markers are created before PrepareSavedResponses because restoring colours
        /// them, and the animator hash is set before Display can start the timer.
        /// </summary>
        private void HandleFetchedData(Data data)
        {
            if (data == null || data.questions.Length == 0)
            {
                LoadingScript.LoadingError("Erreur de chargement des questions", false);
                return;
            }

            _data = data;

            CreateQuestionsPath(_data.questions.Length);

            _timerStateParaHash = Animator.StringToHash("TimerState");

            // reset the current score to its default value
            quizEvents.currentFinalScore = 0;

            // Initialize the random number generator
            UnityEngine.Random.InitState(UnityEngine.Random.Range(int.MinValue, int.MaxValue));

            PrepareSavedResponses();
            Display();
        }

        /// <summary>
        /// Restores answers only when the quiz is not marked done and a saved JSON string exists.
        /// Each valid entry is recorded as submitted and finished, colours the next marker and adds
        /// its score. Keys outside the question range and entries with no usable indices are
        /// skipped.
        /// </summary>
        private void PrepareSavedResponses()
        {
            int quizId = PlayerPrefs.GetInt("lormelin_pxjr_global_loadQuiz");
            bool isDone = PlayerPrefs.GetInt("lormelin_pxjr_quiz_" + quizId.ToString() + "_isDone", 0) == 1;
            string responses = PlayerPrefs.GetString("lormelin_pxjr_quiz_" + quizId.ToString() + "_responses", "");
            if (isDone || string.IsNullOrEmpty(responses))
            {
                return;
            }

            JSONNode responsesNode = JSON.Parse(responses);
            foreach (string key in responsesNode.Keys)
            {
                int questionIndex = ParseQuestionIndex(key);
                if (questionIndex < 0 || questionIndex >= _data.questions.Length)
                {
                    continue;
                }

                List<int> selectedIndices = ParseSelectedIndices(responsesNode[key]);
                if (selectedIndices.Count == 0)
                {
                    continue;
                }

                _submittedAnswers[questionIndex] = selectedIndices;
                bool isCorrect = responsesNode[key].Value == "true" ? true : responsesNode[key].Value == "false" ? false : IsSelectionCorrect(questionIndex, selectedIndices);
                _finishedQuestions.Add(questionIndex);
                _pathQuestions[_finishedQuestions.Count - 1].GetComponent<Image>().color = isCorrect ? Color.green : Color.red;
                UpdateScore(isCorrect ? _data.questions[questionIndex].addScore : 0);
            }
        }

        /// <summary>
        /// Accepts "q_7" or "7" and returns 7 for both; anything that does not parse, such as
        /// "q_x", gives -1, which the caller skips.
        /// </summary>
        private static int ParseQuestionIndex(string key)
        {
            string indexPart = key.StartsWith("q_") ? key[2..] : key;
            return int.TryParse(indexPart, out int questionIndex) ? questionIndex : -1;
        }

        /// <summary>
        /// An array gives each element as an int, and a scalar is parsed as one int. The result is
        /// made distinct and sorted, for example [3,1,3] becomes [1,3], to match the format
        /// AcceptAnswer stores and the ordered comparison in IsSelectionCorrect.
        /// </summary>
        private static List<int> ParseSelectedIndices(JSONNode responseNode)
        {
            List<int> selectedIndices = new();
            if (responseNode == null)
            {
                return selectedIndices;
            }

            if (responseNode.IsArray)
            {
                JSONArray selectedArray = responseNode.AsArray;
                for (int i = 0; i < selectedArray.Count; i++)
                {
                    selectedIndices.Add(selectedArray[i].AsInt);
                }
            }
            else if (int.TryParse(responseNode.Value, out int selectedIndex))
            {
                selectedIndices.Add(selectedIndex);
            }

            return selectedIndices
                .Distinct()
                .OrderBy(index => index)
                .ToList();
        }

        /// <summary>
        /// SequenceEqual is order-sensitive, so the correct indices are sorted here and
        /// selectedIndices must already be sorted and distinct.
        /// </summary>
        private bool IsSelectionCorrect(int questionIndex, List<int> selectedIndices)
        {
            List<int> correctIndices = _data.questions[questionIndex]
                .GetCorrectAnswers()
                .OrderBy(index => index)
                .ToList();

            return selectedIndices.SequenceEqual(correctIndices);
        }

        /// <summary>
        /// Besides returning the question, this sets _currentQuestionIndex, which every later check
        /// and timer reads.
        /// </summary>
        private Question GetRandomQuestion()
        {
            if (_data == null || _data.questions.Length == 0)
            {
                Debug.LogError("Questions data is not loaded or empty.");
                return null;
            }

            int randomIndex = GetRandomQuestionIndex();
            _currentQuestionIndex = randomIndex;

            return _data.questions[randomIndex];
        }

        private int GetRandomQuestionIndex()
        {
            // When every question is finished there is nothing left to choose, and index 0 is
            // returned.
            if (_finishedQuestions.Count >= _data.questions.Length)
            {
                return 0;
            }

            // In fixed order the next question is the first one not answered yet.
            if (!_isRandom)
            {
                // If _isRandom is false, return the next unanswered question
                return Enumerable.Range(0, _data.questions.Length).First(index => !_finishedQuestions.Contains(index));
            }

            // Select a random question until we find one that hasn't been answered yet
            int index;
            // Draws indices until an unfinished one appears; the guard above ensures at least one
            // exists, so the loop ends.
            do
            {
                index = UnityEngine.Random.Range(0, _data.questions.Length);
            }
            while (_finishedQuestions.Contains(index));

            return index;
        }

        /// <summary>
        /// Each marker is labelled 01, 02 and so on through a child named "Text", which the prefab
        /// must contain.
        /// </summary>
        private void CreateQuestionsPath(int num)
        {
            for (int i = 0; i < num; i++)
            {
                GameObject obj = Instantiate(questionsPathPrefab, questionsPath);
                obj.transform.Find("Text").gameObject.GetComponent<TextMeshProUGUI>().text = (i + 1).ToString("00");
                _pathQuestions.Add(obj);
            }
        }

        private void UpdateScore(int add)
        {
            quizEvents.currentFinalScore += add;
        }

        /// <summary>
        /// A positive stored quiz id goes back one scene through GameManager; otherwise the main
        /// menu scene is loaded by name.
        /// </summary>
        public void GoBack()
        {
            if (PlayerPrefs.GetInt("lormelin_pxjr_global_loadQuiz") > 0)
            {
                GameManager.Instance.PreviousScene(1);
            }
            else
            {
                SceneManager.LoadScene("MainMenuScene");
            }
        }

        public void GoToList()
        {
            GameManager.Instance.PreviousScene(2);
        }
    }
}
