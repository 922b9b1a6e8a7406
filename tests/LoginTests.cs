/*
 * Tests the login screen, how the session is stored, token refresh and log out against World's
 * fake server. AddLoginScene registers a builder for the login screen. LoginWorld boots it with a
 * chosen token lifetime and runs one frame so Start has run. LogIn fills the known account and
 * submits until HomeScene loads. Assertions read stored values under the shared PlayerPrefs prefix
 * and the text of the notification banner.
 */
using System.Collections.Generic;
using System.Threading;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    // J1 (a scene that needs a login, token refused), J2 log in, J3 session refresh and log out.
    public class LoginTests
    {
        /// <summary>
        /// Prefix of every session key in PlayerPrefs.
        /// </summary>
        private const string Key = "lormelin_pxjr_global_";
        /// <summary>
        /// The account the fake server accepts.
        /// </summary>
        private const string Email = "lea.martin@example.org", Password = "Lea-2024";
        /// <summary>
        /// Two distinct sprites, so the show/hide state can be told by identity.
        /// </summary>
        private static readonly Sprite ShowSprite = NewSprite(), HideSprite = NewSprite();

        private static Sprite NewSprite() => Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);

        /// <summary>LoginScene as its scene file holds it: Login with its fields, sprites and buttons, and a LoginChecker.</summary>
        private static void AddLoginScene() => Engine.SceneBuilders["LoginScene"] = () =>
        {
            var root = new GameObject("Canvas");
            var login = root.AddComponent<Login>();
            login.loginInput = Field(root, "Login");
            login.passwordInput = Field(root, "Password");
            // The field starts masked, so its text component shows asterisks.
            login.passwordInput.inputType = TMP_InputField.InputType.Password;
            login.showPasswordBtn = BootScene.Child(root, "ShowPassword").AddComponent<Image>();
            login.showPasswordImage = ShowSprite;
            login.hidePasswordImage = HideSprite;
            login.qrCodeBtn = BootScene.Child(root, "QrCode");
            login.quitBtn = BootScene.Child(root, "Quit");
            login.character = BootScene.Child(root, "Character").AddComponent<Image>();
            login.characterSprites = new[] { NewSprite() };
            new GameObject("LoginChecker").AddComponent<LoginChecker>();
        };

        /// <summary>
        /// The field gets a text component so tests can read what is rendered, masked or not.
        /// </summary>
        private static TMP_InputField Field(GameObject parent, string name)
        {
            var field = BootScene.Child(parent, name).AddComponent<TMP_InputField>();
            field.textComponent = BootScene.Child(field.gameObject, "Text").AddComponent<TextMeshProUGUI>();
            return field;
        }

        /// <summary>
        /// tokenLifetime, in seconds, goes to the fake server; a lifetime of 0 makes every issued
        /// token already expired.
        /// </summary>
        private static World LoginWorld(double tokenLifetime = 3600)
        {
            var world = new World(tokenLifetime: tokenLifetime);
            AddLoginScene();
            world.Boot("LoginScene");
            Engine.Frame(); // the scene's Start calls
            return world;
        }

        private static void LogIn()
        {
            var login = Object.FindAnyObjectByType<Login>();
            login.loginInput.text = Email;
            login.passwordInput.text = Password;
            login.LoginSubmit();
            Assert.True(World.RunUntilScene("HomeScene"));
        }

        /// <summary>
        /// The text of the last notification shown.
        /// </summary>
        private static string Note() =>
            GameObject.Find("Notification_LeanPulse").transform.Find("Panel/NotificationText").GetComponent<Text>().text;

        /// <summary>
        /// The key name is the failure message, so a leftover key is named.
        /// </summary>
        private static void AssertAuthCleared()
        {
            foreach (var key in new[] { "token", "email", "password", "name", "grade" })
                Assert.False(PlayerPrefs.HasKey(Key + key), key);
        }

        private static LormelinApi Api => GameManager.Instance.lormelinApi;
        /// <summary>
        /// A new object on each read, so each post gets its own JSON.
        /// </summary>
        private static JSONObject BotTime => new() { ["mission"] = 302, ["time"] = 40 };

        [Fact] // J1
        public void SceneThatNeedsALoginLogsOutOnARefusedToken()
        {
            using var world = LoginWorld();
            // HomeScene holds only a checker that demands a session.
            Engine.SceneBuilders["HomeScene"] = () =>
                new GameObject("LoginChecker").AddComponent<LoginChecker>().shouldBeLoggedIn = true;
            // The server refuses this token.
            PlayerPrefs.SetString(Key + "token", "refused");
            PlayerPrefs.SetString(Key + "name", "Léa");
            GameManager.Instance.LoadHome();
            Assert.True(World.RunUntilScene("HomeScene"));
            // HomeScene loads first, then its checker sends the app back to LoginScene.
            Assert.True(World.RunUntilScene("LoginScene"));
            AssertAuthCleared();
        }

        [Fact] // J2
        public void StudentTypesCredentialsAndEntersHomeWithSessionStored()
        {
            using var world = LoginWorld();
            var login = Object.FindAnyObjectByType<Login>();
            // The password is reached by pressing Tab and submitted with Return, as a user would.
            login.loginInput.Select();
            Input.inputString = Email;
            Engine.Frame();
            Input.Press(KeyCode.Tab);
            Engine.Frame();
            Input.inputString = Password;
            Engine.Frame();
            // The 8-character password is shown as 8 asterisks.
            Assert.Equal("********", login.passwordInput.textComponent.text);
            Input.Press(KeyCode.Return);
            Assert.True(World.RunUntilScene("HomeScene"));

            // The token is 48 lowercase hex characters.
            Assert.Matches("^[0-9a-f]{48}$", PlayerPrefs.GetString(Key + "token"));
            // The grade is stored as the string "3" and also as the int active grade.
            Assert.Equal("3", PlayerPrefs.GetString(Key + "grade"));
            Assert.Equal(3, PlayerPrefs.GetInt(Key + "activeGrade"));
            Assert.Equal("student", PlayerPrefs.GetString(Key + "role"));
            Assert.Equal("Léa", PlayerPrefs.GetString(Key + "name"));
            Assert.Equal("https://app.example/files/avatar.png", PlayerPrefs.GetString(Key + "avatar"));
            string email = PlayerPrefs.GetString(Key + "email"), password = PlayerPrefs.GetString(Key + "password");
            // The stored email is encrypted, not kept in plain text, and decrypts back to the
            // typed value.
            Assert.DoesNotContain("lea", email);
            Assert.Equal(Email, AuthCrypto.Decrypt(email));
            Assert.Equal(Password, AuthCrypto.Decrypt(password));
        }

        [Fact]
        public void LoginRefusesEmptyFieldWrongPasswordAndNoServer()
        {
            using var world = LoginWorld();
            var login = Object.FindAnyObjectByType<Login>();
            // No request for an empty field: a refused one would clear the stored token.
            PlayerPrefs.SetString(Key + "token", "kept");
            login.loginInput.text = Email;
            login.LoginSubmit();
            Engine.Run(1);
            // The fill-all message appears, and the stored token is untouched.
            Assert.Equal("Merci de remplir tous les champs.", Note());
            Assert.Equal("kept", PlayerPrefs.GetString(Key + "token"));

            login.passwordInput.text = "Lea-2023";
            login.LoginSubmit();
            Engine.Run(1);
            Assert.Equal("Identifiant ou mot de passe incorrect.", Note());
            // A refused login removes the stored token.
            Assert.False(PlayerPrefs.HasKey(Key + "token"));

            // With the server gone, the connection error shows and the scene stays put.
            world.Server.Dispose();
            login.passwordInput.text = Password;
            login.LoginSubmit();
            Engine.Run(1);
            Assert.Equal("Erreur de connexion. Vérifie ta connexion internet.", Note());
            Assert.Equal("LoginScene", World.Scene);
        }

        [Fact]
        public void ShowPasswordTogglesAndOfflineBotOpens()
        {
            using var world = LoginWorld();
            var login = Object.FindAnyObjectByType<Login>();
            login.passwordInput.text = Password;
            // The first call unmasks the text and shows the hide sprite. The second call masks it
            // again.
            login.ShowPassword();
            Assert.Equal((TMP_InputField.InputType.Standard, HideSprite, Password),
                (login.passwordInput.inputType, login.showPasswordBtn.sprite, login.passwordInput.textComponent.text));
            login.ShowPassword();
            Assert.Equal((TMP_InputField.InputType.Password, ShowSprite, "********"),
                (login.passwordInput.inputType, login.showPasswordBtn.sprite, login.passwordInput.textComponent.text));
            login.LoadPxBotJrOffline();
            Assert.True(World.RunUntilScene("PxBotJrOfflineScene"));
        }

        [Fact] // J3
        public void ExpiredTokenIsRefreshedAndTheGetAndPostRetried()
        {
            // Tokens live one second.
            using var world = LoginWorld(tokenLifetime: 1);
            LogIn();
            string expired = PlayerPrefs.GetString(Key + "token");
            // Real time has to pass, not engine time, for the token to expire.
            Thread.Sleep(1100);
            var got = new List<JSONNode>();
            bool? posted = null;
            Api.StartCoroutine(Api.GetData("profile", got.Add, showErrors: false));
            Api.StartCoroutine(Api.PostData("bot/response", ok => posted = ok, data: BotTime));
            Engine.Run(3);
            // Both requests succeed after the refresh, with a new token and still at home.
            Assert.Equal("Léa", (string)Assert.Single(got)["firstName"]);
            Assert.True(posted);
            Assert.NotEqual(expired, PlayerPrefs.GetString(Key + "token"));
            Assert.Equal("HomeScene", World.Scene);
        }

        [Fact] // J3
        public void RefusedTokenAndMenuLogOutReturnToLoginWithAuthCleared()
        {
            using var world = LoginWorld();
            LogIn();
            // The server does not know this token.
            PlayerPrefs.SetString(Key + "token", "unknown");
            bool? posted = null;
            Api.StartCoroutine(Api.PostData("bot/response", ok => posted = ok, data: BotTime));
            Assert.True(World.RunUntilScene("LoginScene"));
            // The post reports failure, and the session is cleared.
            Assert.False(posted);
            AssertAuthCleared();

            // The menu bar (its points, grade and avatar are J8's).
            Engine.SceneBuilders["HomeScene"] = () =>
            {
                var menu = new GameObject("XtraMenu").AddComponent<XtraMenuScript>();
                // The points display is skipped.
                menu.ignorePix = true;
                menu.qrCodeBtn = BootScene.Child(menu.gameObject, "QrCode");
            };
            LogIn();
            Object.FindAnyObjectByType<XtraMenuScript>().LogOut();
            Assert.True(World.RunUntilScene("LoginScene"));
            AssertAuthCleared();
        }

        [Fact]
        public void RefreshThatCannotRenewTheSessionLogsOut()
        {
            using var world = LoginWorld(tokenLifetime: 0);
            var log = new List<string>();
            Application.logMessageReceived += (text, _, _) => log.Add(text);
            // The real device id is restored in finally, even if LogIn fails.
            string device = SystemInfo.deviceUniqueIdentifier;
            // Credentials encrypted on another device do not decrypt here.
            SystemInfo.deviceUniqueIdentifier = "another-device";
            try { LogIn(); }
            finally { SystemInfo.deviceUniqueIdentifier = device; }
            // With expired tokens the request needs a refresh. Its credentials fail to decrypt
            // under the real id, so the app logs out and logs why.
            Api.StartCoroutine(Api.GetData("profile", _ => { }, showErrors: false));
            Assert.True(World.RunUntilScene("LoginScene"));
            Assert.Contains("Logged out: RefreshToken - Missing decrypted credentials", log);

            // Every new token is already expired: the retries stop at their limit.
            LogIn();
            var got = new List<JSONNode>();
            Api.StartCoroutine(Api.GetData("profile", got.Add, showErrors: false));
            Assert.True(World.RunUntilScene("LoginScene"));
            Assert.Contains("Logged out: GetData - Maximum retry attempts exceeded", log);
            // The callback still gets exactly one answer, the server's error.
            Assert.Equal("token expired", (string)Assert.Single(got)["error"]);
        }
    }
}
