/*
 * Drives the bot-programming game end to end: a world logged in at the main menu gets scene
 * builders for the bot menus, the two list screens and the game, then tests open lists, tap tiles,
 * queue moves with the scene's buttons, play, and check stars, popups, settings and stored times.
 * The builders create only the objects and serialized references each app script reads. Which list
 * a screen shows is chosen through PlayerPrefs keys (missionType, activeGrade) set before loading,
 * and the current mission is read back from GameManager.Instance. Listed must follow a list scene
 * load, and Play needs the game scene that Game waits for.
 */
using System.Linq;
using AnimationPackage;
using Bot;
using Lean.Gui;
using Lean.Transition.Method;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BootScene;

namespace Tests;

// J24 bot lists, J25 bot level.
public class BotTests
{
    /// <summary>
    /// G prefixes global PlayerPrefs keys; List and Prods are the names of the missions list screen
    /// and the productions list screen.
    /// </summary>
    private const string G = "lormelin_pxjr_global_", List = "PxBotJrMissionsListScreen", Prods = "PxBotJrProductionsListScreen";

    // Logs in through the app's own call, stores what Login stores, boots to the main menu, registers the bot scenes.
    private static World LoggedIn(string email = "lea.martin@example.org", string password = "Lea-2024")
    {
        // The builders are registered after booting to the main menu but before any bot scene
        // loads, so every later load uses them.
        var world = World.AtMainMenu(email, password);
        Engine.SceneBuilders["PxBotJrScene"] = () => new GameObject("Bot").AddComponent<BotScript>();
        Engine.SceneBuilders["PxBotJrProductionScreen"] = () => new GameObject("Bot").AddComponent<BotProductionsScript>();
        Engine.SceneBuilders[List] = () => ListScene(false);
        Engine.SceneBuilders[Prods] = () => ListScene(true);
        Engine.SceneBuilders["PxBotJrGameScene"] = GameScene;
        return world;
    }

    private static T Add<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();
    private static Image Img(Transform t, string path) => t.Find(path).GetComponent<Image>();
    private static string Text(Transform t, string path) => t.Find(path).GetComponent<TextMeshProUGUI>().text;
    private static void Tap(Component c) => c.GetComponent<LeanButton>().OnClick.Invoke();
    private static T Find<T>() where T : Object => Object.FindAnyObjectByType<T>();

    // A tile prefab: Cap with its parts (stars grey until lit) and the name (on the cap for a MissionButton).
    private static GameObject Tile<T>(params string[] parts) where T : Component => Engine.MakePrefab("Tile", b =>
    {
        b.AddComponent<LeanButton>();
        b.AddComponent<T>();
        var cap = Add<Image>(b, "Cap").gameObject;
        // Stars start grey and other parts white, so Lit counts a star as lit only once the app
        // has turned it white.
        foreach (var p in parts) Add<Image>(cap, p).color = p.StartsWith("Star") ? Color.gray : Color.white;
        // A mission tile's name sits on its Cap and a card's on the tile itself; Listed tries Text
        // first, then Cap/Text.
        Add<TextMeshProUGUI>(typeof(T) == typeof(MissionButton) ? cap : b, "Text");
        Add<LeanGraphicColor>(b, "[Normal Transitions]");
        Add<LeanGraphicColor>(b, "[Down Transitions]");
    });

    private static void ListScene(bool productions)
    {
        var canvas = new GameObject("ListCanvas");
        Child(canvas, "levels_empty");
        var (title, content) = (Add<TextMeshProUGUI>(canvas, "Title").gameObject, Child(canvas, "Content").transform);
        // The missions list gets a tile prefab with a lock and three stars; the productions list
        // also gets a logo, a frame and a modal window.
        if (!productions)
        {
            var list = canvas.AddComponent<MissionsListScript>();
            (list.title, list.canvas, list.buttonPrefab) = (title, content, Tile<MissionButton>("Lock", "Star1", "Star2", "Star3"));
            return;
        }
        var prod = canvas.AddComponent<ProductionsListScript>();
        (prod.title, prod.canvas, prod.buttonPrefab) = (title, content, Tile<MissionCard>("Lock", "Logo", "Star1", "Star2", "Star3", "Frame"));
        // The LeanWindow's GameObject is stored as the list's modal, and Panel is created under it
        // for the backing colour, title, text and Play button.
        var panel = Child(prod.modal = Add<LeanWindow>(canvas, "Modal (Mission)").gameObject, "Panel");
        Add<Image>(panel, "BackingColor");
        Add<TextMeshProUGUI>(panel, "Title");
        Add<TextMeshProUGUI>(panel, "Text");
        Add<LeanButton>(panel, "Play");
    }

