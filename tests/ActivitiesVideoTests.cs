// J13-J16: activities, the video scene, the AR target and the competition, through the scenes that hold them.
using System.Linq;
using Activities;
using Competition;
using Lean.Gui;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using static BootScene;

namespace Tests;

public class ActivitiesVideoTests
{
    /// <summary>
    /// P prefixes every global PlayerPrefs key the tests read or write, and V is the start of every
    /// expected activity or competition video URL.
    /// </summary>
    private const string P = "lormelin_pxjr_global_", V = "https://app.example/files/videos/";
    private static string Url => PlayerPrefs.GetString(P + "videoURL");
    /// <summary>
    /// An absent key reads as -1, so an assertion of 0 or a positive id shows that the app wrote
    /// that value rather than leaving the key unset.
    /// </summary>
    private static int Int(string key) => PlayerPrefs.GetInt(P + key, -1);
    /// <summary>
    /// The loading overlay sits under the persistent Settings_Help object, so its activeSelf tells
    /// whether a request or a video preparation is still showing the overlay.
    /// </summary>
    private static GameObject Loading => GameObject.Find("Settings_Help").transform.Find("Canvas/Loading_lormelin").gameObject;
    private static T Find<T>() where T : Object => Object.FindAnyObjectByType<T>();
    /// <summary>
    /// Transform.Find gives null for a missing path, so a wrong path fails with a
    /// NullReferenceException rather than a readable assertion.
    /// </summary>
    private static string Tmp(Transform t, string path) => t.Find(path).GetComponent<TextMeshProUGUI>().text;
    private static bool On(Transform t, string path) => t.Find(path).gameObject.activeSelf;
    /// <summary>
    /// Invokes the LeanButton's event directly, which skips its interactable flag; the closed-video
    /// check therefore depends on the app's own listener refusing the click, not on the button.
    /// </summary>
    private static void Click(Transform t) => t.GetComponent<LeanButton>().OnClick.Invoke();
    /// <summary>
    /// Returns the new child GameObject, not the component, so the caller can nest further children
    /// under it.
    /// </summary>
    private static GameObject Add<T>(GameObject parent, string name) where T : Component { var go = Child(parent, name); go.AddComponent<T>(); return go; }
    /// <summary>
    /// Adds empty named children and returns the parent, so a caller can chain into the parent or
    /// Find one of the new children.
    /// </summary>
    private static GameObject Kids(GameObject go, params string[] names) { foreach (var n in names) Child(go, n); return go; }

    // Logged in with the keys Login stores, then in MainMenuScene.
    private static World LogIn(string email = "lea.martin@example.org", string password = "Lea-2024", World world = null)
    {
        // Only the first call of a test creates the world, registers the scene builders and boots
        // it; passing an existing world, as after signing up a second student, only logs in again
        // and returns to the main menu.
        if (world == null)
        {
            world = new World();
            BuildScenes();
            world.Boot("LoginScene");
        }
        World.LogIn(email, password);
        GameManager.Instance.LoadMainMenu();
        Assert.True(World.RunUntilScene("MainMenuScene"));
        return world;
    }

