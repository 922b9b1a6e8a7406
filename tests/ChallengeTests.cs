/*
 * Runs the challenge screens end to end in a simulated engine. LoggedIn boots a world at the main
 * menu and registers builders that assemble the list scene and the challenge scenes from plain
 * GameObjects, so GameManager.LoadScene builds them on demand. Helpers open the list, click
 * through LeanButton.OnClick and read texts by hierarchy path under TheCanvas. Each test then
 * advances frames and simulated time with Engine.Frame, Run and RunUntil, and checks titles,
 * notices, scores, hearts and the game-over modal. Every test calls LoggedIn first, because
 * LoadScene has no builder for these scene names until it runs.
 */
using System.Collections.Generic;
using System.Linq;
using Challenges.Managers;
using Challenges.Scripts;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BootScene;

namespace Tests;

// J20 challenges list, J21 timed challenge, J22 hearts challenge, J23 ChallengeInit2/3.
public class ChallengeTests
{
    // Logs in through the app's own call, stores what Login stores, boots to the main menu, registers the scenes.
    private static World LoggedIn(string email = "lea.martin@example.org", string password = "Lea-2024")
    {
        // The world is created before the builders are stored. ChallengeScene and
        // ChallengeHeartsScene share one builder and differ only in the hearts flag.
        var world = World.AtMainMenu(email, password);
        Engine.SceneBuilders["ChallengesScene"] = ListScene;
        Engine.SceneBuilders["ChallengeScene"] = () => InitScene(false);
        Engine.SceneBuilders["ChallengeHeartsScene"] = () => InitScene(true);
        return world;
    }

    /// <summary>
    /// Each element goes on its own named child. Later lookups depend on these names, such as the
    /// list's "Cap/Title/Text" path or a square's "Active" child.
    /// </summary>
    private static T Add<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();
    private static TextMeshProUGUI Text(GameObject parent, string name) => Add<TextMeshProUGUI>(parent, name);
    /// <summary>
    /// Click looks up the LeanButton on the object it is given, so a button built here is clicked
    /// by passing its transform.
    /// </summary>
    private static GameObject Button(GameObject parent, string name)
    {
        var b = Add<LeanButton>(parent, name).gameObject;
        Add<Image>(b, "Cap");
        return b;
    }
    // The animator controller is an engine asset: one rule into the hide state, 0.4 s long.
    private static void Animated(GameObject go, string parameter, int value, string state) =>
        go.AddComponent<Animator>().runtimeAnimatorController =
            new RuntimeAnimatorController { defaultState = "Idle" }.When(parameter, value, state, 0.4f);

    /// <summary>
    /// Titles reads "Cap/Title/Text" from each instantiated prefab, and the PC-only test reads the
    /// Cap Image's alpha, so this hierarchy has to stay as built.
    /// </summary>
    private static void ListScene()
    {
        var list = new GameObject("Canvas").AddComponent<ChallengesListScript>();
        list.challengePrefab = Engine.MakePrefab("Challenge", root =>
        {
            root.AddComponent<LeanButton>();
            root.AddComponent<ChallengeButton>();
            var cap = Add<Image>(root, "Cap").gameObject;
            Text(Child(cap, "Title"), "Text");
            Add<Image>(cap, "challengeIcon");
        });
        // Empty starts inactive. OpenList's wait then only succeeds once the list script has
        // either added buttons or switched Empty on itself.
        list.contentHolder = Child(list.gameObject, "Content").transform;
        (list.emptyElement = Child(list.gameObject, "Empty")).SetActive(false);
    }

    // TheCanvas with Score, and the description part that ChallengeInit, ChallengeInit2 and 3 share.
    private static Component DescribedScene(System.Type type, out GameObject canvas)
    {
        // The canvas is named TheCanvas and Score is a direct child because Get resolves every
        // path as "TheCanvas/" plus the path, and Score() reads "TheCanvas/Score".
        canvas = new GameObject("TheCanvas");
        Text(canvas, "Score");
        var init = Child(canvas, "Challenge").AddComponent(type);
        // These four fields are written by name through SetField rather than by assignment.
        SetField(init, "challengeName", Text(canvas, "Name"));
        SetField(init, "challengeDesc", Text(canvas, "Description"));
        SetField(init, "challengeDescModal", Add<LeanWindow>(canvas, "DescriptionModal").gameObject);
        SetField(init, "startButton", Button(canvas, "Start"));
        return init;
    }