    private static void GameScene()
    {
        var canvas = new GameObject("GameCanvas");
        // Adds a named child under the canvas unless a parent is given.
        T A<T>(string name, GameObject parent = null) where T : Component => Add<T>(parent ?? canvas, name);
        var game = canvas.AddComponent<GameController>();
        // One Image prefab stands in for every action button, map square and control background.
        var square = Engine.MakePrefab("Square", s => s.AddComponent<Image>());
        (game.canvas, game.successPopup, game.failurePopup) = (canvas.transform, A<LeanWindow>("Success").gameObject, A<LeanWindow>("Failure").gameObject);
        game.actionBtnForward = game.actionBtnBackward = game.actionBtnLeft = game.actionBtnRight = square;
        game.mapSquare = game.mapElementSquare = game.mapExtraPrefab = game.controlBgSquare = square;
        (game.repetitionText, game.timerText) = (A<TextMeshProUGUI>("Repetition"), A<TextMeshProUGUI>("Timer"));
        (game.missionTitle, game.missionText) = (A<TextMeshProUGUI>("MissionTitle"), A<TextMeshProUGUI>("MissionText"));
        var frame = Child(canvas, "MapFrame");
        (game.map, game.mapElements) = (A<Image>("Map", frame).transform, A<GridLayoutGroup>("Elements", frame).transform);
        game.map.gameObject.AddComponent<GridLayoutGroup>();
        (game.mapExtraBg, game.dragBox) = (Child(frame, "Extra").transform, A<LeanSnap>("DragBox", frame).transform);
        game.dragBox.gameObject.AddComponent<LeanDrag>();
        game.bot = A<UIAnimationPlayer>("Bot", game.dragBox.gameObject).transform;
        game.bot.gameObject.AddComponent<Image>();
        (game.controlBg, game.controlActions, game.actionsCount) = (Child(canvas, "ControlBg").transform, Child(canvas, "ControlActions").transform, 8);
        var side = Child(canvas, "SideMenu");
        (game.settings, game.settingsZone) = (Child(side, "Settings").transform, Child(side, "Zone").transform);
        A<Image>("Cap", game.settings.gameObject);
        foreach (var n in new[] { "Sound", "Ghost", "Turbo" }) A<Image>("Cap", Child(game.settingsZone.gameObject, n));
        // The side menu's Animator starts Closed, and the TrOpen and TrClose triggers move it to
        // Opened and Closed.
        side.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { defaultState = "Closed" }
            .When("TrOpen", 1, "Opened", 0.3f).When("TrClose", 1, "Closed", 0.3f);
        // SetField writes the side menu's private _controller so it reaches the game canvas.
        SetField(side.AddComponent<SideMenuScript>(), "_controller", canvas);
        var controls = Child(canvas, "Controls");
        controls.AddComponent<ButtonsAction>();
        A<Play>("Play", controls);
        A<Repeat>("Repeat", controls);
        A<Clear>("Clear", controls);
    }

    /// <summary>
    /// Listed waits until this is null, that is until Find no longer sees the overlay.
    /// </summary>
    private static GameObject Loading => GameObject.Find("Settings_Help/Canvas/Loading_lormelin");
    private static Transform ListCanvas => GameObject.Find("ListCanvas").transform;

    private static T Open<T>(string scene) where T : Object
    {
        GameManager.Instance.LoadScene(scene);
        Assert.True(World.RunUntilScene(scene));
        return Find<T>();
    }

    // Runs until the list screen's request is answered; gives its tiles by name.
    private static ILookup<string, Transform> Listed(string scene)
    {
        Assert.True(World.RunUntilScene(scene));
        Engine.Frame();
        Assert.True(Engine.RunUntil(() => !Loading, 5));
        // Tiles are keyed by their shown name; a locked tile shows none and is keyed by the empty
        // string.
        return ListCanvas.Find("Content").Cast<Transform>().ToLookup(t => Text(t, t.Find("Text") ? "Text" : "Cap/Text"));
    }

