/*
 * Tests the locale picker on the login screen, the LocalizationHelper lookups, the
 * LocalizationExample component, notifications and the loading overlay. Each test boots a World
 * without a server and starts in French, locale index 1. LoginSceneWithSelector builds the flags,
 * the selector and a localized label, and keeps them in static fields that the assertions read
 * after boot. Async lookups and locale switches only complete after a frame, so tests step the
 * engine before asserting.
 */
using System.Collections.Generic;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // J12: LocaleSelector, LocalizationHelper, LocalizationExample. J29: Notification, LoadingScript.
    public class LocalizationTests
    {
        /// <summary>
        /// Stores the index of the selected locale: 0 is en-GB and 1 is fr-FR.
        /// </summary>
        private const string LocaleKey = GameUtility.PlayerPrefKeySettings + "locale";

        // LoginScene as the scene file holds it: the flag buttons (en-GB, fr-FR) with their LocaleSelector, and a localized label.
        private static LocaleSelector _selector;
        private static Image[] _flags;
        private static TextMeshProUGUI _label;

        private static void LoginSceneWithSelector()
        {
            var languages = new GameObject("Languages");
            // The flag order must match the locale indices: the English flag at 0, the French flag
            // at 1.
            _flags = new[] { BootScene.Child(languages, "Flag_EN").AddComponent<Image>(), BootScene.Child(languages, "Flag_FR").AddComponent<Image>() };
            _selector = languages.AddComponent<LocaleSelector>();
            BootScene.SetField(_selector, "localButtons", new[] { _flags[0].transform, _flags[1].transform });
            var login = new GameObject("LoginButtonText");
            login.SetActive(false); // its reference is set before it is enabled, as when the scene loads
            _label = login.AddComponent<TextMeshProUGUI>();
            // The string reference points at key auth_login in the Auth table.
            BootScene.SetField(login.AddComponent<LocalizeStringEvent>(), "m_StringReference", new LocalizedString("Auth", "auth_login"));
            login.SetActive(true);
        }

        private static World BootLogin()
        {
            // No server is needed: only local tables and UI are used.
            var world = new World(server: false);
            Engine.SceneBuilders["LoginScene"] = LoginSceneWithSelector;
            world.Boot("LoginScene");
            Engine.Run(0.2f); // Start, then the localization initialization completes
            return world;
        }

        private static string Code => LocalizationSettings.SelectedLocale.Identifier.Code;

        [Fact]
        public void LocaleSelectorAppliesSavedLocaleAndSwitchesOnClick()
        {
            using var world = BootLogin();
            // The saved index 1 selects French. The selected flag is fully opaque and the other is
            // dimmed to alpha 0.5.
            Assert.Equal(("fr-FR", 1, "Se connecter"), (Code, PlayerPrefs.GetInt(LocaleKey, -1), _label.text));
            Assert.Equal((0.5f, 1f), (_flags[0].color.a, _flags[1].color.a));

            _selector.ChangeLocale(0); // click on the English flag
            // One frame completes the switch, the saved index and the label.
            Engine.Frame();
            Assert.Equal(("en-GB", 0, "Log in"), (Code, PlayerPrefs.GetInt(LocaleKey, -1), _label.text));
            Assert.Equal((1f, 0.5f), (_flags[0].color.a, _flags[1].color.a));
        }

        [Fact]
        public void LocaleSelectorResetsIndexPastTheEndAndDropsCallsDuringASwitch()
        {
            using var world = new World(server: false);
            // Index 7 is past both locales. It is expected to be reset to 1, French.
            PlayerPrefs.SetInt(LocaleKey, 7);
            Engine.SceneBuilders["LoginScene"] = LoginSceneWithSelector;
            world.Boot("LoginScene");
            Engine.Frame(); // Start: the switch waits for the localization initialization
            // This click comes while the start-up switch is still pending and is dropped: the
            // locale stays French.
            _selector.ChangeLocale(0);
            Engine.Run(0.2f);
            Assert.Equal(("fr-FR", 1), (Code, PlayerPrefs.GetInt(LocaleKey, -1)));
        }

        [Fact]
        public void LocalizationHelperLooksUpInTheSelectedLanguage()
        {
            using var world = new World(server: false);
            world.Boot();
            // GetStringSync answers at once. The language code is two letters, while
            // GetCurrentLocaleCode gives the full "fr-FR".
            Assert.Equal(("Bienvenue !", "fr"), (LocalizationHelper.GetStringSync("UI", "welcome"), LocalizationHelper.GetCurrentLanguageCode()));
            LocalizationHelper.ChangeLocale("en-GB");
            string welcome = null, hi = null;
            LocalizationHelper.GetStringAsync("UI", "welcome", s => welcome = s);
            LocalizationHelper.GetFormattedStringAsync("UI", "hi_with_name", s => hi = s, "Léa");
            // Async callbacks do not run before the next frame.
            Assert.Null(welcome);
            Engine.Frame();
            Assert.Equal(("Welcome!", "Hi Léa!", "en"), (welcome, hi, LocalizationHelper.GetCurrentLanguageCode()));
        }

        [Fact]
        public void LocalizationHelperFallsBackOnMissingTextBadFormatAndUnknownLocale()
        {
            using var world = new World(server: false);
            world.Boot();
            // A missing key and a missing table both come back as the key in brackets.
            Assert.Equal("[nope]", LocalizationHelper.GetStringSync("UI", "nope"));
            Assert.Equal("[welcome]", LocalizationHelper.GetStringSync("Nope", "welcome"));
            string missing = null, unformatted = null;
            LocalizationHelper.GetStringAsync("Quiz", "nope", s => missing = s);
            LocalizationHelper.GetFormattedStringAsync("UI", "hi_with_name", s => unformatted = s); // no argument for {0}
            Engine.Frame();
            // Without an argument the placeholder text is returned unformatted.
            Assert.Equal(("[nope]", "Salut {0} !"), (missing, unformatted));

            // An unknown locale and an index past the last one are both ignored.
            LocalizationHelper.ChangeLocale("de-DE");
            LocalizationHelper.ChangeLocaleByIndex(2);
            Assert.Equal("fr-FR", LocalizationHelper.GetCurrentLocaleCode());
        }

        [Fact]
        public void LocalizationExampleFillsItsTextsAndTogglesLanguage()
        {
            using var world = new World(server: false);
            var log = new List<string>();
            LocalizationExample example = null;
            TextMeshProUGUI play = null, welcome = null;
            Engine.SceneBuilders["LoginScene"] = () =>
            {
                var go = new GameObject("LocalizationExample");
                example = go.AddComponent<LocalizationExample>();
                var button = BootScene.Child(go, "PlayButtonText");
                play = button.AddComponent<TextMeshProUGUI>();
                example.localizeStringEvent = button.AddComponent<LocalizeStringEvent>();
                example.programmaticText = welcome = BootScene.Child(go, "WelcomeText").AddComponent<TextMeshProUGUI>();
            };
            world.Boot("LoginScene");
            // Subscribing after boot but before running catches what the component logs when it
            // starts.
            Application.logMessageReceived += (text, _, _) => log.Add(text);
            Engine.Run(0.2f);
            Assert.Equal(("Jouer", "Bienvenue !"), (play.text, welcome.text));
            // The example logs the login label and a formatted score.
            Assert.Contains("Login button text: Se connecter", log);
            Assert.Contains("Score : 42", log);

            // Each toggle swaps between the two locales and refreshes both texts.
            example.ToggleLanguage();
            Engine.Frame();
            Assert.Equal(("en-GB", "Play", "Welcome!"), (Code, play.text, welcome.text));
            example.ToggleLanguage();
            Engine.Frame();
            Assert.Equal(("fr-FR", "Jouer", "Bienvenue !"), (Code, play.text, welcome.text));
        }

        [Fact]
        public void NotificationIsMadeFromPrefabColouredSizedAndPulsed()
        {
            using var world = new World(server: false);
            world.Boot();
            // A warning gets a yellow background with black text, and the given width with height
            // 60.
            Notification.Show(LocalizationHelper.GetStringSync("Messages", "msg_warn_select_city"), NotificationType.Warning, 750f);
            var pulse = GameObject.Find("Notification_LeanPulse");
            var panel = pulse.transform.Find("Panel");
            var text = panel.Find("NotificationText").GetComponent<Text>();
            var background = panel.Find("Background").GetComponent<Image>();
            Assert.Equal(("Choisis ta ville.", new Color(0.8f, 0.8f, 0.2f, 1f), Color.black), (text.text, background.color, text.color));
            Assert.Equal(new Vector2(750, 60), ((RectTransform)panel).sizeDelta);

            string pulsedWith = null;
            // The listener records the text at pulse time, which shows the text is set before the
            // pulse.
            pulse.GetComponent<LeanPulse>().OnPulse.AddListener(_ => pulsedWith = text.text);
            Notification.Show("Erreur de connexion", NotificationType.Error);
            // A second Show reuses the same notification object.
            Assert.Same(pulse, GameObject.Find("Notification_LeanPulse"));
            Assert.Equal(("Erreur de connexion", new Color(0.8f, 0.2f, 0.2f, 1f), Color.white), (pulsedWith, background.color, text.color));
            // Without a width argument the previous size is kept.
            Assert.Equal(new Vector2(750, 60), ((RectTransform)panel).sizeDelta);
        }

        /// <summary>
        /// Reads the overlay's visibility, text, text colour and whether Retry shows.
        /// </summary>
        private static (bool shown, string text, Color color, bool retry) Overlay()
        {
            var overlay = GameObject.Find("Settings_Help").transform.Find("Canvas/Loading_lormelin");
            var text = overlay.Find("Text").GetComponent<TextMeshProUGUI>();
            return (overlay.gameObject.activeSelf, text.text, text.color, overlay.Find("Retry").gameObject.activeSelf);
        }

        [Fact]
        public void LoadingOverlayShowsHidesErrorsAndTimesOut()
        {
            using var world = new World(server: false);
            world.Boot();
            // Without arguments the default French loading text is shown in white, without Retry.
            LoadingScript.Loading();
            Assert.Equal((true, "Chargement...", Color.white, false), Overlay());
            LoadingScript.StopLoading();
            Assert.False(Overlay().shown);
            LocalizationHelper.ChangeLocale("en-GB");
            // The error state turns the text red and shows Retry.
            LoadingScript.LoadingError();
            Assert.Equal((true, "Loading failed. Check your connection and try again.", Color.red, true), Overlay());

            // Passing a host starts the 30-second timeout, which at 30.1 seconds switches to the
            // error state.
            LoadingScript.Loading(LocalizationHelper.GetStringSync("Loading", "loading_page"), GameManager.Instance);
            Assert.Equal((true, "Loading page...", Color.white, false), Overlay());
            Engine.Run(30.1f);
            Assert.Equal((true, "Loading failed. Check your connection and try again.", Color.red, true), Overlay());
        }

        [Fact]
        public void LoadingTimeoutIsCancelledByStopAndRestartedByANewLoading()
        {
            using var world = new World(server: false);
            world.Boot();
            // StopLoading cancels the timeout, so the overlay stays hidden past 30 seconds.
            LoadingScript.Loading("", GameManager.Instance);
            LoadingScript.StopLoading();
            Engine.Run(31f);
            Assert.False(Overlay().shown);

            LoadingScript.Loading("", GameManager.Instance);
            Engine.Run(20f);
            // Loading again at 20 seconds restarts the timer. At 35 seconds, past the first
            // deadline, the overlay is still white. It turns red only 30.1 seconds after the
            // restart, at 50.1 seconds.
            LoadingScript.Loading("", GameManager.Instance);
            Engine.Run(15f);
            Assert.Equal((true, Color.white), (Overlay().shown, Overlay().color));
            Engine.Run(15.1f);
            Assert.Equal((true, Color.red), (Overlay().shown, Overlay().color));
        }
    }
}