    /// <summary>
    /// With hearts off, heartPrefab holds a timer, and the timed test reads its countdown from the
    /// first child of heartsHolder. With hearts on, it holds a heart, and the hearts test counts
    /// those children to track lives.
    /// </summary>
    private static void InitScene(bool hearts)
    {
        var init = (ChallengeInit)DescribedScene(typeof(ChallengeInit), out var canvas);
        init.elementsHolder = Child(canvas, "Elements").transform;
        init.heartsHolder = Child(canvas, "Hearts");
        init.isHeartChallenge = hearts;
        init.elementPrefab = hearts
            ? Engine.MakePrefab("Balloon", b =>
            {
                b.AddComponent<TextMeshProUGUI>();
                Text(b, "WordInside");
                // A balloon moves to WordHideAnimation when WordState becomes 2; the hearts test
                // checks for that state after a word is completed. Hearts use HeartState 1 for
                // their own hide state.
                Animated(b, "WordState", 2, "WordHideAnimation");
                b.AddComponent<WordScript>();
            })
            : Engine.MakePrefab("Square", s =>
            {
                s.AddComponent<LeanButton>();
                s.AddComponent<SquareScript>();
                Add<Image>(s, "Cap");
                Add<Image>(s, "Active");
            });
        init.heartPrefab = hearts
            ? Engine.MakePrefab("Heart", h => { Animated(h, "HeartState", 1, "HeartHideAnimation"); h.AddComponent<HeartScript>(); })
            : Engine.MakePrefab("Timer", t => { Text(t, "Text"); Child(Child(t, "ProgressWrapper"), "Progress"); });
        // Score2 and Score3 start hidden. A run that ends without a submitted score leaves both
        // hidden, while Score3 becoming active marks a finished submission in the timed test.
        var modal = init.gameOverModal = Add<LeanWindow>(canvas, "GameOverModal").gameObject;
        init.gameOverScore1 = Text(modal, "Score1");
        (init.gameOverScore2 = Text(modal, "Score2")).gameObject.SetActive(false);
        (init.gameOverScore3 = Text(modal, "Score3")).gameObject.SetActive(false);
        init.gameOverLoading = Child(modal, "Loading");
        init.gameOverButton = Button(modal, "Continue");
    }

    /// <summary>
    /// The list scene is loaded and given one frame to build. The test then waits up to 5 for
    /// content to appear or Empty to be shown, and asserts on the result so a list that never fills
    /// fails here and not later.
    /// </summary>
    private static ChallengesListScript OpenList()
    {
        GameManager.Instance.LoadScene("ChallengesScene");
        Engine.Frame();
        var list = Object.FindAnyObjectByType<ChallengesListScript>();
        Assert.True(Engine.RunUntil(() => list.contentHolder.childCount > 0 || list.emptyElement.activeSelf, 5));
        return list;
    }

    /// <summary>
    /// Reads each list button's title in child order, which is the order the list script
    /// instantiated them.
    /// </summary>
    private static string[] Titles(ChallengesListScript list) =>
        list.contentHolder.Cast<Transform>().Select(b => b.Find("Cap/Title/Text").GetComponent<TextMeshProUGUI>().text).ToArray();
    /// <summary>
    /// The notification is a legacy UI Text outside TheCanvas, so it is found by its full path.
    /// </summary>
    private static Text Notice() => GameObject.Find("Notification_LeanPulse/Panel/NotificationText").GetComponent<Text>();
    private static T Get<T>(string path) => GameObject.Find("TheCanvas/" + path).GetComponent<T>();
    private static string Score() => Get<TextMeshProUGUI>("Score").text;
    private static bool Shown(string modal) => Get<LeanWindow>(modal).On;
    /// <summary>
    /// Invokes the button's UnityEvent directly instead of going through pointer input.
    /// </summary>
    private static void Click(Component c) => c.GetComponent<LeanButton>().OnClick.Invoke();
    /// <summary>
    /// Alpha of a square's Active overlay: 1 while selected, 0 otherwise.
    /// </summary>
    private static float Active(Component square) => square.transform.Find("Active").GetComponent<Image>().color.a;

    // Clicks the list's challenge (by index) and waits for its scene to start.
    private static ChallengeInit Launch(int index, string scene)
    {
        // Launch opens the list, clicks a button, waits for the target scene, then runs one frame
        // so the challenge's initial setup has run before the test reads its fields.
        Click(OpenList().contentHolder.GetChild(index));
        Assert.True(World.RunUntilScene(scene));
        Engine.Frame();
        return Object.FindAnyObjectByType<ChallengeInit>();
    }

