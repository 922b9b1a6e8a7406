/*
 * Tests for the home scene, the menu bar, grade picking, the profile window and the update check,
 * each run inside a fresh World with its fake server. Scenes() registers builders in
 * Engine.SceneBuilders that assemble each scene's objects. Every builder writes the scripts it
 * creates back into one shared Home record, so after any reload the record points at the newest
 * instances, and a reference taken earlier goes dead. Start boots LoginScene and logs in through
 * Login's private response handler. It then waits for HomeScene, and the tests drive reloads,
 * PlayerPrefs and the server and assert on the rebuilt objects.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Lean.Gui;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;
using static BootScene;

namespace Tests
{
    // J7 home, J8 menu bar, J9 active grade, J10 profile, J11 version check.
    public class HomeMenuTests
    {
        /// <summary>
        /// PlayerPrefs key of the active grade. Tests write it before Reload to choose which grade
        /// the home scene shows, and read it to see what a picker stored.
        /// </summary>
        private const string Grade = "lormelin_pxjr_global_activeGrade";

        /// <summary>
        /// Scripts of the latest scene build plus the sprites handed to them. Assertions compare
        /// these sprites with Assert.Same, so only their identity matters, never their content.
        /// </summary>
        private sealed class Home
        {
            public HomeScript Script;
            public XtraMenuScript Menu;
            public ProfileScript Profile;
            /// <summary>
            /// Junior is put in characterSprites1 and Senior in characterSprites2, so the sprite
            /// shown tells which array HomeScript chose.
            /// </summary>
            public readonly Sprite Junior = NewSprite(), Senior = NewSprite();
            /// <summary>
            /// One cap per grade. Bar assigns Caps[i - 1] to field grade{i}, so Caps[2] is grade
            /// 3's cap and Caps[3] grade 4's.
            /// </summary>
            public readonly Sprite[] Caps = Array.ConvertAll(new int[6], _ => NewSprite());
            /// <summary>
            /// Resolved through Menu on each read, so after a reload it shows the cap of the new
            /// bar, not the destroyed one.
            /// </summary>
            public Sprite Cap => Menu.gradeSelectButton.transform.Find("Cap").GetComponent<Image>().sprite;
        }

        private static Sprite NewSprite() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

        // LoginScene holds a LoginChecker; HomeScene a checker, HomeScript and the menu bar; other scenes the bar only.
        private static Home Scenes()
        {
            // One Home is captured by every builder closure below, so whichever scene is built
            // last fills it.
            var h = new Home();
            // LoginScene's checker keeps the default shouldBeLoggedIn.
            Engine.SceneBuilders["LoginScene"] = () => new GameObject("LoginChecker").AddComponent<LoginChecker>();
            Engine.SceneBuilders["HomeScene"] = () =>
            {
                // HomeScene demands a session.
                new GameObject("LoginChecker").AddComponent<LoginChecker>().shouldBeLoggedIn = true;
                var go = new GameObject("Home");
                var home = h.Script = go.AddComponent<HomeScript>();
                home.logOutMoved = Child(go, "LogOutMoved").AddComponent<LeanWindow>();
                // Each of the four fields gets an empty child named after it, so tests can read
                // its activeSelf.
                foreach (var f in new[] { "quitBtn", "botJrBtn", "botBtn", "competitionBtn" }) SetField(home, f, Child(go, f));
                home.competitionBtn.AddComponent<LeanButton>();
                // Competition() reads the Cap/Disabled child as the closed-competition marker.
                Child(Child(home.competitionBtn, "Cap"), "Disabled");
                home.character = Child(go, "Character").AddComponent<Image>();
                home.characterSprites1 = new[] { h.Junior };
                home.characterSprites2 = new[] { h.Senior };
                // The bar is added last, so HomeScene holds both HomeScript and the menu bar.
                Bar(h);
            };
            // The chained assignment gives both scenes the same lambda: only the bar, no
            // HomeScript.
            Engine.SceneBuilders["MainMenuScene"] = Engine.SceneBuilders["ActivitiesQrScene"] = () => Bar(h);
            return h;
        }

        // The menu bar, with its grade buttons, ActiveGrade and the profile window.
        private static void Bar(Home h)
        {
            var bar = new GameObject("XtraMenu");
            var menu = h.Menu = bar.AddComponent<XtraMenuScript>();
            // The points text must be the "Text" child of pixElement, which J8 reads by that path.
            menu.pixElement = Child(bar, "Pix");
            Child(menu.pixElement, "Text").AddComponent<TextMeshProUGUI>();
            menu.qrCodeBtn = Child(bar, "QrCode");
            (menu.avatarImage = Child(bar, "Avatar")).AddComponent<Image>();
            menu.usernameText = Child(bar, "Hello").AddComponent<TextMeshProUGUI>();
            menu.gradeSelectButton = Child(bar, "GradeSelect");
            // Home.Cap reads this child's sprite.
            Child(menu.gradeSelectButton, "Cap").AddComponent<Image>();
            // Grades run 1 to 6. For i = 3 the loop sets gradeButton3 to child "Grade3" and grade3
            // to Caps[2].
            for (int i = 1; i <= 6; i++)
            {
                SetField(menu, "gradeButton" + i, Child(bar, "Grade" + i));
                SetField(menu, "grade" + i, h.Caps[i - 1]);
            }
            // ActiveGrade sits on the bar object itself, so tests reach it with
            // Menu.GetComponent<ActiveGrade>().
            bar.AddComponent<ActiveGrade>();
            var profile = Child(bar, "Profile");
            // The LeanWindow is what On(p.gameObject) reads to see the profile opened.
            profile.AddComponent<LeanWindow>();
            h.Profile = profile.AddComponent<ProfileScript>();
            // Each input field sits on a child named after the field it is assigned to.
            foreach (var f in new[] { "loginInput", "fNameInput", "lNameInput", "phoneInput", "emailInput" })
                SetField(h.Profile, f, Child(profile, f).AddComponent<TMP_InputField>());
        }

        // Boots, then logs in through Login's own handler, which opens HomeScene, and lets the scene settle.
        private static Home Start(World world, bool teacher = false)
        {
            // Builders must be registered before Boot, or LoginScene would be built without them.
            var h = Scenes();
            world.Boot("LoginScene");
            // Binding the private static handler as a delegate sends the login answer down the
            // same path the login button uses. The lookup returns null if the method is renamed or
            // changes visibility, and the test then throws.
            var handle = typeof(Login).GetMethod("HandleLoginData", BindingFlags.NonPublic | BindingFlags.Static).CreateDelegate<Action<JSONNode>>();
            // Two accounts the fake server knows: the teacher account gets the grade picker, the
            // student account grade 3.
            var user = teacher ? new JSONObject { ["email"] = "paul.durand@example.org", ["password"] = "Prof-2024" }
                : new JSONObject { ["email"] = "lea.martin@example.org", ["password"] = "Lea-2024" };
            GameManager.Instance.lormelinApi.StartCoroutine(LormelinApi.PostSignUpLogin(handle, user, true));
            // Until fails the test, with the scene name as message, if HomeScene never loads.
            Until("HomeScene");
            Engine.Run(1);
            return h;
        }

        /// <summary>
        /// Throws if Settings_Help or the path under its Canvas is absent.
        /// </summary>
        private static GameObject Help(string path) => GameObject.Find("Settings_Help").transform.Find("Canvas/" + path).gameObject;
        /// <summary>
        /// Pair (button interactable, Disabled marker shown): (true, false) for an open
        /// competition, (false, true) for a closed one.
        /// </summary>
        private static (bool, bool) Competition(Home h) => (h.Script.competitionBtn.GetComponent<LeanButton>().interactable,
            h.Script.competitionBtn.transform.Find("Cap/Disabled").gameObject.activeSelf);
        /// <summary>
        /// Throws if the object has no LeanWindow.
        /// </summary>
        private static bool On(GameObject go) => go.GetComponent<LeanWindow>().On;
        /// <summary>
        /// After the reload, one second lets the builders run again and the new scripts start, and
        /// the Home record now holds the new instances.
        /// </summary>
        private static void Reload() { GameManager.ReloadScene(); Engine.Run(1); }
        private static void Until(string scene) => Assert.True(World.RunUntilScene(scene), scene);

        [Fact]
        public void J7_HomeOpensCompetitionShowsGradeCharacterAndLoadsActivities()
        {
            using var world = new World();
            var h = Start(world);
            // The loading timeout is 30 seconds, and a load left open past it stays shown in its
            // error state, so a hidden overlay at 31 seconds proves the load was stopped.
            Engine.Run(31); // past the loading timeout
            Assert.Equal((true, false), Competition(h));
            Assert.False(Help("Loading_lormelin").activeSelf);
            // The student is grade 3, which gets the second character array.
            Assert.Same(h.Senior, h.Script.character.sprite);
            Assert.False(h.Script.botJrBtn.activeSelf);
            Assert.True(h.Script.logOutMoved.On);
            Assert.True(h.Script.quitBtn.activeSelf);
            // Reload rebuilds the scene, so the new HomeScript sees the changed platform.
            Application.platform = RuntimePlatform.Android; // no quit button on Android
            Reload();
            Assert.False(h.Script.quitBtn.activeSelf);
            // Loading the activities is expected to reach ActivitiesCategoriesScene.
            h.Script.LoadActivities();
            Until("ActivitiesCategoriesScene");
        }

        [Fact]
        public void HomeClosedCompetitionJuniorAndOtherGradesLogOutMovedOnceTeacherCompetition()
        {
            using var world = new World();
            // With IsScratch at 0 the competition button is expected disabled with its Disabled
            // marker shown.
            world.Server.IsScratch = 0;
            var h = Start(world, teacher: true);
            Assert.Equal((false, true), Competition(h));
            // Just after login, logOutMoved is on. On each reload below it is expected off.
            Assert.True(h.Script.logOutMoved.On);
            // Grade 1 gives the junior sprite and junior bot button. Grade 7 is past both arrays
            // and gives no sprite at all.
            foreach (var (grade, sprite, junior) in new[] { (1, h.Junior, true), (7, null, false) })
            {
                PlayerPrefs.SetInt(Grade, grade);
                Reload();
                Assert.Same(sprite, h.Script.character.sprite);
                Assert.Equal(junior, h.Script.botJrBtn.activeSelf);
                Assert.False(h.Script.logOutMoved.On);
            }
            h.Script.LoadCompetition(); // a teacher gets the competitions page
            // URLs go to Engine.OpenedUrls, so the test checks the link without opening it.
            Assert.Contains("https://studio.example/competitions/scratch", Engine.OpenedUrls);
        }

        [Fact]
        public void J8_MenuBarShowsPointsAvatarAndGreetingInEachLanguage()
        {
            using var world = new World();
            var h = Start(world);
            // The login answer's 120 points are stored under the pix key and shown as text on the
            // bar.
            Assert.Equal(120, PlayerPrefs.GetInt("lormelin_pxjr_global_pix"));
            Assert.Equal("120", h.Menu.pixElement.transform.Find("Text").GetComponent<TextMeshProUGUI>().text);
            // Width 4 marks the avatar fetched from the server.
            Assert.Equal(4, h.Menu.avatarImage.GetComponent<Image>().sprite.texture.width);
            // French is the default locale, hence the French greeting.
            Assert.Equal("Salut Léa !", h.Menu.usernameText.text);
            // The grade picker stays hidden for a student.
            Assert.False(h.Menu.gradeSelectButton.activeSelf);
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale("en-GB");
            // A tenth of a second lets the locale switch reach the greeting.
            Engine.Run(0.1f);
            Assert.Equal("Hi Léa!", h.Menu.usernameText.text);
        }

        /// <summary>
        /// The avatar cache names its file with the lowercase hex MD5 of the avatar URL's UTF-8
        /// bytes plus ".png", under ImageCache in the data path. This must match the cache's
        /// naming, or the test would write a file the cache never reads.
        /// </summary>
        private static string CacheFile(World world) => Path.Combine(world.DataPath, "ImageCache", Convert.ToHexString(
            MD5.HashData(Encoding.UTF8.GetBytes("https://app.example/files/avatar.png"))).ToLowerInvariant() + ".png");

        [Fact]
        public void AvatarCacheIsReadUnderSevenDaysAndRefetchedPastThem()
        {
            using var world = new World();
            var h = Start(world);
            // "old.cache" is a second stale file in the same folder, used to check that expired
            // entries are deleted.
            string file = CacheFile(world), old = Path.Combine(Path.GetDirectoryName(file), "old.cache");
            File.WriteAllText(file, "no image"); // read from the cache: LoadImage fails, the texture keeps its 2x2
            Reload();
            // Width 2 proves the cached file was used instead of the server image, which would
            // give 4.
            Assert.Equal(2, h.Menu.avatarImage.GetComponent<Image>().sprite.texture.width);
            File.WriteAllText(old, "x");
            // 7.1 days puts both files just past the seven-day limit.
            foreach (var f in new[] { file, old }) File.SetLastWriteTimeUtc(f, DateTime.UtcNow.AddDays(-7.1));
            Reload();
            Assert.Equal(4, h.Menu.avatarImage.GetComponent<Image>().sprite.texture.width);
            // The stale neighbour is removed as well, not only the avatar file.
            Assert.False(File.Exists(old));
        }

        [Fact]
        public void TeacherGradePickerAndNavigationThroughSceneHistory()
        {
            using var world = new World();
            var h = Start(world, teacher: true);
            Assert.True(h.Menu.gradeSelectButton.activeSelf);
            // The teacher's grades enable buttons 1, 3 and 4 only.
            Assert.Equal(new[] { true, false, true, true, false, false },
                Array.ConvertAll(new[] { 1, 2, 3, 4, 5, 6 }, i => h.Menu.transform.Find("Grade" + i).gameObject.activeSelf));
            // Caps[2] is grade 3's cap, so grade 3 is active.
            Assert.Same(h.Caps[2], h.Cap);

            h.Menu.LoadAr();
            Until("ActivitiesQrScene");
            Input.Press(KeyCode.Escape); // back: history [Home, ActivitiesQr] → Home
            Until("HomeScene");
            // The bar is kept to check below that GoBack rebuilt the scene.
            var menu = h.Menu;
            menu.GoBack(); // history [Home] is too short: falls back to Home, a new scene
            Engine.Run(0.2f);
            // Unity's == reports a destroyed object as null, so menu == null proves the old bar
            // was destroyed by loading a new HomeScene.
            Assert.True(menu == null && World.Scene == "HomeScene");

            // Builds the history [Home, ActivitiesQr, Video] for PreviousScene.
            foreach (var scene in new[] { "ActivitiesQrScene", "VideoScene" })
            {
                GameManager.Instance.LoadScene(scene);
                Until(scene);
            }
            GameManager.Instance.PreviousScene(0); // counts as 1: [Home, ActivitiesQr, Video] → ActivitiesQr
            Until("ActivitiesQrScene");

            GameManager.Instance.LoadMainMenu();
            Until("MainMenuScene");
            h.Menu.GoBack(); // from the main menu, back asks to quit
            Engine.Run(0.2f);
            // The scene stays put and the quit modal opens instead.
            Assert.True(World.Scene == "MainMenuScene" && On(Help("Modal (Quit)")));
            h.Menu.GoHome();
            Until("HomeScene");
        }

        [Fact]
        public void J9_TeacherPicksAGradeWhichIsStoredAndReloadsTheScene()
        {
            using var world = new World();
            var h = Start(world, teacher: true);
            // The current bar is kept to check that SetActiveGrade reloads the scene.
            var before = h.Menu;
            before.GetComponent<ActiveGrade>().SetActiveGrade(4);
            Engine.Run(1);
            Assert.Equal(4, PlayerPrefs.GetInt(Grade));
            // The old bar is destroyed, so the scene was reloaded.
            Assert.True(before == null);
            // The rebuilt bar shows Caps[3], grade 4's cap.
            Assert.Same(h.Caps[3], h.Cap);
        }

        [Fact]
        public void StudentCannotChangeGradeThroughEitherPicker()
        {
            using var world = new World();
            var menu = Start(world).Menu;
            // Both the bar's own picker and ActiveGrade's are tried.
            foreach (var pick in new Action<int>[] { menu.SetActiveGrade, menu.GetComponent<ActiveGrade>().SetActiveGrade })
            {
                pick(1);
                Engine.Run(0.2f);
                // The grade stays the student's 3, and the bar is still alive, so no reload
                // happened.
                Assert.True(PlayerPrefs.GetInt(Grade) == 3 && menu != null);
                var note = GameObject.Find("Notification_LeanPulse").transform.Find("Panel/NotificationText").GetComponent<Text>();
                Assert.Equal("Seuls les enseignants peuvent changer de classe.", note.text);
                // Clearing the text keeps the next pass from succeeding on this pass's message.
                note.text = "";
            }
        }

        [Fact]
        public void J10_ProfileFillsFieldsStoresNameAndAvatarAndOpens()
        {
            using var world = new World();
            var p = Start(world).Profile;
            // Both keys are blanked first, so the assertions prove GetProfile writes them.
            PlayerPrefs.SetString("lormelin_pxjr_global_name", "");
            PlayerPrefs.SetString("lormelin_pxjr_global_avatar", "");
            p.GetProfile();
            Engine.Run(1);
            // The five fields follow the server's profile answer, in the order the fields are
            // declared.
            Assert.Equal(new[] { "lea.martin", "Léa", "Martin", "0601020304", "lea.martin@example.org" },
                new[] { p.loginInput.text, p.fNameInput.text, p.lNameInput.text, p.phoneInput.text, p.emailInput.text });
            Assert.Equal("Léa", PlayerPrefs.GetString("lormelin_pxjr_global_name"));
            Assert.Equal("https://app.example/files/avatar.png", PlayerPrefs.GetString("lormelin_pxjr_global_avatar"));
            Assert.True(On(p.gameObject));
            Assert.False(Help("Loading_lormelin").activeSelf);
        }

        [Fact]
        public void J11_NewerServerVersionOpensRecommendedModalShowsInstalledVersionAndLinksStore()
        {
            using var world = new World();
            // The server reports 1.5 while 1.0 is installed.
            world.Server.Version = "1.5";
            Start(world); // HomeScene's GetData answers carry version 1.5
            var m = UpdateManager.Instance;
            // A bump within major 1 opens the recommended modal, not the mandatory one.
            Assert.True(On(m.updateRecommendedModal) && !On(m.updateMandatoryModal));
            Assert.Equal("1.0", m.currentVersionText.GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("Version: 1.0", m.currentVersionModal.transform.Find("Panel/Text2").GetComponent<TextMeshProUGUI>().text);
            // On the default platform, exactly one store link is recorded.
            UpdateManager.UpdateApp();
            Assert.Equal(new[] { "https://flathub.org/en/apps/com.ralronorstudios.pxjr" }, Engine.OpenedUrls);
        }

        [Fact]
        public void VersionModalsByPlatformAndMajorSnoozeStoreLinksAndHotkeys()
        {
            using var world = new World();
            // No login is needed: CompareVersions is called directly with each version.
            world.Boot("LoginScene");
            var m = UpdateManager.Instance;
            // Index order used by Check: 0 recommended, 1 mandatory, 2 second recommended, 3
            // second mandatory.
            GameObject[] modals = { m.updateRecommendedModal, m.updateMandatoryModal, m.updateRecommendedModal2, m.updateMandatoryModal2 };
            // Closes all four modals, switches platform and compares. Then it checks that only
            // modal `opened` is on; -1 expects none.
            void Check(RuntimePlatform platform, string version, int opened)
            {
                foreach (var w in modals) w.GetComponent<LeanWindow>().TurnOff();
                Application.platform = platform;
                m.CompareVersions(version);
                Assert.Equal(Array.ConvertAll(new[] { 0, 1, 2, 3 }, i => i == opened), Array.ConvertAll(modals, On));
            }
            // Version 2.0 is a new major, so macOS gets the mandatory modal.
            Check(RuntimePlatform.OSXPlayer, "2.0", 1);
            // On Windows the second pair is used: a minor bump gives index 2, a major bump index
            // 3.
            Check(RuntimePlatform.WindowsPlayer, "1.1", 2);
            Check(RuntimePlatform.WindowsPlayer, "2.0", 3);
            // On Android, version 1.0 opens no modal.
            Check(RuntimePlatform.Android, "1.0", -1);
            Check(RuntimePlatform.LinuxPlayer, "1.1", 0);
            // After IgnoreUpdate the same 1.1 stays silent, but 1.2 opens again.
            m.IgnoreUpdate();
            Check(RuntimePlatform.LinuxPlayer, "1.1", -1);
            Check(RuntimePlatform.LinuxPlayer, "1.2", 0);
            // Rewriting ignoredDate to a minute in the past makes 1.1 open again.
            PlayerPrefs.SetString("ignoredDate", DateTime.Now.AddMinutes(-1).ToString());
            Check(RuntimePlatform.LinuxPlayer, "1.1", 0);

            // Android and WebGL each record one link. Windows records none and requests quitting
            // instead.
            foreach (var platform in new[] { RuntimePlatform.Android, RuntimePlatform.WebGLPlayer, RuntimePlatform.WindowsPlayer })
            {
                Application.platform = platform;
                UpdateManager.UpdateApp();
            }
            Assert.Equal(new[] { "https://play.google.com/store/apps/details?id=ma.fenvivo.pxjr", "https://app-site.example/app" }, Engine.OpenedUrls);
            Assert.True(Engine.QuitRequested);

            // The three modifiers stay in KeysHeld until the test ends, so the R press below also
            // counts as a hotkey.
            Input.KeysHeld.UnionWith(new[] { KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.LeftAlt });
            Input.Press(KeyCode.V);
            // One frame lets the hotkey handler see the press.
            Engine.Frame();
            Assert.True(On(m.currentVersionModal));
            GameManager.Instance.LoadScene("HomeScene");
            Until("HomeScene");
            // A sentinel file and saved prefs are put in place, so the reset below has something
            // to erase.
            File.WriteAllText(PlayerDataUtility.GetSentinelPath(), "");
            PlayerPrefs.Save();
            Input.Press(KeyCode.R);
            Until("LoginScene");
            // The reset hotkey returns to LoginScene and removes both the ignored version and the
            // sentinel file.
            Assert.False(PlayerPrefs.HasKey("ignoredVersion") || File.Exists(PlayerDataUtility.GetSentinelPath()));
        }
    }
}