    private static void BuildScenes()
    {
        // Engine runs the builder registered under a scene's name when that scene loads, creating
        // the objects and serialized references the app's script expects there.
        Engine.SceneBuilders["LoginScene"] = () => new GameObject("LoginChecker").AddComponent<LoginChecker>();
        Engine.SceneBuilders["ActivitiesCategoriesScene"] = () =>
        {
            var s = new GameObject("Categories").AddComponent<ActivitiesCategoriesScript>();
            // Each marker starts inactive, so any marker found active afterwards was switched on
            // by the categories script.
            GameObject Marker() { var go = Child(s.gameObject, "new"); go.SetActive(false); return go; }
            (s.discoverNoti, s.guidedNoti, s.productionNoti, s.evaluationNoti) = (Marker(), Marker(), Marker(), Marker());
        };
        Engine.SceneBuilders["ActivitiesListScene"] = () =>
        {
            var s = new GameObject("List").AddComponent<ActivitiesListScript>();
            (s.title, s.canvas) = (Add<TextMeshProUGUI>(s.gameObject, "Title"), Kids(s.gameObject, "Content", "levels_empty").transform.Find("Content"));
            // The prefab's paths (Cap/Image, Cap/bg, Cap/Title/Text, isDone, isSoon) are the ones
            // the assertions below look up on each listed activity.
            s.buttonPrefab = Engine.MakePrefab("Activity", b =>
            {
                b.AddComponent<LeanButton>();
                b.AddComponent<ActivityButton>();
                var cap = Kids(b, "Cap", "isDone", "isSoon").transform.Find("Cap").gameObject;
                Add<Image>(cap, "Image");
                Add<Image>(cap, "bg");
                Add<TextMeshProUGUI>(Child(cap, "Title"), "Text");
            });
        };
        Engine.SceneBuilders["VideoScene"] = () =>
        {
            var video = new GameObject("Video");
            var player = video.AddComponent<VideoPlayer>();
            // VideoURL and PxVideoManager share this one VideoPlayer, so a URL set by either is
            // the one the manager plays and seeks.
            video.AddComponent<VideoURL>().player = player;
            var ui = new GameObject("Canvas");
            var m = ui.AddComponent<PxVideoManager>();
            (m.player, m.player2, m.canvas) = (player, video.transform, ui.transform);
            // The HD button and its Check and Text children each get an Animator for the manager
            // to drive.
            m.hdButton = Add<Animator>(ui, "Hd");
            Add<Animator>(m.hdButton, "Check");
            Add<Animator>(m.hdButton, "Text");
            (m.playPauseButton, m.isPausedElement) = (Kids(Child(ui, "PlayPause"), "Play", "Pause"), Child(ui, "Paused"));
            m.speedButton = Child(ui, "Speed");
            Add<TextMeshProUGUI>(m.speedButton, "Label");
            // The progress bar spans screen x 0..800, y 10..30.
            m.progress = Add<Image>(ui, "Progress").GetComponent<Image>();
            // With the existing span of 0..800 by 10..30, a screen point at x 200, y 20 lies a
            // quarter of the way along the bar, and y 300 lies off it.
            m.progress.rectTransform.sizeDelta = new Vector2(800, 20);
            m.progress.rectTransform.anchoredPosition = new Vector2(400, 20);
        };
        Engine.SceneBuilders["CompetitionFormationScene"] = () =>
        {
            var s = new GameObject("Videos").AddComponent<CompetitionVideosListScript>();
            (s.emptyElement, s.contentHolder) = (Child(s.gameObject, "Empty"), Child(s.gameObject, "Content").transform);
            // The CanvasGroup is what a closed video dims; the closed tile's alpha is later
            // expected to be 0.8.
            s.videoPrefab = Engine.MakePrefab("Video", b =>
            {
                b.AddComponent<LeanButton>();
                b.AddComponent<CanvasGroup>();
                b.AddComponent<VideoButton>();
                var cap = Kids(b, "Cap", "isDone").transform.Find("Cap").gameObject;
                // Kids returns cap itself, so the Text child lands at Cap/Text, the path the first
                // video's title is read from.
                Add<Text>(Kids(cap, "isClosed", "Image"), "Text");
            });
        };
        Engine.SceneBuilders["CompetitionResultsScene"] = () =>
        {
            var s = new GameObject("Results").AddComponent<CompetitionResultScript>();
            // Each call adds a Row with a Result text and returns the row; the six calls fill
            // total, originality, code, functionality, design and difficulty in that order.
            Transform Row() => Add<TextMeshProUGUI>(Child(s.gameObject, "Row"), "Result").transform.parent;
            (s.total, s.originality, s.code, s.functionality, s.design, s.difficulty) = (Row(), Row(), Row(), Row(), Row(), Row());
            s.empty = Child(s.gameObject, "Empty").transform;
            // Starting hidden lets the new-student case prove that the results script turned the
            // notice on.
            s.empty.gameObject.SetActive(false);
        };
    }

    /// <summary>
    /// Order is discover, guided, production, evaluation, matching the expected arrays.
    /// </summary>
    private static bool[] Markers(ActivitiesCategoriesScript c) =>
        new[] { c.discoverNoti, c.guidedNoti, c.productionNoti, c.evaluationNoti }.Select(n => n.activeSelf).ToArray();

    private static ActivitiesCategoriesScript Categories()
    {
        GameManager.Instance.LoadScene("ActivitiesCategoriesScene");
        // Gives the scene time to load and its request time to be answered before the script is
        // looked up.
        Engine.Run(0.3f);
        return Find<ActivitiesCategoriesScript>();
    }