    [Fact]
    public void ListShowsTheGradesChallengesAndAValidOneLoadsItsScene()
    {
        using var world = LoggedIn();
        var list = OpenList();
        // In the default locale the list shows the stored grade's three challenges by their French
        // titles.
        Assert.Equal(new[] { "Les paires de couleurs", "Les mots", "Les mots au clavier" }, Titles(list));
        Assert.False(list.emptyElement.activeSelf);
        Click(list.contentHolder.GetChild(1));
        // Clicking records the challenge's data on the GameManager before the scene change
        // completes.
        Assert.Equal("words01", GameManager.Instance.CurrentChallengeData.ChallengeKey);
        Assert.True(World.RunUntilScene("ChallengeHeartsScene"));
    }

    [Fact]
    public void ListFallbacksAndWarningsOfPcOnlyOnAPhoneAndInvalidChallenges()
    {
        using var world = LoggedIn();
        LocalizationHelper.ChangeLocale("en-GB");
        // On a phone the PC-only challenge stays listed but dimmed to 0.75 alpha, and clicking it
        // shows a notice instead of loading a scene.
        Application.platform = RuntimePlatform.Android;
        var list = OpenList();
        Assert.Equal("Typing words", Titles(list)[2]);
        var pcOnly = list.contentHolder.GetChild(2);
        Assert.Equal(0.75f, pcOnly.Find("Cap").GetComponent<Image>().color.a);
        Click(pcOnly);
        Assert.Equal("This challenge can only be played on a computer.", Notice().text);
        // Invalid: a scene missing from the build list; a manager type that does not exist.
        foreach (var (scene, script) in new[] { ("MazeScene", "ChallengeClick01Script"), ("ChallengeScene", "ChallengeMaze01Script") })
        {
            // The injected buttons reuse the list's own prefab, so the click goes through the same
            // ChallengeButton path as real entries.
            var button = Object.Instantiate(list.challengePrefab, list.contentHolder);
            button.GetComponent<ChallengeButton>().SetChallenge(new ChallengeBase("maze", "", scene, script, false, 3, 1));
            // Clearing the notice first proves that each click sets the message itself.
            Notice().text = "";
            Click(button.transform);
            Assert.Equal("Update the game to play this challenge.", Notice().text);
        }
        // No rejected click, phone or invalid, stored any challenge data.
        Assert.Null(GameManager.Instance.CurrentChallengeData);
        // No stored grade: grade 1, whose challenge has no English title; grade 2 has none.
        PlayerPrefs.DeleteKey("lormelin_pxjr_global_activeGrade");
        Assert.Equal(new[] { "Les paires" }, Titles(OpenList()));
        PlayerPrefs.SetInt("lormelin_pxjr_global_activeGrade", 2);
        list = OpenList();
        // Grade 2 has no challenges, so the list shows Empty and instantiates no buttons.
        Assert.True(list.emptyElement.activeSelf && list.contentHolder.childCount == 0);
    }

    [Fact]
    public void TimedChallengeScoresPairsAndSubmitsTheScoreAtZero()
    {
        using var world = LoggedIn();
        var init = Launch(0, "ChallengeScene");
        // Before Start the score reads 0, the title is set and the description modal is open with
        // Start enabled.
        Assert.Equal(("Score : 0", "Les paires de couleurs"), (Score(), init.challengeName.text));
        Assert.True(Shown("DescriptionModal") && init.startButton.GetComponent<LeanButton>().interactable);
        Click(init.startButton.transform);
        var timer = init.heartsHolder.transform.GetChild(0).Find("Text").GetComponent<TextMeshProUGUI>();
        // One tick has already passed when the timer is read, so it shows 59.
        Assert.Equal((false, "59"), (Shown("DescriptionModal"), timer.text)); // 3 hearts: 60 s

        // 8 squares in 7 colours hold at least one pair.
        var squares = init.elementsHolder.GetComponentsInChildren<SquareScript>();
        // Groups squares by colour code and keeps two from the first group with more than one
        // member. With codes 4, 1, 4, 6, … the group for code 4 supplies the pair.
        var pair = squares.GroupBy(s => s.code).First(g => g.Count() > 1).Take(2).ToArray();
        Click(pair[0]);
        Assert.Equal(1f, Active(pair[0]));
        Click(pair[1]);
        Assert.Equal("Score : 1", Score());
        // A matched pair shows its colour from ChallengeUtility.Colors on Cap and drops the
        // selection overlay.
        Assert.All(pair, s => Assert.Equal((ChallengeUtility.Colors[s.code], 0f),
            (s.transform.Find("Cap").GetComponent<Image>().color, Active(s))));

        // The countdown sound starts on the tick to 10.
        Assert.True(Engine.RunUntil(() => timer.text == "11", 60, 0.25f));
        Assert.False(World.Playing("CountdownSFX"));
        Assert.True(Engine.RunUntil(() => timer.text == "10", 2));
        Assert.True(World.Playing("CountdownSFX"));
        // Counts "Game Over" log lines so the test can check that the end fires once.
        var ends = 0;
        Application.logMessageReceived += (m, _, _) => ends += m == "Game Over" ? 1 : 0;
        Assert.True(Engine.RunUntil(() => init.gameOverScore3.gameObject.activeSelf, 15, 0.25f));
        // Two more seconds after the end show the timer staying at 0 and no second "Game Over".
        Engine.Run(2);
        Assert.Equal((1, "0"), (ends, timer.text));
        // In the timed challenge a score of 1 earns 1 Pix. Best score equals score here because it
        // is this student's first recorded run.
        Assert.Equal(("Ton score est : 1", "Ton meilleur score est : 1", "Tu as gagné : 1 Pix"),
            (init.gameOverScore1.text, init.gameOverScore2.text, init.gameOverScore3.text));
        Assert.True(init.gameOverButton.GetComponent<LeanButton>().interactable);
    }