    private static Transform Tile(string type, string scene, string name)
    {
        PlayerPrefs.SetString(G + "missionType", type);
        GameManager.Instance.LoadScene(scene);
        // Single throws when no tile, or more than one, has that name.
        return Listed(scene)[name].Single();
    }

    /// <summary>
    /// Gives the numbers of the white stars, e.g. Star1 and Star2 lit give 12.
    /// </summary>
    private static string Lit(Transform tile) => string.Concat(new[] { 1, 2, 3 }.Where(n => Img(tile, "Cap/Star" + n).color == Color.white));

    private static GameController Game()
    {
        Assert.True(World.RunUntilScene("PxBotJrGameScene"));
        Engine.Frame(); // a reload of the same scene happens at the end of this one
        Engine.Frame();
        return Find<GameController>();
    }

    // Queues the moves (F, B, L, R) with the scene's buttons, plays, and tells whether the success popup opened.
    private static bool Play(string moves)
    {
        var (buttons, game) = (Find<ButtonsAction>(), Find<GameController>());
        game.ClearActions();
        // F, B and L pick their buttons; any other character, R included, queues a right turn.
        foreach (var m in moves) (m == 'F' ? buttons.Forward : m == 'B' ? buttons.Backward : m == 'L' ? buttons.Left : (System.Action)buttons.Right)();
        Find<Play>().OnMouseDown();
        LeanWindow won = game.successPopup.GetComponent<LeanWindow>(), lost = game.failurePopup.GetComponent<LeanWindow>();
        // Waits up to 60 s for either popup to open and the overlay to go, then closes the failure
        // popup so the next Play starts from a closed one.
        Assert.True(Engine.RunUntil(() => (won.On || lost.On) && !Loading, 60));
        lost.On = false;
        return won.On;
    }

    [Fact]
    public void ListsShowTheMissionsAndATileOrTheModalsPlayStartsOne()
    {
        using var world = LoggedIn();
        Open<BotScript>("PxBotJrScene").LoadDiscover();
        var tiles = Listed(List);
        Assert.Equal("Découverte", Text(ListCanvas, "Title"));
        // Keys come in content order, the locked tile last with no name.
        Assert.Equal(new[] { "Les nombres", "Les formes", "" }, tiles.Select(t => t.Key)); // the locked one shows no name
        Assert.Null(GameObject.Find("levels_empty"));
        var locked = tiles[""].Single();
        // A locked tile is not interactable, shows its lock and has a cap with green 0.75.
        Assert.Equal((false, true, 0.75f), (locked.GetComponent<LeanButton>().interactable, locked.Find("Cap/Lock").gameObject.activeSelf, Img(locked, "Cap").color.g));
        Assert.Equal(("", "12"), (Lit(tiles["Les nombres"].Single()), Lit(tiles["Les formes"].Single()))); // best time 45, limits 30/60/90
        Tap(tiles["Les nombres"].Single());
        Game();
        var manager = GameManager.Instance;
        // The first mission tile starts mission 301 with two levels, at level 0 and a total time
        // of 0.
        Assert.Equal(("301", 2, 0, 0), (manager.currentMissionData.MissionId, manager.currentMissionData.LevelsList.Count, manager.currentMissionLevelIndex, manager.currentMissionTotalTime));

        Open<BotScript>("PxBotJrScene").LoadProduction();
        Assert.True(World.RunUntilScene("PxBotJrProductionScreen"));
        Find<BotProductionsScript>().LoadProduction1();
        var card = Listed(Prods)["Mon parcours"].Single();
        var modal = Find<ProductionsListScript>().modal.transform;
        Assert.Equal("Production 1", Text(ListCanvas, "Title"));
        // The card's cap colour is the expected green and the modal's backing colour copies it.
        Assert.Equal((new Color(0.58f, 0.76f, 0.34f), Img(card, "Cap").color), (Img(card, "Cap").color, Img(modal, "Panel/BackingColor").color));
        Tap(card);
        Assert.True(modal.GetComponent<LeanWindow>().On);
        Assert.Equal(("Mon parcours", "Prends le ballon en évitant le mur et va à la maison."), (Text(modal, "Panel/Title"), Text(modal, "Panel/Text")));
        Tap(modal.Find("Panel/Play"));
        Game();
        Assert.Equal("305", manager.currentMissionData.MissionId);
    }