    // Categories scene, a category button, the list.
    private static ActivitiesListScript OpenList(string category)
    {
        // Calls Load plus the category name by reflection, e.g. Guided becomes LoadGuided; a name
        // with no such method makes GetMethod return null and Invoke throw.
        typeof(ActivitiesCategoriesScript).GetMethod("Load" + category).Invoke(Categories(), null);
        Assert.True(World.RunUntilScene("ActivitiesListScene"));
        Engine.Run(0.2f);
        return Find<ActivitiesListScript>();
    }

    [Fact]
    public void StudentCategoriesListAndActivityOpensVideo()
    {
        using var world = LogIn();
        var c = Categories();
        // For this student discover, guided and evaluation show a marker and production does not.
        Assert.Equal(new[] { true, true, false, true }, Markers(c));
        Assert.False(Loading.activeSelf);
        c.LoadDiscover();
        Assert.True(World.RunUntilScene("ActivitiesListScene"));
        Engine.Run(0.2f);
        var list = Find<ActivitiesListScript>();
        Assert.Equal("Découverte", Tmp(list.transform, "Title"));
        Assert.False(On(list.transform, "levels_empty"));
        Assert.Equal(2, list.canvas.childCount);
        var first = list.canvas.GetChild(0);
        Assert.Equal("Découvrir le robot", Tmp(first, "Cap/Title/Text"));
        Assert.Equal(new Color(1, 0.5333f, 0), first.Find("Cap/Title/Text").GetComponent<TextMeshProUGUI>().color);
        Assert.Equal(GameUtility.LevelsColors[2], first.Find("Cap/bg").GetComponent<Image>().color);
        Assert.NotNull(first.Find("Cap/Image").GetComponent<Image>().sprite);
        Assert.True(On(first, "isDone") && !On(first, "isSoon"));
        Click(list.canvas.GetChild(1));
        Assert.True(World.RunUntilScene("VideoScene"));
        Assert.Equal(V + "sensors.mp4", Url);
        // An activity video leaves loadQuiz at 1 and the competition video id at 0.
        Assert.Equal((1, 0), (Int("loadQuiz"), Int("competitionVideoId")));
        Assert.Equal(("Les capteurs", "discover"), (PlayerPrefs.GetString("lormelin_pxjr_quiz_title"), PlayerPrefs.GetString("lormelin_pxjr_quiz_quiz_type")));
    }

    [Fact]
    public void QuizActivityInactiveAndIconlessButtonsAndEmptyList()
    {
        using var world = LogIn();
        // A stale URL is stored first so the next assertion can see that a quiz-first activity
        // deletes it.
        PlayerPrefs.SetString(P + "videoURL", V + "old.mp4");
        Click(OpenList("Guided").canvas.GetChild(0));
        Assert.True(World.RunUntilScene("QuizScene") && Int("loadQuiz") == 2 && !PlayerPrefs.HasKey(P + "videoURL"));
        var production = OpenList("Production").canvas.GetChild(0);
        // A production activity marked as coming soon shows isSoon and its button is not
        // interactable.
        Assert.True(On(production, "isSoon") && !production.GetComponent<LeanButton>().interactable);
        var evaluation = OpenList("Evaluation").canvas.GetChild(0);
        Assert.Equal("Ouvrir l'activité", Tmp(evaluation, "Cap/Title/Text"));
        // An activity with no icon falls back to the logo sprite.
        Assert.Equal("logo_pixel_junior", evaluation.Find("Cap/Image").GetComponent<Image>().sprite.name);
        Assert.True(evaluation.GetComponent<LeanButton>().interactable);
        // A finished evaluation is closed; a finished activity of another type is not.
        var done = JSON.Parse("{\"id\":5,\"isDone\":1,\"isActive\":1}");
        // Calling SetActivity again on the same button re-evaluates interactable: the same done
        // payload closes an evaluation but leaves a guided activity open.
        evaluation.GetComponent<ActivityButton>().SetActivity(done, "evaluation");
        Assert.False(evaluation.GetComponent<LeanButton>().interactable);
        evaluation.GetComponent<ActivityButton>().SetActivity(done, "guided");
        Assert.True(evaluation.GetComponent<LeanButton>().interactable);
        // Grade 1 gives an empty guided list, which must show levels_empty and end with the
        // overlay hidden.
        PlayerPrefs.SetInt(P + "activeGrade", 1);
        var empty = OpenList("Guided");
        Assert.True(empty.canvas.childCount == 0 && On(empty.transform, "levels_empty") && !Loading.activeSelf);
    }

