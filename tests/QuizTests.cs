/*
 * Tests for the quiz flow, driven through scenes that the tests build themselves. LoggedIn
 * registers builders for the login and quiz scenes, boots, logs in and goes home. Open stores a
 * quiz id and loads the given scenes, then QuizScene. Each QuizScene load runs BuildQuizScene,
 * which wires one QuizEvents asset into both managers and the answer prefabs, then reassigns the
 * static fields that the helper properties read. The tests pick answers, accept them and step the
 * engine clock, then check markers, texts and what was stored in PlayerPrefs or kept by the
 * world's server.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Quizzes.Scripts.Monos;
using Quizzes.Scripts.ScriptableObjects;
using Quizzes.Scripts.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BootScene;

namespace Tests
{
    // J17 quiz list, J18 the quiz scene against the server stand-in, J19 the quiz file.
    public class QuizTests
    {
        /// <summary>
        /// These are reassigned by every BuildQuizScene run, so they always refer to the quiz scene
        /// built most recently; a scene reload makes the old references stale.
        /// </summary>
        private static Transform _canvas, _path;
        private static UIElements _ui;
        /// <summary>
        /// Both are captured during the build: _timer is the countdown label and _number is the
        /// question counter, shown as two digits such as "02".
        /// </summary>
        private static TextMeshProUGUI _timer, _number;

        /// <summary>
        /// This is looked up afresh on each access, so after a scene reload it finds the new
        /// manager rather than a destroyed one.
        /// </summary>
        private static QuizManager Manager => Object.FindAnyObjectByType<QuizManager>();
        private static AnswerData[] Answers => Object.FindObjectsByType<AnswerData>();
        /// <summary>
        /// Single throws unless exactly one answer carries that option index, so this also checks
        /// that indices stay unique after shuffling. SwitchState toggles the pick, and J18 relies
        /// on a second click clearing it.
        /// </summary>
        private static void Pick(int option) => Answers.Single(a => a.AnswerIndex == option).SwitchState();
        /// <summary>
        /// Each question gets one marker under the path; the tests read its colour as its state:
        /// green for right, red for wrong, white when not yet settled.
        /// </summary>
        private static Color Marker(int i) => _path.GetChild(i).GetComponent<Image>().color;
        /// <summary>
        /// Media questions are shown on the Quiz2 panel with their own question text. Whichever
        /// panel is active decides which label holds the current question.
        /// </summary>
        private static string Question => _canvas.Find("Quiz2").gameObject.activeSelf ? _ui.Question2InfoTextObject.text : _ui.QuestionInfoTextObject.text;

        // QuizScene as the scene file holds it: one QuizEvents asset shared by both managers and the answer prefabs.
        private static void BuildQuizScene()
        {
            var events = ScriptableObject.CreateInstance<QuizEvents>();
            var canvas = new GameObject("MainCanvas");
            // This creates a named child, under the canvas unless a parent is given, and adds the
            // component. Many of these objects are only reached later by name through Find.
            T Ui<T>(string name, GameObject parent = null) where T : Component => Child(parent ?? canvas, name).AddComponent<T>();
            // Each answer prefab gets its private fields set by reflection before it is
            // instantiated. The captured events asset is the one the managers use, so clicks on
            // answers reach them.
            AnswerData Answer(string name) => Engine.MakePrefab(name, root =>
            {
                var a = root.AddComponent<AnswerData>();
                SetField(a, "infoTextObject", Ui<TextMeshProUGUI>("Text", root));
                SetField(a, "mediaImage", Ui<Image>("Media", root));
                SetField(a, "toggle", Ui<Image>("Toggle", root));
                SetField(a, "quizEvents", events);
            }).GetComponent<AnswerData>();

            _canvas = canvas.transform;
            // The J18 grade check finds this label by the path TitleParent/GradeParent/Grade/Text,
            // so these names must stay as they are.
            Ui<TextMeshProUGUI>("Text", Ui<Image>("Grade", Child(Child(canvas, "TitleParent"), "GradeParent")).gameObject);
            Ui<Image>("Quiz"); Ui<Image>("Quiz2");
            var full = Child(canvas, "ImageFull");
            Ui<Image>("QuestionImage", full);
            // This is held as object so that every SetField writes into the single instance that
            // is later cast to _ui and handed to the UI manager. If UIElements is a value type, a
            // typed local would be boxed anew for each call and the writes would land on copies.
            object ui = new UIElements();
            // SetField matches the field names as strings, so they must equal UIElements' private
            // field names.
            foreach (var (f, v) in new (string, object)[]
            {
                ("mainCanvas", _canvas), ("quizTitle", Ui<TextMeshProUGUI>("Title")), ("quizImage", Ui<Image>("Image")),
                ("quizImageFull", full), ("quizTopButtons", new[] { Ui<Button>("Next").gameObject }),
                ("answersContentArea", Child(canvas, "Answers").transform), ("answers2ContentArea", Child(canvas, "Answers2").transform),
                ("questionInfoTextObject", Ui<TextMeshProUGUI>("Q")), ("question2InfoTextObject", Ui<TextMeshProUGUI>("Q2")),
                ("resolutionBg", Ui<Image>("ResBg")), ("resolutionStateInfoText", Ui<TextMeshProUGUI>("ResText")),
                ("resolutionStateInfoDesc", Ui<TextMeshProUGUI>("ResDesc")), ("finalScoreText", Ui<TextMeshProUGUI>("Score")),
                ("doneButton", Child(canvas, "Done")), ("resolutionScreenAnimator", canvas.AddComponent<Animator>()),
                ("mainCanvasGroup", canvas.AddComponent<CanvasGroup>()), ("resultUIElements", Child(canvas, "Result").transform),
            }) SetField(ui, f, v);
            _ui = (UIElements)ui;

            var managers = new GameObject("QuizManagers");
            // Unity runs a component's Awake and OnEnable only once its object is active. Keeping
            // the object inactive until every field is set means the managers start with complete
            // references.
            managers.SetActive(false);
            var uiManager = managers.AddComponent<QuizUIManager>();
            foreach (var (f, v) in new (string, object)[] { ("quizEvents", events), ("answerPrefab", Answer("Answer")),
                         ("answer2Prefab", Answer("Answer2")), ("uiElements", ui), ("quizParameters", new UIManagerParameters()) })
                SetField(uiManager, f, v);
            var quiz = managers.AddComponent<QuizManager>();
            // The array elements are evaluated in order, so _timer is assigned before the
            // timerAnimator entry reads _timer.gameObject.
            foreach (var (f, v) in new (string, object)[]
            {
                ("quizEvents", events), ("questionsPath", _path = Child(canvas, "Path").transform),
                ("questionsPathPrefab", Engine.MakePrefab("Marker", m => { m.AddComponent<Image>(); Ui<TextMeshProUGUI>("Text", m); })),
                ("questionNumText", _number = Ui<TextMeshProUGUI>("Number")), ("timerText", _timer = Ui<TextMeshProUGUI>("Timer")),
                ("timerAnimator", _timer.gameObject.AddComponent<Animator>()), ("timerCircle", Ui<Image>("Circle")),
            }) SetField(quiz, f, v);
            // The managers start here, with every reference wired.
            managers.SetActive(true);
        }

        // LoginScene holds a LoginChecker; logged in as the student, as Login stores it, at home.
        private static World LoggedIn()
        {
            var world = new World();
            // The QuizScene builder is registered before anything loads that scene, and it runs
            // again on each load.
            Engine.SceneBuilders["QuizScene"] = BuildQuizScene;
            // The login scene holds only a LoginChecker.
            Engine.SceneBuilders["LoginScene"] = () => new GameObject("LoginChecker").AddComponent<LoginChecker>();
            world.Boot("LoginScene");
            World.LogIn();
            GameManager.Instance.LoadHome();
            // The wait is capped at one second of engine time; false means HomeScene was never
            // reached.
            Assert.True(World.RunUntilScene("HomeScene", 1));
            return world;
        }

        // As ActivityButton / VideoButton open a quiz: the id stored, then the scenes on the way.
        private static void Open(int quiz, params string[] via)
        {
            // The quiz scene reads this key to choose which quiz to load, so it must be stored
            // before the scene loads.
            PlayerPrefs.SetInt("lormelin_pxjr_global_loadQuiz", quiz);
            // The scenes are loaded in order, ending with QuizScene. The tests then expect GoBack
            // and GoToList to return to the last scene given, or to HomeScene when none is given.
            foreach (var scene in via.Append("QuizScene")) GameManager.Instance.LoadScene(scene);
            // The wait covers the server round trip and the creation of the answers, up to five
            // seconds.
            Assert.True(Engine.RunUntil(() => World.Scene == "QuizScene" && Answers.Length > 0, 5));
        }

        [Fact]
        public void J17_QuizListButtonOpensQuizScene()
        {
            using var world = LoggedIn();
            var list = new GameObject("Quizzes");
            // The list is filled in only once its fields are set, using the same
            // inactive-then-activate pattern as BuildQuizScene.
            list.SetActive(false);
            var script = list.AddComponent<GetQuizzes>();
            SetField(script, "quizzesParent", list.transform);
            SetField(script, "quizPrefab", Engine.MakePrefab("Quiz", q =>
                { q.AddComponent<Button>(); Child(q, "Icon").AddComponent<Text>(); Child(q, "Title").AddComponent<Text>(); }));
            list.SetActive(true);
            Engine.Run(0.1f);
            // The server returns four quizzes, and each one becomes a child of the list.
            Assert.Equal(4, list.transform.childCount);
            // A stale id of 1 is stored first. The quiz-2 question asserted below shows that the
            // click replaced it.
            PlayerPrefs.SetInt("lormelin_pxjr_global_loadQuiz", 1); // another quiz opened before
            var second = list.transform.GetChild(1);
            Assert.Equal("2", second.Find("Icon").GetComponent<Text>().text);
            second.GetComponent<Button>().onClick.Invoke();
            // The click stores the quiz title under its own key, next to the id.
            Assert.Equal("Programmer un trajet", PlayerPrefs.GetString("lormelin_pxjr_quiz_title"));
            Assert.True(Engine.RunUntil(() => World.Scene == "QuizScene" && Answers.Length > 0, 5));
            Assert.Equal("Quelle commande fait avancer le robot ?", Question);
        }

        [Fact]
        public void J18_AnswersAreKeptByServerAndRestoredOnNextLoad()
        {
            using var world = LoggedIn();
            PlayerPrefs.SetString("lormelin_pxjr_quiz_title", "Les capteurs");
            Open(1, "ActivitiesListScene");
            Assert.Equal("Les capteurs", _ui.QuizTitle.text);
            Assert.Equal("Quel sens utilise le robot pour voir ?", _ui.QuestionInfoTextObject.text);
            // The grade label shows the logged-in student's class.
            Assert.Equal("CE2", _canvas.Find("TitleParent/GradeParent/Grade/Text").GetComponent<TextMeshProUGUI>().text);
            // shuffled, each keeping its option's index
            Assert.Equal("Le micro", Answers.Single(a => a.AnswerIndex == 1).GetComponentInChildren<TextMeshProUGUI>().text);
            Assert.Equal("02", _path.GetChild(1).GetComponentInChildren<TextMeshProUGUI>().text);
            Pick(1);
            // The quiz allows one correct option, so the second pick replaces the first.
            Pick(0); // one correct answer: the new pick replaces the old one
            Manager.AcceptAnswer();
            // One correct answer shows +10.
            Assert.Equal("+10", _ui.FinalScoreText.text);
            Assert.Equal(Color.green, Marker(0));
            // ActivitiesListScene was the last scene loaded before the quiz, so GoBack returns
            // there.
            Manager.GoBack();
            Assert.True(World.RunUntilScene("ActivitiesListScene", 1));

            // On reopening, the server's saved answers are restored. Question 1 is already green,
            // so the counter reads 02 and the second question is asked.
            Open(1);
            Assert.Equal(Color.green, Marker(0));
            Assert.Equal("02", _number.text);
            Assert.Equal("Combien de roues a le robot ?", Question);
            Pick(0);
            Pick(0); // a second click clears it: nothing picked is wrong
            Manager.AcceptAnswer();
            Assert.Equal(Color.red, Marker(1));
            Assert.Equal("Quiz terminé !", _ui.ResolutionStateInfoText.text);
            Assert.Equal("", _ui.FinalScoreText.text); // discover quizzes show no score
            // Only q_0 with option 0 is kept. The empty pick for the second question adds no q_1
            // entry.
            Assert.Equal("{\"q_0\":0}", PlayerPrefs.GetString("lormelin_pxjr_quiz_1_responses"));
        }

        [Fact]
        public void J18_FixedOrderAsksTheFirstQuestionNotAnsweredYet()
        {
            using var world = LoggedIn();
            // Only the second question was answered before, on another device.
            using (var http = new System.Net.Http.HttpClient())
            {
                // The token that LoggedIn stored authorises the direct submit.
                http.DefaultRequestHeaders.Add("Authorization", "Bearer " + PlayerPrefs.GetString("lormelin_pxjr_global_token"));
                // This records option 0 for q_1 only, as if another device had answered it.
                Assert.True(http.PostAsync(world.Server.BaseUrl + "api/unity/quizzes/submit/1",
                    new System.Net.Http.StringContent("{\"options\":{\"q_1\":0}}")).Result.IsSuccessStatusCode);
            }
            Open(1);
            // The first question is asked, but the counter reads 02 because one question is
            // already answered.
            Assert.Equal(("Quel sens utilise le robot pour voir ?", "02"), (Question, _number.text));
            Pick(0);
            Manager.AcceptAnswer();
            // Answering the only remaining question ends the quiz.
            Assert.Equal("Quiz terminé !", _ui.ResolutionStateInfoText.text);
        }

        [Fact]
        public void J18_MustBeCorrectRepeatsSeveralAnswersAddUpTimerRunsOut()
        {
            using var world = LoggedIn();
            Open(2, "ActivitiesListScene", "VideoScene");
            Pick(1);
            Manager.AcceptAnswer();
            // A wrong answer on this quiz shows its explanation in place of points, and the marker
            // stays white because the question must be repeated.
            Assert.Equal("« Avancer » déplace le robot d'une case.", _ui.FinalScoreText.text);
            Assert.Equal(Color.white, Marker(0));
            // After just over two seconds the same question is asked again.
            Engine.Run(2.1f);
            Assert.Equal("Quelle commande fait avancer le robot ?", Question);
            Pick(0);
            Manager.AcceptAnswer();
            // The first load scored 10 points.
            Manager.GoBack(); // resumed later: the final score counts both loads
            Assert.True(World.RunUntilScene("VideoScene", 1));
            Open(2);
            Pick(1);
            // Two correct options are picked together and score 10 each, giving +20.
            Pick(2);
            Manager.AcceptAnswer();
            Assert.Equal("+20", _ui.FinalScoreText.text);
            Engine.Run(2.1f);
            var countdown = Object.FindAnyObjectByType<Challenges.Scripts.AudioManager>().GetComponent<AudioSource>(); // CountdownSFX
            // The next question is timed. At 5 seconds the label is black and silent.
            Assert.True(Engine.RunUntil(() => _timer.text == "5", 6));
            Assert.Equal(Color.black, _timer.color);
            Assert.False(countdown.isPlaying);
            // From 4 seconds the label turns yellow and the countdown sound plays.
            Assert.True(Engine.RunUntil(() => _timer.text == "4", 2));
            Assert.Equal(Color.yellow, _timer.color);
            Assert.True(countdown.isPlaying);
            Assert.True(Engine.RunUntil(() => _timer.text == "1", 4));
            Assert.Equal(Color.red, _timer.color);
            // About a second after 1, time runs out and the question is marked red.
            Engine.Run(1.1f);
            Assert.Equal(Color.red, Marker(2));
            Engine.Run(2f);
            // The total is 10 from the first load plus 20 from this one, which makes 30.
            Assert.Equal("30 points", _ui.FinalScoreText.text);
            Manager.GoToList();
            Assert.True(World.RunUntilScene("ActivitiesListScene", 1));
        }

        [Fact]
        public void J18_RandomQuizDrawsOrderRestoresInAnswerOrderMediaPickSubmits()
        {
            using var world = LoggedIn();
            const string mediaQuestion = "Quelle image montre le robot ?";
            // A fixed seed makes Unity's random draw of questions repeat on every run.
            Random.InitState(7);
            Open(3);
            var asked = new List<string> { Question };
            Assert.NotEqual(mediaQuestion, asked[0]); // drawn, not the first in order
            Pick(0);
            Manager.AcceptAnswer();
            Manager.GoBack();
            // No scenes were given to Open, so GoBack goes to HomeScene.
            Assert.True(World.RunUntilScene("HomeScene", 1));

            Open(3);
            // The Engine.Run in the increment waits just past the two-second pause before the next
            // question.
            for (int i = 0; i < 2; i++, Engine.Run(2.1f))
            {
                asked.Add(Question);
                bool media = _canvas.Find("Quiz2").gameObject.activeSelf;
                Assert.Equal(media, asked[^1] == mediaQuestion);
                // One frame lets the media sprites load before they are checked.
                Engine.Frame();
                Assert.All(Answers, a => Assert.Equal(media, a.transform.Find("Media").GetComponent<Image>().sprite != null));
                Pick(1);
                // On the media panel a pick submits by itself; plain questions need AcceptAnswer.
                if (!media) Manager.AcceptAnswer();
                // New answers take the markers after the restored one, in the order they were
                // answered.
                Assert.Equal(Color.red, Marker(i + 1));
                Assert.DoesNotContain("+", _ui.FinalScoreText.text); // no points shown for a wrong answer
            }
            // Three distinct questions confirm that the draws did not repeat the restored
            // question.
            Assert.Equal(3, asked.Distinct().Count());
            Assert.Equal(Color.green, Marker(0)); // the restored answer keeps the first slot
        }

        [Fact]
        public void J18_CompetitionQuizIsMarkedDoneFromTwoPoints()
        {
            using var world = LoggedIn();
            // The stored competition id must stay set while the quiz is not done.
            PlayerPrefs.SetInt("lormelin_pxjr_global_competitionVideoId", 1);
            Open(4, "CompetitionFormationScene", "VideoScene");
            // Option 0 then option 1 earns no points.
            for (int i = 0; i < 2; i++, Engine.Run(2.1f)) { Pick(i == 0 ? 0 : 1); Manager.AcceptAnswer(); }
            Assert.Equal("Aucun point", _ui.FinalScoreText.text);
            Assert.Equal(1, PlayerPrefs.GetInt("lormelin_pxjr_global_competitionVideoId"));
            Manager.GoToList();
            Assert.True(World.RunUntilScene("CompetitionFormationScene", 1));

            Open(4, "VideoScene"); // done on the server: starts afresh
            Assert.Equal("01", _number.text);
            // The opposite picks finish the quiz; the scene returns to the competition list by
            // itself and the id is cleared.
            for (int i = 0; i < 2; i++, Engine.Run(2.1f)) { Pick(i == 0 ? 1 : 0); Manager.AcceptAnswer(); }
            Assert.True(World.RunUntilScene("CompetitionFormationScene", 2));
            Assert.Equal(0, PlayerPrefs.GetInt("lormelin_pxjr_global_competitionVideoId"));
        }

        [Fact]
        public void J19_QuizFileReadsBackAndBadFilesGiveEmptyData()
        {
            using var world = new World(server: false);
            var path = Path.Combine(world.DataPath, "Q1.json");
            var written = new Data { questions = new[] { new Question { question_fr = "Deux ?", timer = 10,
                options = new[] { new Answer { text_fr = "2", isCorrect = true } } } } };
            // This writes Q1.json, which the Fetch below reads back.
            Data.Write(written, path);
            var read = Data.Fetch(out bool ok, path);
            Assert.True(ok);
            // The two objects are compared through their JSON text, so every serialised field must
            // survive the round trip.
            Assert.Equal(JsonUtility.ToJson(written), JsonUtility.ToJson(read));
            // A missing file and malformed JSON both give an empty question list and ok set to
            // false.
            Assert.Empty(Data.Fetch(out ok, path + ".missing").questions);
            Assert.False(ok);
            File.WriteAllText(path, "{not json");
            Assert.Empty(Data.Fetch(out ok, path).questions);
            Assert.False(ok);
        }
    }
}