    [Fact]
    public void SelectionRulesAndATeachersGameEndWithoutSubmit()
    {
        // A different account is used here; its game ends with only Score1 filled, no loading and
        // no best score.
        using var world = LoggedIn("paul.durand@example.org", "Prof-2024");
        var init = Launch(0, "ChallengeScene");
        Click(init.startButton.transform);
        var squares = init.elementsHolder.GetComponentsInChildren<SquareScript>();
        // b is chosen with a different colour from a, so clicking a then b is a mismatch.
        var (a, b) = (squares[0], squares.First(s => s.code != squares[0].code));
        // A second click on the same square deselects it.
        Click(a);
        Click(a);
        Assert.Equal(0f, Active(a));
        Click(a);
        Click(b);
        // A mismatch clears both selections and leaves the score at 0.
        Assert.Equal((0f, 1f, "Score : 0"), (Active(a), Active(b), Score()));

        // 61 s covers the full 60 s countdown so the game-over modal has time to open.
        Assert.True(Engine.RunUntil(() => Shown("GameOverModal"), 61, 0.25f));
        Assert.Equal("Ton score est : 0", init.gameOverScore1.text);
        Assert.False(init.gameOverLoading.activeSelf || init.gameOverScore2.gameObject.activeSelf);
        Assert.True(init.gameOverButton.GetComponent<LeanButton>().interactable);
    }

    [Fact]
    public void ARefusedScoreStillLetsTheStudentLeave()
    {
        using var world = LoggedIn();
        // A challenge the server does not know: the score submission fails. No time: it ends at the start.
        GameManager.Instance.CurrentChallengeData = new ChallengeBase("gone01", "", "ChallengeScene", "ChallengeClick01Script", false, 0, 1);
        GameManager.Instance.LoadScene("ChallengeScene");
        Assert.True(World.RunUntilScene("ChallengeScene"));
        Engine.Frame();
        var init = Object.FindAnyObjectByType<ChallengeInit>();
        Click(init.startButton.transform);
        // With 0 time the game ends right after Start, so 0.1 s is enough for the modal to appear.
        Engine.Run(0.1f);
        Assert.True(Shown("GameOverModal"));
        // The failed submission hides the loading indicator and shows no best score, yet Continue
        // stays usable.
        Assert.False(init.gameOverLoading.activeSelf || init.gameOverScore2.gameObject.activeSelf);
        Assert.True(init.gameOverButton.GetComponent<LeanButton>().interactable);
    }

