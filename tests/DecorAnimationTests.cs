/*
 * Exercises the on-screen keyboard, the UI animation player and its demo runner, the decor scripts
 * (clouds, loading spinner, mission card), the mobile log view and the dropdown sample. Each test
 * creates a world without a server and usually builds its objects inactive, fills fields with
 * SetField, and only then activates them, so enable-time code sees the finished setup. It then
 * advances simulated time with Engine.Run and checks transforms, alphas, texts or counts.
 */
using System.Linq;
using AnimationPackage;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BootScene;

namespace Tests
{
    // J26 keyboard, J27 UI animations, J28 decor.
    public class DecorAnimationTests
    {
        /// <summary>
        /// Objects start inactive so components and fields can be set before any enable-time code
        /// runs.
        /// </summary>
        private static GameObject Inactive(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        [Fact]
        public void KeyboardTypesIntoTheFocusedFieldAndSwapsPanels()
        {
            using var world = new World(server: false);
            // The three panels must exist as named children before activation, because key buttons
            // are created inside them from the prefab, each labelled through its Label Text.
            var root = Inactive("Keyboard");
            var keyboard = root.AddComponent<Keyboard>();
            foreach (var n in new[] { "nums_letters", "letters", "special" }) Child(root, n);
            keyboard.buttonPrefab = Engine.MakePrefab("Key", key =>
            {
                key.AddComponent<LeanButton>();
                Child(key, "Label").AddComponent<Text>();
            });
            keyboard.usernameInputField = new GameObject("User").AddComponent<TMP_InputField>();
            keyboard.passwordInputField = new GameObject("Pass").AddComponent<TMP_InputField>();
            root.SetActive(true);
            Engine.Frame();

            Transform letters = root.transform.Find("nums_letters"), special = root.transform.Find("special");
            // Activation fills the panels with 30, 6 and 19 keys, and the special panel starts
            // hidden.
            Assert.Equal(new[] { 30, 6, 19 }, new[] { letters.childCount, root.transform.Find("letters").childCount, special.childCount });
            Assert.False(special.gameObject.activeSelf);
            // Finds the key whose label equals the given text and invokes its click.
            void Press(Transform panel, string label) =>
                panel.Cast<Transform>().First(k => k.GetComponentInChildren<Text>().text == label).GetComponent<LeanButton>().OnClick.Invoke();

            // The username field has focus at first, and "A" is typed as "a". After the password
            // field is selected, Z, a space, a delete that removes the space, and 7 leave "z7".
            Press(letters, "A");
            keyboard.SelectPasswordInputField();
            Press(letters, "Z");
            keyboard.AddSpace();
            keyboard.Delete();
            Press(letters, "7");
            Assert.Equal("a", keyboard.usernameInputField.text);
            Assert.Equal("z7", keyboard.passwordInputField.text);

            // ToggleSpecial shows the special panel and hides the letters panel.
            keyboard.ToggleSpecial();
            Assert.True(special.gameObject.activeSelf);
            Assert.False(letters.gameObject.activeSelf);
            Press(special, "@");
            keyboard.SelectUsernameInputField();
            // Focus moves back to the username field, and Delete removes its single "a" without
            // touching the password.
            keyboard.Delete();
            Assert.Equal(("", "z7@"), (keyboard.usernameInputField.text, keyboard.passwordInputField.text));
        }

        [Fact]
        public void FadeInPlaysOnEnableFromTheAuthoredPoseAndEndsExactly()
        {
            // With only a CanvasGroup and the player, enabling fades alpha in from 0.
            using var world = new World(server: false);
            var go = Inactive("Panel");
            var group = go.AddComponent<CanvasGroup>();
            var player = go.AddComponent<UIAnimationPlayer>();
            int completed = 0;
            player.onAnimationComplete.AddListener(() => completed++);
            go.SetActive(true);
            Assert.Equal(0f, group.alpha);
            // After 0.2 s alpha is partway; by 0.5 s it is exactly 1, and the completion event has
            // fired once.
            Engine.Run(0.2f);
            Assert.InRange(group.alpha, 0.3f, 0.99f);
            Engine.Run(0.3f);
            Assert.Equal((1f, 1), (group.alpha, completed));
        }

        [Fact]
        public void PresetWinsButLocalDelaySpeedAndPingPongApplyAndDisableResets()
        {
            using var world = new World(server: false);
            // The preset supplies kind, easing, duration and vectors, overriding the local Rotate
            // kind. The local delay, speed and ping-pong still apply.
            var preset = ScriptableObject.CreateInstance<AnimationPreset>();
            preset.kind = AnimationKind.Scale;
            preset.easing = AnimationEasing.Linear;
            preset.duration = 0.6f;
            preset.fromVector = Vector3.zero;
            preset.toVector = new Vector3(2, 2, 2);
            var go = Inactive("Badge");
            var player = go.AddComponent<UIAnimationPlayer>();
            SetField(player, "preset", preset);
            SetField(player, "kind", AnimationKind.Rotate);
            SetField(player, "delay", 0.2f);
            SetField(player, "speedMultiplier", 2f);
            SetField(player, "pingPong", true);
            go.SetActive(true);

            int completed = 0;
            player.onAnimationComplete.AddListener(() => completed++);
            // At 0.15 s the 0.2 s delay has not passed, so scale is still the preset's zero.
            Engine.Run(0.15f);
            Assert.Equal(Vector3.zero, go.transform.localScale);
            Engine.Run(0.2f);
            // Speed 2 turns the 0.6 s duration into 0.3 s each way. At 0.35 s the animation is
            // 0.15 s in, so scale is near 1.
            Assert.InRange(go.transform.localScale.x, 0.5f, 1.7f);
            Engine.Run(0.6f);
            // By 0.95 s the animation has run 0.75 s, longer than the 0.6 s round trip, so scale
            // is back to zero with one completion.
            Assert.Equal((Vector3.zero, 1), (go.transform.localScale, completed));

            // With looping on and the player stopped mid-run, disabling resets scale to one and
            // rotation to zero.
            preset.loop = true;
            player.Play();
            Engine.Run(0.5f);
            go.SetActive(false);
            Assert.Equal(Vector3.one, go.transform.localScale);
            Assert.Equal(Vector3.zero, go.transform.localEulerAngles);
        }

        [Fact]
        public void SecondaryRunsBesideThePrimaryAndTheDemoRunnerStaggers()
        {
            using var world = new World(server: false);
            var root = Inactive("Demo");
            var runner = root.AddComponent<AnimationPackageDemoRunner>();
            // The runner starts its child players one after another, 0.5 s apart. The players are
            // set not to play on enable, so only the runner starts them.
            SetField(runner, "staggerDelay", 0.5f);
            var players = new[] { "A", "B" }.Select(n =>
            {
                var p = Child(root, n).AddComponent<UIAnimationPlayer>();
                p.gameObject.AddComponent<Image>();
                SetField(p, "playOnEnable", false);
                SetField(p, "kind", AnimationKind.Rotate);
                SetField(p, "easing", AnimationEasing.Linear);
                SetField(p, "toVector", new Vector3(0, 0, 90));
                return p;
            }).ToArray();
            root.SetActive(true);
            Engine.Run(0.45f);
            // At 0.45 s the first player has reached 90° while the second has not started; by 1.05
            // s the second has finished too.
            Assert.Equal(90f, players[0].transform.localEulerAngles.z, 3);
            Assert.Equal(0f, players[1].transform.localEulerAngles.z, 3);
            Engine.Run(0.6f);
            Assert.Equal(90f, players[1].transform.localEulerAngles.z, 3);

            // PlaySecondary fades the first player's Image to 0 beside its primary animation, and
            // the second player's Image keeps alpha 1.
            players[0].PlaySecondary();
            Engine.Run(0.5f);
            Assert.Equal(0f, players[0].GetComponent<Image>().color.a);
            Assert.Equal(1f, players[1].GetComponent<Image>().color.a);
        }

        [Fact]
        public void CloudsSpawnTwoThenFromTheLeftEdgeAndDieAtTheRight()
        {
            using var world = new World(server: false);
            var generator = Inactive("Clouds").AddComponent<CloudGeneratorScript>();
            var prefab = Engine.MakePrefab("Cloud", c => c.AddComponent<CloudScript>());
            // One cloud prefab and a horizontal extent of 3 units.
            SetField(generator, "clouds", new[] { prefab });
            SetField(generator, "xStartEnd", 3f);
            generator.gameObject.SetActive(true);
            Engine.Frame();
            // Two clouds exist after the first frame.
            Assert.Equal(2, Object.FindObjectsByType<CloudScript>().Length);
            Engine.Run(2.05f);
            var third = Object.FindObjectsByType<CloudScript>().Select(c => c.transform).OrderBy(t => t.position.x).First();
            // About 2 s later another cloud spawns at the left edge, -xStartEnd, so it is the
            // leftmost one.
            Assert.InRange(third.position.x, -3f, -2.9f);
            Engine.Run(30f);
            var clouds = Object.FindObjectsByType<CloudScript>();
            Assert.True(clouds.Length <= 8);
            // After 30 s there are at most 8 clouds, all within ±3, so clouds are removed once
            // they pass the right edge.
            Assert.All(clouds, c => Assert.InRange(c.transform.position.x, -3f, 3f));
        }

        [Fact]
        public void LoadingRotationTurnsOneStepEachTimeStep()
        {
            using var world = new World(server: false);
            var spinner = new GameObject("Spinner").AddComponent<LoadingRotation>();
            spinner.loadingImage = (RectTransform)spinner.transform;
            spinner.timeStep = 0.09f;
            spinner.oneStepAngle = 30f;
            // A step is taken each time 0.09 s passes: 0.35 s holds three full steps (0.27 s) but
            // not four (0.36 s), so 3 × 30° = 90°.
            Engine.Run(0.35f);
            Assert.Equal(90f, spinner.transform.localEulerAngles.z, 2);
        }

        [Fact]
        public void MissionCardFlipsOpenToTheCentreAndBackIgnoringRequestsMidFlip()
        {
            using var world = new World(server: false);
            // The card turns on an Image on an object named LevelsBackground while it is open; it
            // starts disabled here.
            var background = new GameObject("LevelsBackground").AddComponent<Image>();
            background.enabled = false;
            var card = Inactive("Card");
            var script = card.AddComponent<MissionCardScript>();
            var face = Child(card, "Face");
            var back = Child(card, "Back");
            face.SetActive(false);
            SetField(script, "faceSprite", face);
            SetField(script, "backSprite", back);
            card.transform.localPosition = new Vector3(200, 50, 0);
            card.transform.localScale = new Vector3(0.25f, 0.25f, 1);
            card.SetActive(true);
            Engine.Frame();

            // CloseCard, requested 0.1 s into the opening flip, is ignored. The card ends open at
            // the centre, face shown, rotated 180° on y, with the background on.
            script.OpenCard();
            Engine.Run(0.1f);
            script.CloseCard();
            Engine.Run(1f);
            Assert.Equal(Vector3.zero, card.transform.localPosition);
            Assert.True(face.activeSelf && !back.activeSelf && background.enabled);
            Assert.Equal(180f, card.transform.eulerAngles.y, 2);

            // Called back to back, the pair leaves the card closed at its stored position, back
            // shown and background off.
            script.OpenCard();
            script.CloseCard();
            Engine.Run(1f);
            Assert.Equal(new Vector3(200, 50, 0), card.transform.localPosition);
            Assert.True(back.activeSelf && !face.activeSelf && !background.enabled);
        }

        [Fact]
        public void MobileDebugShowsNewestLogFirstAndDropdownSampleReportsTheSelection()
        {
            using var world = new World(server: false);
            var debug = Inactive("Debug").AddComponent<MobileDebug>();
            debug.debugText = debug.gameObject.AddComponent<TextMeshProUGUI>();
            debug.gameObject.SetActive(true);
            Debug.Log("first");
            Debug.LogWarning("second");
            // Each new log line goes at the top of the text, so the warning comes before the
            // earlier message.
            Assert.StartsWith("second\nfirst\n", debug.debugText.text);

            var sample = new GameObject("Sample").AddComponent<DropdownSample>();
            var text = sample.gameObject.AddComponent<TextMeshProUGUI>();
            TMP_Dropdown Dropdown(string n, bool placeholder)
            {
                var d = new GameObject(n).AddComponent<TMP_Dropdown>();
                d.options.AddRange(new[] { new TMP_Dropdown.OptionData("a"), new TMP_Dropdown.OptionData("b") });
                // A placeholder dropdown with value -1 has no selection, so the first click
                // reports an error.
                if (placeholder) { d.placeholder = d.gameObject.AddComponent<Image>(); d.value = -1; }
                return d;
            }
            TMP_Dropdown plain = Dropdown("Plain", false), withPlaceholder = Dropdown("Placeholder", true);
            SetField(sample, "text", text);
            SetField(sample, "dropdownWithoutPlaceholder", plain);
            SetField(sample, "dropdownWithPlaceholder", withPlaceholder);
            sample.OnButtonClick();
            Assert.Equal("Error: Please make a selection", text.text);
            plain.value = 1;
            withPlaceholder.value = 0;
            sample.OnButtonClick();
            // Once both dropdowns have a value, the report lists them as "1 - 0".
            Assert.Equal("Selected values:\n1 - 0", text.text);
        }
    }
}
