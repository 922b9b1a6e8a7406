/*
 * Tests for sign-up, QR sign-up, deep links and QR video scanning. Each scene is built by a
 * registered builder that creates GameObjects and sets the readers' private fields by reflection.
 * QR cards are made with ZXing.Net's writer and saved as greyscale PNG files by a small encoder at
 * the end. Pointing WebCamTexture.ImagePath at such a file makes the camera in the scene return
 * that image, which lets the readers decode it. State passes between steps through PlayerPrefs
 * keys that share the prefix P.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using QR;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZXing;
using ZXing.Common;
using Object = UnityEngine.Object;
using static BootScene;

namespace Tests
{
    // J4 sign-up, J5 QR sign-up and deep links, J6 QR video.
    public class SignUpQrTests
    {
        /// <summary>
        /// Link is the prefix that sign-up and video codes must carry. ArLink is the prefix that
        /// ActivitiesQrCodeReader accepts; that reader rejects Link.
        /// </summary>
        private const string P = "lormelin_pxjr_global_", Link = "https://learning-app.example/short/", ArLink = "https://app.example/short/";

        [Fact]
        public void SignUpCreatesUserShowsCredentialsThenLogsIn()
        {
            using var world = new World();
            PlayerPrefs.SetString(P + "GradeId", "3"); // as the QR sign-up stores them
            PlayerPrefs.SetString(P + "GradeName", "CE2");
            var s = OpenSignUp(world);
            TMP_Dropdown cities = s.cities.GetComponent<TMP_Dropdown>(), schools = s.schools.GetComponent<TMP_Dropdown>();
            // Index 0 of each dropdown is a placeholder, not a choice.
            Assert.Equal(new[] { "Choisir une ville", "Lyon", "Nantes", "Lille" }, cities.options.Select(o => o.text));
            // The school list stays disabled until a city is picked.
            Assert.False(schools.interactable);
            // Nothing in the built scene wires the dropdown event to this handler, so the test
            // calls it by hand after each change.
            cities.value = 1; s.UpdateCities();
            Assert.Equal(new[] { "Choisir une école", "École Jean Moulin", "École Victor Hugo" }, schools.options.Select(o => o.text));
            Assert.True(schools.interactable);
            schools.value = 2; s.UpdateSchools();
            s.NextPage();
            // The grade field is filled from the stored GradeName.
            Assert.Equal("CE2", s.grade.GetComponent<TMP_InputField>().text);
            Type(s.fName, "Zoé");
            Type(s.lName, "Petit");
            s.SubmitSignUp();
            var info = s.infoText.GetComponent<TextMeshProUGUI>();
            Assert.True(Engine.RunUntil(() => info.text != "", 1f));
            Assert.True(s.infoPage.activeSelf);
            // The identifier is the typed names, lower-cased with the accent dropped and digits
            // appended; the password is eight word characters.
            Assert.Matches(@"^Ton identifiant : zoe\.petit\d+\nTon mot de passe : \w{8}$", info.text);
            // The stored password is encrypted, and decrypting it gives the password shown.
            Assert.EndsWith(" : " + AuthCrypto.Decrypt(PlayerPrefs.GetString(P + "password")), info.text);
            s.ToLoginScene();
            Assert.True(World.RunUntilScene("HomeScene"));
            // After login the grade is stored from GradeId.
            Assert.Equal("3", PlayerPrefs.GetString(P + "grade"));
        }

        [Fact]
        public void SignUpWarnsOnMissingFieldsAndReportsServerRefusal()
        {
            using var world = new World();
            PlayerPrefs.SetString(P + "GradeId", "9"); // a grade the server does not know
            var s = OpenSignUp(world);
            s.NextPage();
            Assert.Equal("Choisis ta ville.", NotificationText());
            TMP_Dropdown cities = s.cities.GetComponent<TMP_Dropdown>(), schools = s.schools.GetComponent<TMP_Dropdown>();
            // A city and a school, then the city's placeholder (index 0): no city is chosen.
            cities.value = 2; s.UpdateCities();
            schools.value = 1; s.UpdateSchools();
            // Going back to the placeholder clears the city chosen earlier.
            cities.value = 0; s.UpdateCities();
            s.NextPage();
            // With no city, NextPage stays on the first page.
            Assert.False(s.nextPage.activeSelf);
            cities.value = 2; s.UpdateCities();
            s.NextPage();
            Assert.Equal("Choisis ton école.", NotificationText());
            // A school, then its placeholder again: no school is chosen.
            foreach (var pick in new[] { 1, 0 }) { schools.value = pick; s.UpdateSchools(); }
            s.NextPage();
            Assert.False(s.nextPage.activeSelf);
            schools.value = 1; s.UpdateSchools();
            s.NextPage();
            Assert.True(s.nextPage.activeSelf);
            s.SubmitSignUp();
            Assert.Equal("Saisis ton prénom.", NotificationText());
            Type(s.fName, "Zoé");
            s.SubmitSignUp();
            Assert.Equal("Saisis ton nom.", NotificationText());
            // The server refuses the unknown grade: the sign-up error, no credentials stored.
            Type(s.lName, "Petit");
            s.SubmitSignUp();
            // One frame lets the server's refusal arrive.
            Engine.Frame();
            Assert.Equal("L'inscription a échoué. Réessaie.", NotificationText());
            Assert.False(s.infoPage.activeSelf);
            // No email is stored, so no credentials were kept.
            Assert.False(PlayerPrefs.HasKey(P + "email"));
        }

        [Fact]
        public void DeepLinkedSignUpCodeStoresGradeAndOpensSignUp()
        {
            using var world = new World();
            // Setting the URL before boot makes it the launch link.
            Application.absoluteURL = Link + "cplyon"; // launched with a link
            Engine.SceneBuilders["QrScene"] = () => QrScene<AndroidCodeReaderSignup>();
            // With no token, MainRouter's check (same first frame) sends the app on to LoginScene; the link waits.
            world.Boot("LoginScene");
            // The link is only stored at first.
            Assert.Equal(Link + "cplyon", PlayerPrefs.GetString(P + "tmpCode"));
            GameManager.Instance.LoadScene("QrScene"); // Login.ToQrScene: the stored code is verified, no camera
            Assert.True(World.RunUntilScene("SignUpScene"));
            // The cplyon code stores grade 1 as CP.
            Assert.Equal(("1", "CP"), Grade());
            // The stored code is consumed once it is checked.
            Assert.False(PlayerPrefs.HasKey(P + "tmpCode"));

            // A link that arrives while the app runs opens QrScene, which then moves on to
            // sign-up.
            Engine.DeepLink(Link + "ce2lyon"); // while running
            Assert.True(World.RunUntilScene("QrScene"));
            Assert.True(World.RunUntilScene("SignUpScene"));
            Assert.Equal(("3", "CE2"), Grade());

            // A stored link of another site: red, then the camera reads the card shown.
            WebCamTexture.ImagePath = QrPng(world, Link + "cplyon");
            Engine.DeepLink("https://elsewhere.example/short/ce2lyon");
            Assert.True(World.RunUntilScene("QrScene"));
            // Three seconds allow for the rejection pause plus the read.
            Assert.True(World.RunUntilScene("SignUpScene", 3));
            Assert.Equal(("1", "CP"), Grade());
        }

        [Fact]
        public void SignUpCameraRejectsForeignCodeForTwoSecondsThenReadsCode()
        {
            using var world = new World();
            world.Boot("LoginScene");
            Engine.SceneBuilders["QrScene"] = () => QrScene<AndroidCodeReaderSignup>();
            // A blank frame lets the feed get sized before any code is shown.
            WebCamTexture.ImagePath = WhitePng(world);
            GameManager.Instance.LoadScene("QrScene"); // Login.ToQrScene
            Engine.Run(0.1f);
            AssertFeedSizedFromTheFirstFrame();
            WebCamTexture.ImagePath = QrPng(world, "https://elsewhere.example/short/ce2lyon");
            Engine.Run(0.1f);
            // A foreign code is reported.
            Assert.Equal("Ce QR code n'est pas valide.", NotificationText());
            var zone = GameObject.Find("QrZone2").GetComponent<Image>();
            // Zone 2 turns red; only the RGB channels are checked.
            Assert.Equal((1f, 0f, 0f), (zone.color.r, zone.color.g, zone.color.b));
            WebCamTexture.ImagePath = QrPng(world, Link + "ce2lyon");
            // A valid code is already visible, but the rejection holds the scene for about two
            // seconds.
            Engine.Run(1.9f);
            Assert.Equal("QrScene", World.Scene);
            // By 2.4 seconds in total, sign-up has opened.
            Assert.True(World.RunUntilScene("SignUpScene", 0.5f));
            Assert.Equal(("3", "CE2"), Grade());
        }

        [Fact]
        public void VideoQrOpensVideoSceneWithItsUrl()
        {
            using var world = LoggedIn();
            Engine.SceneBuilders["ActivitiesQrScene"] = () => QrScene<AndroidCodeReader>();
            WebCamTexture.ImagePath = WhitePng(world);
            GameManager.Instance.LoadScene("ActivitiesQrScene");
            Engine.Run(0.1f);
            AssertFeedSizedFromTheFirstFrame();
            WebCamTexture.ImagePath = QrPng(world, Link + "vid102");
            Assert.True(World.RunUntilScene("VideoScene"));
            Assert.Equal("https://app.example/files/videos/sensors.mp4", PlayerPrefs.GetString(P + "videoURL"));
            // The -1 default makes the assertion fail if the key is missing; the video opens with
            // quiz 0.
            Assert.Equal(0, PlayerPrefs.GetInt(P + "loadQuiz", -1));
        }

        [Fact]
        public void ActivitiesScanReportsNoCodeWrongPrefixOrOpensVideo()
        {
            using var world = LoggedIn();
            WebCamTexture.ImagePath = WhitePng(world);
            Engine.SceneBuilders["ActivitiesQrScene"] = () =>
            {
                var root = new GameObject("QrReader");
                var reader = root.AddComponent<ActivitiesQrCodeReader>();
                SetField(reader, "rawImageBg", Child(root, "Feed").AddComponent<RawImage>());
                SetField(reader, "aspectRatioFitter", root.AddComponent<AspectRatioFitter>());
                SetField(reader, "outputParent", Child(root, "Output").AddComponent<Image>());
                SetField(reader, "textOutput", Child(root, "QrText").AddComponent<TextMeshProUGUI>());
                SetField(reader, "scanZone", Child(root, "ScanZone").transform);
            };
            GameManager.Instance.LoadScene("ActivitiesQrScene"); // XtraMenuScript.LoadAr
            World.RunUntilScene("ActivitiesQrScene");
            Engine.Run(0.1f); // the camera's first frame
            var r = Object.FindAnyObjectByType<ActivitiesQrCodeReader>();
            var text = GameObject.Find("QrText").GetComponent<TextMeshProUGUI>();
            // The reader puts the camera texture on the Feed image.
            var camera = Assert.IsType<WebCamTexture>(GameObject.Find("Feed").GetComponent<RawImage>().texture);
            // The ratio 64/48 comes from the blank frame.
            Assert.Equal(64f / 48f, r.GetComponent<AspectRatioFitter>().aspectRatio, 3);
            r.OnScanButtonClicked();
            // A scan with no code shows the message and enables the output panel.
            Assert.Equal(("Aucun code QR trouvé.", true), (text.text, GameObject.Find("Output").GetComponent<Image>().enabled));
            WebCamTexture.ImagePath = QrPng(world, Link + "vid101");
            r.OnScanButtonClicked();
            // Link is the wrong prefix for this reader.
            Assert.Equal("Code QR invalide.", text.text);
            WebCamTexture.ImagePath = QrPng(world, ArLink + "vid101");
            r.OnScanButtonClicked();
            Assert.True(World.RunUntilScene("VideoScene"));
            Assert.Equal("https://app.example/files/videos/robot-intro.mp4", PlayerPrefs.GetString(P + "videoURL"));
            Assert.False(camera.isPlaying); // released with the reader
        }

        // ---- scenes ----

        private static SignUp OpenSignUp(World world)
        {
            world.Boot("LoginScene");
            // The page objects are public fields, while the three input fields are private and sit
            // under NextPage.
            Engine.SceneBuilders["SignUpScene"] = () =>
            {
                var root = new GameObject("SignUp");
                var s = root.AddComponent<SignUp>();
                s.cities = Dropdown(root, "Cities");
                s.schools = Dropdown(root, "Schools");
                s.group = Dropdown(root, "Group", "1", "2", "3");
                s.firstPage = Child(root, "FirstPage");
                s.nextPage = Child(root, "NextPage");
                s.infoPage = Child(root, "InfoPage");
                s.infoText = Child(s.infoPage, "InfoText").AddComponent<TextMeshProUGUI>().gameObject;
                foreach (var f in new[] { "fName", "lName", "grade" })
                    SetField(s, f, Child(s.nextPage, f).AddComponent<TMP_InputField>().gameObject);
            };
            GameManager.Instance.LoadScene("SignUpScene");
            Assert.True(World.RunUntilScene("SignUpScene"));
            // A short run lets the scene fetch its city list.
            Engine.Run(0.1f);
            return Object.FindAnyObjectByType<SignUp>();
        }

        private static GameObject Dropdown(GameObject parent, string name, params string[] options)
        {
            var go = Child(parent, name);
            // Cities and Schools start empty and are filled by SignUp; Group gets the options 1 to
            // 3.
            go.AddComponent<TMP_Dropdown>().options.AddRange(options.Select(o => new TMP_Dropdown.OptionData(o)));
            Child(go, "Label").AddComponent<TextMeshProUGUI>();
            return go;
        }

        private static void QrScene<T>() where T : MonoBehaviour
        {
            var canvas = new GameObject("Canvas");
            var reader = canvas.AddComponent<T>();
            SetField(reader, "cameraFeed", Child(Child(canvas, "Camera"), "Feed").AddComponent<RawImage>());
            foreach (var zone in new[] { "qrZone1", "qrZone2" })
            {
                // For example, "qrZone1"[1..] gives "rZone1", so the object is named QrZone1, the
                // name tests find by.
                var image = Child(canvas, "Q" + zone[1..]).AddComponent<Image>();
                // Each zone also gets a UIAnimationPlayer.
                image.gameObject.AddComponent<AnimationPackage.UIAnimationPlayer>();
                SetField(reader, zone, image);
            }
        }

        private static World LoggedIn()
        {
            var world = new World();
            world.Boot("LoginScene");
            var login = new SimpleJSON.JSONObject { ["email"] = "lea.martin@example.org", ["password"] = "Lea-2024" };
            // The callback stores the token returned for these credentials.
            GameManager.Instance.lormelinApi.StartCoroutine(LormelinApi.PostSignUpLogin(
                data => PlayerPrefs.SetString(P + "token", data["token"]), login, true));
            // One frame lets the coroutine finish.
            Engine.Frame();
            PlayerPrefs.Save();
            // Saving and Setup run before MainMenuScene boots, so that boot starts logged in.
            Setup();
            world.Boot("MainMenuScene");
            return world;
        }

        private static (string, string) Grade() => (PlayerPrefs.GetString(P + "GradeId"), PlayerPrefs.GetString(P + "GradeName"));

        private static void Type(GameObject field, string text) => field.GetComponent<TMP_InputField>().text = text;

        /// <summary>
        /// The notification text is found by object name and path.
        /// </summary>
        private static string NotificationText() =>
            GameObject.Find("Notification_LeanPulse").transform.Find("Panel/NotificationText").GetComponent<Text>().text;

        // ---- QR images: ZXing.Net's writer, saved as an 8-bit grey PNG ----

        private static string QrPng(World world, string text)
        {
            var qr = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 160, Height = 160 } }.Write(text);
            // The writer's pixels take four bytes each. The code is black and white, so the first
            // byte of each pixel serves as the grey value.
            return SavePng(world, qr.Width, qr.Height, qr.Pixels.Where((_, i) => i % 4 == 0).ToArray());
        }

        // A blank 64x48 camera frame; the reader's feed, in its 100-high parent, is then 133.3 wide.
        private static string WhitePng(World world) => SavePng(world, 64, 48, Enumerable.Repeat((byte)255, 64 * 48).ToArray());

        private static void AssertFeedSizedFromTheFirstFrame() =>
            Assert.Equal(100 * 64f / 48f, GameObject.Find("Feed").GetComponent<RectTransform>().sizeDelta.x, 3);

        private static string SavePng(World world, int w, int h, byte[] grey)
        {
            var raw = new MemoryStream();
            // Each row gets a leading filter byte of 0, meaning no filtering, and its w grey
            // bytes. A 64x48 frame gives 48 * 65 = 3120 bytes before compression. The stream is
            // left open so it can be read after the compressor closes.
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                for (int y = 0; y < h; y++) { z.WriteByte(0); z.Write(grey, y * w, w); }
            var path = Path.Combine(world.DataPath, Guid.NewGuid() + ".png");
            // After the PNG signature, IHDR holds width, height, bit depth 8, colour type 0 for
            // greyscale, and default compression, filter and interlace.
            File.WriteAllBytes(path, [137, 80, 78, 71, 13, 10, 26, 10, .. Chunk("IHDR", [.. Be(w), .. Be(h), 8, 0, 0, 0, 0]),
                .. Chunk("IDAT", raw.ToArray()), .. Chunk("IEND", [])]);
            return path;
        }

        private static byte[] Chunk(string type, byte[] data)
        {
            // The chunk type and its data are concatenated, since the CRC covers both.
            byte[] body = [.. type.Select(c => (byte)c), .. data];
            uint crc = ~0u;
            foreach (var b in body)
                for (int k = 0, c = b; k < 8; k++, c >>= 1) crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)((crc ^ (uint)c) & 1));
            // The chunk is laid out as data length, then type and data, then the complemented CRC.
            return [.. Be(data.Length), .. body, .. Be((int)~crc)];
        }

        /// <summary>
        /// This writes v big-endian; for example 160 becomes 0, 0, 0, 160.
        /// </summary>
        private static byte[] Be(int v) => [(byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v];
    }
}