    [Fact]
    public void HeartsChallengeTypesWordsAndEndsWithTheLastHeart()
    {
        using var world = LoggedIn();
        var init = Launch(1, "ChallengeHeartsScene");
        var hearts = init.heartsHolder.transform;
        // Hearts appear over time: one after the first frame, three after 0.3 s.
        Assert.Equal(1, hearts.childCount);
        Engine.Run(0.3f);
        Assert.Equal(3, hearts.childCount);

        Click(init.startButton.transform);
        var holder = init.elementsHolder;
        string[] Words() => holder.Cast<Transform>().Select(t => t.GetComponent<TextMeshProUGUI>().text).ToArray();
        // Start spawns four balloons with distinct words.
        Assert.Equal(4, Words().Distinct().Count());
        var (balloon, word) = (holder.GetChild(0), Words()[0]);
        var typed = balloon.Find("WordInside").GetComponent<TextMeshProUGUI>();
        // For the word "chat" the keys are "Cxhat". The upper-case C counts as the correct first
        // letter, x is wrong, and "hat" completes the word.
        var keys = word.Substring(0, 1).ToUpper() + "x" + word.Substring(1); // no word has x second
        for (int i = 0; i < keys.Length; i++)
        {
            Input.inputString = keys[i].ToString();
            Engine.Frame();
            // After the wrong x, the typed text still holds only the first letter, shown as the
            // word's own character, and the error sound plays.
            if (i == 1) Assert.Equal((word.Substring(0, 1), true), (typed.text, World.Playing("BadSFX")));
        }
        // The score rises by the word's length.
        Assert.Equal("Score : " + word.Length, Score());
        // Unity's bool conversion on balloon is true while the object has not been destroyed.
        Assert.True(balloon && balloon.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("WordHideAnimation"));
        Engine.Run(1);
        Assert.Equal(2, hearts.childCount); // the wrong x cost a heart
        // One second later the completed balloon has been destroyed.
        Assert.False(balloon);
        // A new balloon has replaced it, so the old word plus the four current ones make five
        // distinct words.
        Assert.Equal(5, Words().Append(word).Distinct().Count());
        // The balloon now first in the holder reports WordState 1.
        Assert.Equal(1, holder.GetChild(0).GetComponent<Animator>().GetInteger("WordState"));

        // Each wrong letter takes a heart; the last one ends the game and submits the score.
        for (int left = 1; left >= 0; left--)
        {
            Assert.False(Shown("GameOverModal"));
            // A digit is typed as a wrong letter; each one removes one heart after the hide
            // animation.
            Input.inputString = "1";
            Engine.Frame();
            Engine.Run(1);
            Assert.Equal(left, hearts.childCount);
        }
        Assert.True(Shown("GameOverModal"));
        // In the hearts challenge Pix are twice the score.
        Assert.Equal(($"Ton score est : {word.Length}", $"Ton meilleur score est : {word.Length}", $"Tu as gagné : {word.Length * 2} Pix"),
            (init.gameOverScore1.text, init.gameOverScore2.text, init.gameOverScore3.text));
    }

    // Stands for the manager's receiving side: SendMessage reaches every script on the object.
    private class Received : MonoBehaviour
    {
        /// <summary>
        /// Records each message the challenge sends to its own GameObject, in arrival order.
        /// </summary>
        public readonly List<string> Messages = new();
        private void Init() => Messages.Add("Init");
        private void Download(int i) => Messages.Add("Download " + i);
        private void Play(int i) => Messages.Add("Play " + i);
    }

    [Theory]
    [InlineData(typeof(ChallengeInit2), "Download")]
    [InlineData(typeof(ChallengeInit3), "Play")]
    public void DescriptionChallengesSendTheirButtonsIndex(System.Type type, string message)
    {
        using var world = LoggedIn();
        // Replaces this test's ChallengeScene builder with the shared description part plus two
        // download buttons and the recording script.
        Engine.SceneBuilders["ChallengeScene"] = () =>
        {
            var init = DescribedScene(type, out var canvas);
            init.gameObject.AddComponent<Received>();
            SetField(init, "downloadButtons", new[] { Button(canvas, "Button0"), Button(canvas, "Button1") });
        };
        GameManager.Instance.CurrentChallengeData = new ChallengeBase("files01", "", "ChallengeScene", "ChallengeClick01Script", false, 0, 1);
        GameManager.Instance.LoadScene("ChallengeScene");
        Assert.True(World.RunUntilScene("ChallengeScene"));
        Engine.Frame();
        var received = Object.FindAnyObjectByType<Received>();
        // The manager type named in the challenge data, ChallengeClick01Script, is added to the
        // challenge object.
        Assert.NotNull(received.GetComponent<ChallengeClick01Script>());
        Assert.Equal("Score : 0", Score());
        Assert.True(Shown("DescriptionModal"));
        Click(Get<LeanButton>("Start"));
        Assert.False(Shown("DescriptionModal"));
        Click(Get<LeanButton>("Button1"));
        Click(Get<LeanButton>("Button0"));
        // Init arrives first, then one message per button with that button's index, in click
        // order.
        Assert.Equal(new[] { "Init", message + " 1", message + " 0" }, received.Messages);
    }
}