    [Fact]
    public void LevelsPlayTheQueuedMovesAndTheBestTimeLightsTheStars()
    {
        using var world = LoggedIn();
        Tap(Tile("discover", List, "Les nombres"));
        var game = Game();
        // The Numbers map's 3x4 grid, the drag box on the start cell (row 2, col 0), the robot facing up.
        Assert.Equal((12, 12, 8), (game.map.childCount, game.mapElements.childCount, game.controlBg.childCount));
        // The drag box sits on the start cell at (-252, -148) and the robot has no rotation.
        Assert.Equal((new Vector3(-252, -148, 0), 0f), (game.dragBox.localPosition, game.bot.localEulerAngles.z));
        Assert.True(Play("FF"));
        Assert.True(World.Playing("WinSFX"));
        int first = GameManager.Instance.currentMissionTotalTime;
        // Two moves forward take about five seconds of simulated play.
        Assert.InRange(first, 4, 6);

        game.NextMission();
        game = Game();
        Assert.Equal(270f, game.bot.localEulerAngles.z, 3); // level 2 starts facing right
        game.ToggleTurbo();
        game.ToggleSound();
        Find<ButtonsAction>().Repeat();
        Find<Repeat>().OnMouseDown();
        // The button's Repeat and the Repeat control's press each add one, taking the count from 1
        // to 3.
        Assert.Equal("3", game.repetitionText.text);
        Assert.True(Play("F")); // three cells right, the goal
        Assert.False(World.Playing("WinSFX")); // sound off
        // The total time keeps accumulating across levels, adding at most two seconds here.
        Assert.InRange(GameManager.Instance.currentMissionTotalTime, first, first + 2);

        game.NextMission(); // the last level: back to the list, which reads the posted time
        // Finishing the last level returns to the list, where the posted time now lights all three
        // stars.
        Assert.Equal("123", Lit(Listed(List)["Les nombres"].Single()));
    }

    [Fact]
    public void CrashesAndAMissedStopoverFailWhileATeachersWinIsKeptForTheList()
    {
        using var world = LoggedIn("paul.durand@example.org", "Prof-2024");
        Tap(Tile("production1", Prods, "Mon parcours"));
        Tap(Find<ProductionsListScript>().modal.transform.Find("Panel/Play"));
        var game = Game(); // 3x3, start row 2 col 0 facing up, obstacle at cell 4, stopover at cell 2, goal row 2 col 2
        Assert.Equal((9, true), (game.map.childCount, game.dragBox.GetComponent<LeanDrag>().interactable));
        // The production map keeps its own colour rather than a default one.
        Assert.Equal(new Color(0.5f, 0.8f, 0.4f), game.map.GetComponent<Image>().color); // its own colour
        var obstacle = game.mapElements.GetChild(4).GetComponent<Image>();
        // An obstacle cell shows an opaque obstacle sprite and an empty cell is fully transparent.
        Assert.Equal(("obstacle", 1f, 0f), (obstacle.sprite.name, obstacle.color.a, game.mapElements.GetChild(0).GetComponent<Image>().color.a));
        // Each failing path would reach the goal through the stopover but for its fault.
        Assert.False(Play("BFFFRFFRFF")); // steps off the grid first
        // After a failed run the robot is back at the origin, facing up.
        Assert.Equal((Vector3.zero, 0f), (game.bot.localPosition, game.bot.localEulerAngles.z));
        Assert.False(Play("RFLFFRFRFF")); // crosses the obstacle
        Assert.False(Play("RFF")); // skips the stopover
        Assert.True(Play("FFRFFRFF"));
        int time = GameManager.Instance.currentMissionTotalTime;
        // A teacher's win is kept as the mission result the GameManager reports for 305.
        Assert.Equal(time, GameManager.Instance.GetTeacherMissionResult("305"));
        Assert.InRange(time, 30, 40); // 34 s of simulated play: within the three-star limit, 40

        game.NextMission();
        var card = Listed(Prods)["Mon parcours"].Single();
        // Three stars also turn the card's frame green.
        Assert.Equal(("123", new Color(0, 0.75f, 0)), (Lit(card), Img(card, "Cap/Frame").color));
    }