    [Fact]
    public void TeacherGetsNoMarkersAndTheCompetitionPageInTheBrowser()
    {
        using var world = LogIn("paul.durand@example.org", "Prof-2024");
        // new bool[4] is four false values: a teacher gets no category markers.
        Assert.Equal(new bool[4], Markers(Categories()));
        Assert.False(Loading.activeSelf);
        // For a teacher the results tab stays in the categories scene and records one browser URL
        // instead of loading a competition scene.
        new GameObject("Tab").AddComponent<CompetitionScript>().LoadCompetitionScene("results");
        Engine.Run(0.2f);
        Assert.Equal("ActivitiesCategoriesScene", World.Scene);
        Assert.Equal(new[] { "https://studio.example/competitions/scratch" }, Engine.OpenedUrls);
    }

    [Fact]
    public void ActivityVideoOverlayControlsThenQuiz()
    {
        using var world = LogIn();
        Click(OpenList("Discover").canvas.GetChild(1));
        Assert.True(World.RunUntilScene("VideoScene"));
        // One frame lets the manager set up the player before its URL and the overlay are read.
        Engine.Frame();
        var m = Find<PxVideoManager>();
        var player = m.player;
        Assert.True(player.url == V + "sensors.mp4" && Loading.activeSelf);
        Engine.Run(0.1f);
        Assert.True(player.isPlaying && !Loading.activeSelf);
        // While paused the frame index must not advance over half a second of engine time.
        m.TogglePlayPause();
        long at = player.frame;
        Engine.Run(0.5f);
        Assert.Equal(at, player.frame);
        Assert.True(m.isPausedElement.activeSelf && On(m.playPauseButton.transform, "Play"));
        // Space toggles playback back on, hiding the paused element and the Play icon.
        Input.Press(KeyCode.Space);
        Engine.Frame();
        Assert.True(player.isPlaying && !m.isPausedElement.activeSelf && !On(m.playPauseButton.transform, "Play"));
        // A press at a quarter of the bar seeks to frame 75; the overlay shows while seeking and
        // playback resumes within 0.1 s.
        m.OnPointerDown(new PointerEventData { position = new Vector2(200, 20) });
        Assert.Equal(75, player.frame);
        Engine.Run(0.1f);
        Assert.True(player.isPlaying && !Loading.activeSelf);
        // A drag whose point leaves the bar does not seek or pause, but a press off the bar
        // toggles playback off.
        m.OnDrag(new PointerEventData { position = new Vector2(200, 300), dragging = true }); // dragged off the bar
        Assert.True(player.isPlaying);
        m.OnPointerDown(new PointerEventData { position = new Vector2(200, 300) });
        Assert.False(player.isPlaying);
        // Three toggles cycle the speed 1 to 0.75 to 1.5 and back to 1, the label following as x
        // plus the speed.
        Assert.Equal(new[] { "0.75 x0.75", "1.5 x1.5", "1 x1" }, Enumerable.Range(0, 3).Select(_ =>
        {
            m.TogglePlaybackSpeed();
            return player.playbackSpeed + " " + Tmp(m.speedButton.transform, "Label");
        }));
        m.TogglePlayPause();
        // Resumed, the video plays to its end within 12 s and, for this activity, leads to the
        // quiz.
        Assert.True(World.RunUntilScene("QuizScene", 12));
    }