    [Fact]
    public void ClearRepeatSettingsSideMenuAndTimerWork()
    {
        using var world = LoggedIn();
        Tap(Tile("discover", List, "Les nombres"));
        var game = Game();
        string Timer(float seconds) { Engine.Frame(seconds); return game.timerText.text; }
        // Frames accumulate: 7 s gives 07, 7 + 118 = 125 s gives 02:05, and 125 + 3600 = 3725 s
        // gives 01:02:05.
        Assert.Equal(new[] { "07", "02:05", "01:02:05" }, new[] { Timer(7), Timer(118), Timer(3600) });

        var buttons = Find<ButtonsAction>();
        buttons.Forward();
        buttons.Left();
        Find<Clear>().OnMouseDown();
        Engine.Frame();
        // The Clear control does nothing at once; after 0.5 s, past clickDelta, one tap has
        // removed only the last queued action.
        Assert.Equal(2, game.controlActions.childCount);
        Engine.Run(0.5f); // one tap removes the last action once clickDelta has passed
        Assert.Equal(1, game.controlActions.childCount);
        buttons.Right();
        buttons.Clear(); // two taps within clickDelta clear all
        buttons.Clear();
        buttons.Clear();
        Engine.Run(0.5f);
        Assert.Equal(0, game.controlActions.childCount);
        // Repeat cycles the count 1, 2, 3, 4 and back to 1.
        Assert.Equal(new[] { "2", "3", "4", "1" }, Enumerable.Range(0, 4).Select(_ => { buttons.Repeat(); return game.repetitionText.text; }));
        // The ghost shows where the queue, repeated, leaves the robot: L F is one cell left, facing left.
        var ghost = game.dragBox.Find("Bot(Clone)");
        (float, float, float) Ghost() => (Mathf.Round(ghost.localPosition.x), Mathf.Round(ghost.localPosition.y), Mathf.Round(ghost.localEulerAngles.z));
        buttons.Left();
        buttons.Forward();
        // The ghost is one cell left (-160, 0) facing left (90) while the robot stays at the
        // origin; one more repeat turns it to 180 and moves it one cell down to (-160, -160).
        Assert.Equal(((-160f, 0f, 90f), Vector3.zero), (Ghost(), game.bot.localPosition));
        buttons.Repeat();
        Assert.Equal((-160f, -160f, 180f), Ghost());

        string Icons() => string.Join(" ", new[] { "Sound", "Ghost", "Turbo" }.Select(n => Img(game.settingsZone, n + "/Cap").sprite.name));
        Assert.Equal("SoundOn GhostOff TurboOff", Icons());
        game.ToggleSound();
        game.TogglePhantom();
        game.ToggleTurbo();
        Engine.Frame();
        Assert.Equal("SoundOff GhostOn TurboOn", Icons());
        // Each setting is stored as 0 or 1: sound off, phantom on, turbo on.
        Assert.Equal("011", string.Concat(new[] { "sound", "phantom", "turbo" }.Select(s => PlayerPrefs.GetInt("lormelin_pxjr_settings_" + s))));
        // With the phantom on, the ghost robot is drawn at half opacity.
        Assert.Equal(0.5f, Img(game.dragBox, "Bot(Clone)").color.a);

        var menu = Find<SideMenuScript>();
        foreach (var (state, sprite) in new[] { ("Opened", "MenuOpen"), ("Closed", "MenuClosed") })
        {
            // Each trigger toggles the menu, and the settings Cap sprite follows the state it
            // reaches.
            menu.TriggerSideMenu();
            Engine.Frame();
            Assert.True(menu.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state));
            Assert.Equal(sprite, Img(game.settings, "Cap").sprite.name);
        }
    }

    [Fact]
    public void ListsGoHomeOnAnUnknownTypeAndShowTheEmptyNoticeWithoutMissions()
    {
        using var world = LoggedIn();
        // A mission type that does not belong to the screen, a production type on the missions
        // list or guided on the productions list, sends the app back to HomeScene.
        foreach (var (type, scene) in new[] { ("production1", List), ("guided", Prods) })
        {
            PlayerPrefs.SetString(G + "missionType", type);
            GameManager.Instance.LoadScene(scene);
            Assert.True(World.RunUntilScene("HomeScene"));
        }
        // Grade 2 has no guided missions, so the list is empty and levels_empty stays active.
        PlayerPrefs.SetInt(G + "activeGrade", 2);
        PlayerPrefs.SetString(G + "missionType", "guided");
        GameManager.Instance.LoadScene(List);
        Assert.Empty(Listed(List));
        Assert.NotNull(GameObject.Find("levels_empty"));
    }
}