    [Fact]
    public void DefaultUrlThenHdSwapResumesAtTheSameFrameAndEndGoesBack()
    {
        using var world = LogIn();
        GameManager.Instance.LoadScene("VideoScene");
        Engine.Run(0.1f);
        // With no stored videoURL the player falls back to the default video address.
        Assert.Equal("https://app-site.example/app/videos/example.mp4", Find<VideoPlayer>().url);
        PlayerPrefs.SetString(P + "videoURL", V + "robot_sd.mp4");
        GameManager.ReloadScene();
        // ReloadScene rebuilds VideoScene so the new URL is read; 1.1 s of play puts the player
        // past its first frame before the swap.
        Engine.Run(1.1f);
        var m = Find<PxVideoManager>();
        long at = m.player.frame;
        // ToggleHd swaps _sd for _hd in the file name, e.g. robot_sd.mp4 becomes robot_hd.mp4, and
        // one frame later the new clip is at the same frame and playing.
        m.ToggleHd();
        Assert.Equal(V + "robot_hd.mp4", m.player.url);
        Engine.Frame();
        Assert.Equal(at, m.player.frame);
        Assert.True(m.player.isPlaying && !Loading.activeSelf);
        m.ToggleHd();
        Assert.Equal(V + "robot_sd.mp4", m.player.url);
        // A video with no quiz returns to the main menu when it ends.
        Assert.True(World.RunUntilScene("MainMenuScene", 12));
    }

    [Fact]
    public void ArTargetStoresTheShortLinkOrTheDefaultAndOpensVideo()
    {
        using var world = LogIn();
        Click(OpenList("Guided").canvas.GetChild(0)); // an activity with a quiz first
        Assert.True(World.RunUntilScene("QuizScene") && Int("loadQuiz") == 2);
        GameManager.Instance.LoadMainMenu();
        Assert.True(World.RunUntilScene("MainMenuScene"));
        var target = new GameObject("Target").AddComponent<ArTarget>();
        ArTarget.TargetId = "ar1";
        target.LoadVideo();
        // The second call must be ignored while the first is loading; otherwise VideoScene would
        // be pushed twice and the end would return to it.
        target.LoadVideo(); // ignored while the first loads, so VideoScene enters the history once
        Assert.True(World.RunUntilScene("VideoScene"));
        Engine.Frame();
        Assert.Equal(V + "ar-planets.mp4", Find<VideoPlayer>().url);
        // An AR video resets both the competition id and loadQuiz to 0, clearing the 2 left by the
        // quiz-first activity.
        Assert.Equal((0, 0), (Int("competitionVideoId"), Int("loadQuiz")));
        Assert.True(World.RunUntilScene("MainMenuScene", 12)); // the end goes back, not to the stale quiz
        // A reply that is not an http(s) link (here an image file) gives the default video.
        UnityWebRequest.UrlMap = $"https://app.example/checkShort/={world.Server.BaseUrl}files/;https://api.example/={world.Server.BaseUrl}";
        ArTarget.TargetId = "activity.png";
        new GameObject("Target").AddComponent<ArTarget>().LoadVideo();
        Assert.True(World.RunUntilScene("VideoScene"));
        Assert.Equal("https://app.example/app/videos/example.mp4", Url);
    }

    // A competition tab's button (CompetitionScript), or none: the last choice again.
    private static Transform OpenCompetition(string choice = null)
    {
        // With no choice, GameManager reopens the last competition choice; otherwise a fresh tab
        // loads the named one.
        if (choice == null) GameManager.LoadSceneCompetition();
        else new GameObject("Tab").AddComponent<CompetitionScript>().LoadCompetitionScene(choice);
        Engine.Run(0.3f);
        // The null-conditional gives null when the opened scene has no videos list, as for
        // results.
        return Find<CompetitionVideosListScript>()?.contentHolder;
    }

    private static string[] Results(CompetitionResultScript r) =>
        new[] { r.total, r.originality, r.code, r.functionality, r.design, r.difficulty }.Select(t => t.gameObject.activeSelf ? Tmp(t, "Result") : null).ToArray();

    [Fact]
    public void StudentCompetitionVideosOpenVideoThenQuiz()
    {
        using var world = LogIn();
        var videos = OpenCompetition("formation");
        Assert.False(Find<CompetitionVideosListScript>().emptyElement.activeSelf);
        Assert.Equal(3, videos.childCount);
        Transform first = videos.GetChild(0), closed = videos.GetChild(2);
        Assert.Equal("Présentation du concours", first.Find("Cap/Text").GetComponent<Text>().text);
        Assert.True(!On(first, "isDone") && On(videos.GetChild(1), "isDone"));
        Assert.True(On(closed, "Cap/isClosed") && !On(closed, "Cap/Image") && !closed.GetComponent<LeanButton>().interactable);
        // A closed video shows isClosed, hides its image, is not interactable and is dimmed to
        // 0.8.
        Assert.Equal(0.8f, closed.GetComponent<CanvasGroup>().alpha);
        Click(closed);
        // Clicking a closed video stores no competition video id.
        Assert.False(PlayerPrefs.HasKey(P + "competitionVideoId"));
        Click(first);
        Assert.True(World.RunUntilScene("VideoScene"));
        Assert.Equal(V + "contest-intro.mp4", Url);
        // The first competition video stores id 1, loadQuiz 4 and its title as the quiz title.
        Assert.Equal((1, 4, "Présentation du concours"), (Int("competitionVideoId"), Int("loadQuiz"), PlayerPrefs.GetString("lormelin_pxjr_quiz_title")));
        Assert.True(World.RunUntilScene("QuizScene", 12));
    }

    [Fact]
    public void VideoEndMarksTheCompetitionVideoDoneAndGoesBackTwoScenes()
    {
        using var world = LogIn();
        Click(OpenCompetition("formation").GetChild(1)); // video 2: no quiz
        Assert.True(World.RunUntilScene("VideoScene") && Int("competitionVideoId") == 2);
        // Back two from [MainMenu, Formation, Video].
        Assert.True(World.RunUntilScene("MainMenuScene", 12));
        // The end of the video clears the id to 0 and leaves the overlay hidden.
        Assert.True(Int("competitionVideoId") == 0 && !Loading.activeSelf);
        // Video 1 (stored id) reported from the video scene; the list, reopened on the last choice, shows it done.
        Click(OpenCompetition().GetChild(0));
        Assert.True(World.RunUntilScene("VideoScene"));
        // Reports the stored id as done directly from the video scene, which then returns to the
        // main menu.
        CompetitionUtility.SetCompetitionDone(Find<VideoURL>(), Int("competitionVideoId"));
        Assert.True(World.RunUntilScene("MainMenuScene"));
        Assert.True(On(OpenCompetition().GetChild(0), "isDone"));
    }

    [Fact]
    public void ResultsRowsThenLastChoiceEmptyForANewStudentAndRankingRows()
    {
        using var world = LogIn();
        OpenCompetition("results");
        var r = Find<CompetitionResultScript>();
        // The total is out of 100 and the five criteria out of 20.
        Assert.Equal(new[] { "78/100", "16/20", "18/20", "15/20", "17/20", "12/20" }, Results(r));
        Assert.False(r.empty.gameObject.activeSelf || Loading.activeSelf);
        JSONNode made = null;
        // Signs a new student up through the app's API coroutine; one frame lets the reply fill
        // made with the generated login and password.
        GameManager.Instance.StartCoroutine(LormelinApi.PostSignUpLogin(d => made = d, new JSONObject
            { ["city_id"] = 1, ["school_id"] = 11, ["first_name"] = "Tom", ["last_name"] = "Petit", ["grade_id"] = 3, ["group_id"] = 1 }));
        Engine.Frame();
        // Passing the existing world makes the new student log in without rebooting.
        LogIn(made["login"], made["password"], world);
        OpenCompetition();
        r = Find<CompetitionResultScript>();
        // A student with no results gets the empty notice and six hidden rows.
        Assert.True(r && r.empty.gameObject.activeSelf);
        Assert.Equal(new string[6], Results(r));
        // A ranking row built by hand with the Position/Text, Name and Result children SetResult
        // writes to.
        var go = new GameObject("Row");
        go.AddComponent<Image>();
        Add<TextMeshProUGUI>(Child(go, "Position"), "Text");
        Add<TextMeshProUGUI>(go, "Name");
        Add<TextMeshProUGUI>(go, "Result");
        var (row, button) = (go.transform, go.AddComponent<CompetitionResultButton>());
        // The position is shown as given and the score as out of 100.
        button.SetResult(JSON.Parse("{\"name\":\"Léa\",\"result\":78}"), 1);
        Assert.Equal(("1", "Léa", "78/100"), (Tmp(row, "Position/Text"), Tmp(row, "Name"), Tmp(row, "Result")));
        // A score of 0 shows the eliminated text and tints the row half-transparent red.
        button.SetResult(JSON.Parse("{\"name\":\"Tom\",\"result\":0}"), 2);
        Assert.Equal("Eliminé", Tmp(row, "Result"));
        Assert.Equal(new Color(1, 0, 0, 0.5f), row.GetComponent<Image>().color);
    }
}
