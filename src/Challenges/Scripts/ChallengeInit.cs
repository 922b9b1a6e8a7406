/*
 * Hosts a challenge described by GameManager's current challenge data. On Start it leaves the
 * scene if there is no data, or if a PC-only challenge runs on a phone. Otherwise it adds the
 * manager component named by the data, injects the prefab and holder into it, and shows the
 * description modal. The start button sends StartGame to the manager and, in timer mode, starts a
 * per-second countdown. The countdown reaching zero or the last heart being removed calls
 * GameOver, which reads the manager's score by reflection and, for students, submits it to show
 * the best score and Pix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Challenges.Scripts;
using Lean.Gui;
using SimpleJSON;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Challenges.Scripts
{
    public class ChallengeInit : MonoBehaviour
    {
        public TextMeshProUGUI challengeName;
        public TextMeshProUGUI challengeDesc;
        public GameObject challengeDescModal;
        public GameObject startButton;

        [Space] public GameObject elementPrefab;
        public Transform elementsHolder;

        /// <summary>
        /// Picks the mode. True shows one heart icon per life and ends when the last heart is lost.
        /// False turns the heart prefab into a countdown bar and ends when time runs out.
        /// </summary>
        [Space] public bool isHeartChallenge;
        private const int Converter = 3;
        public GameObject heartPrefab;
        public GameObject heartsHolder;
        private int _hearts;

        [Space] public GameObject gameOverModal;
        public TextMeshProUGUI gameOverScore1;
        public TextMeshProUGUI gameOverScore2;
        public TextMeshProUGUI gameOverScore3;
        public GameObject gameOverLoading;
        public GameObject gameOverButton;
        /// <summary>
        /// GameOver sets this once, so later timer ends, heart losses or repeated calls do nothing.
        /// </summary>
        private bool _gameOver;


        private Component _theScript;
        private TextMeshProUGUI _timerText;
        private GameObject _timerProgress;
        /// <summary>
        /// Holds the remaining seconds in timer mode and also sets the bar width, at 3 units per
        /// second.
        /// </summary>
        private int _timer;

        private void Start()
        {
            if (GameManager.Instance.CurrentChallengeData == null ||
                (GameManager.Instance.CurrentChallengeData.OnlyPC && GameUtility.IsPhone()))
            {
                Debug.Log(GameManager.Instance.CurrentChallengeData == null
                    ? "No challenge data found"
                    : "This challenge is only available on PC");
                GameManager.Instance.PreviousScene();
                return;
            }

            PrepareChallenge();
            PrepareHearts();
            ShowDescription();
        }

        private void PrepareChallenge()
        {
            challengeName.text = GameManager.Instance.CurrentChallengeData.GetTitle();
            challengeDesc.text = GameManager.Instance.CurrentChallengeData.GetDescription();
            startButton.GetComponent<LeanButton>().interactable = false;
            startButton.transform.Find("Cap").GetComponent<Image>().color = new Color(0.03f, 0.58f, 0.96f, 0.75f);

            // The name must resolve to a class in the Challenges.Managers namespace. Otherwise
            // Type.GetType returns null and only an error is logged.
            Type scriptType = Type.GetType("Challenges.Managers." + GameManager.Instance.CurrentChallengeData.ScriptName);

            if (scriptType != null)
            {
                _theScript = gameObject.AddComponent(scriptType);
                // add balloonPrefab and balloonsHolder to found script
                FieldInfo prefabField = scriptType.GetField("balloonPrefab");
                if (prefabField != null)
                {
                    prefabField.SetValue(_theScript, elementPrefab);
                }

                FieldInfo holderField = scriptType.GetField("balloonsHolder");
                if (holderField != null)
                {
                    holderField.SetValue(_theScript, elementsHolder);
                }

                // SendMessage reaches Init by name on the components of this GameObject, including
                // the manager just added.
                _theScript.SendMessage("Init");
            }
            else
            {
                Debug.LogError("Script type not found: " + GameManager.Instance.CurrentChallengeData.ScriptName);
            }
        }

        private void ShowDescription()
        {
            challengeDescModal.GetComponent<LeanWindow>().TurnOn();

            startButton.GetComponent<LeanButton>().OnClick
                .AddListener((() =>
                {
                    challengeDescModal.GetComponent<LeanWindow>().TurnOff();
                    _theScript.SendMessage("StartGame");
                    // Only timer mode counts down; heart mode ends only through DecreaseHearts.
                    if (!isHeartChallenge) StartCoroutine(StartTimer());
                }));
            startButton.GetComponent<LeanButton>().interactable = true;
            startButton.transform.Find("Cap").GetComponent<Image>().color = new Color(0.03f, 0.58f, 0.96f, 1f);
        }

        private void PrepareHearts()
        {
            // Both coroutines are started, and each one returns at once unless isHeartChallenge
            // matches its mode.
            StartCoroutine(CreateHeartsWithDelay());
            StartCoroutine(CreateTimer());
        }

        private IEnumerator CreateTimer()
        {
            if (isHeartChallenge)
            {
                yield break;
            }

            // The timer length comes from the heart count; for example, Hearts = 3 gives 60
            // seconds and a bar 180 units wide.
            _hearts = GameManager.Instance.CurrentChallengeData.Hearts;

            // This coroutine never yields in timer mode, so it finishes inside StartCoroutine, and
            // _timerText and _timer are set before StartTimer can run.
            var newHeart = Instantiate(heartPrefab, heartsHolder.transform);
            _timerText = newHeart.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            _timerProgress = newHeart.transform.Find("ProgressWrapper").Find("Progress").gameObject;

            var wrapperRect = newHeart.transform.Find("ProgressWrapper").GetComponent<RectTransform>();
            var progressRect = _timerProgress.GetComponent<RectTransform>();

            // Anchoring and pivoting both rects on the right edge keeps that edge fixed, so a
            // smaller width shrinks the bar from the left.
            wrapperRect.anchorMin = new Vector2(1f, 0f);
            progressRect.anchorMin = new Vector2(1f, 0.5f);
            wrapperRect.anchorMax = new Vector2(1f, 0f);
            progressRect.anchorMax = new Vector2(1f, 0.5f);

            wrapperRect.pivot = new Vector2(1f, 0f);
            progressRect.pivot = new Vector2(1f, 0.5f);


            _timer = _hearts * 20; // 20 seconds per heart
            wrapperRect.sizeDelta = new Vector2(_timer * 3, 10);
            progressRect.sizeDelta = new Vector2(_timer * 3, 10);

        }


        private IEnumerator StartTimer()
        {
            if (isHeartChallenge)
            {
                yield break;
            }

            // Each pass decrements first. With 60 seconds the label shows 59 straight away, the
            // countdown sound plays for 10 down to 0 (eleven ticks), and GameOver follows after
            // sixty one-second waits.
            while (_timer > 0)
            {
                _timer--;
                if (_timer <= 10)
                {
                    AudioManager.Instance.PlaySound("CountdownSFX");
                }

                _timerText.text = _timer.ToString();
                _timerProgress.GetComponent<RectTransform>().sizeDelta = new Vector2(_timer * 3, 10);
                yield return new WaitForSeconds(1);
            }

            GameOver();
        }

        private IEnumerator CreateHeartsWithDelay()
        {
            if (!isHeartChallenge)
            {
                yield break;
            }

            _hearts = GameManager.Instance.CurrentChallengeData.Hearts;

            // Hearts are placed 40 units apart going leftward and appear 0.1 seconds apart. Child
            // index i is heart i, which RemoveHeart relies on.
            for (int i = 0; i < _hearts; i++)
            {
                var newHeart = Instantiate(heartPrefab, heartsHolder.transform);
                newHeart.GetComponent<RectTransform>().localPosition =
                    new Vector3(-(i * 40), -25, 0);
                yield return new WaitForSeconds(0.1f);
            }
        }


        /// <summary>
        /// This plays the penalty sound in both modes but removes a heart only in heart mode.
        /// </summary>
        public void DecreaseHearts()
        {
            if (_gameOver)
            {
                return;
            }

            AudioManager.Instance.PlaySound("BadSFX");
            RemoveHeart();
        }

        private void RemoveHeart()
        {
            if (!isHeartChallenge)
            {
                return;
            }

            // Counting down from the highest index removes the leftmost heart first. Hearts still
            // animating out sit at higher indices, so the lower ones keep their indices.
            if (_hearts > 0)
            {
                _hearts--;
                heartsHolder.transform.GetChild(_hearts).gameObject.GetComponent<HeartScript>().DestroyHeart();

                if (_hearts > 0)
                {
                    return;
                }
            }

            // This is reached when the last heart goes or when none were left; GameOver ignores
            // repeat calls.
            GameOver();
        }


        private void GameOver()
        {
            if (_gameOver)
            {
                return;
            }


            AudioManager.Instance.PlaySound("GameOverSFX");
            _gameOver = true;
            Debug.Log("Game Over");

            // The leave button stays disabled and dimmed until GetPixFromScore re-enables it,
            // which it does on every path.
            gameOverButton.GetComponent<LeanButton>().interactable = false;
            gameOverButton.transform.Find("Cap").GetComponent<Image>().color = new Color(0.03f, 0.58f, 0.96f, 0.75f);


            Type scriptType = Type.GetType("Challenges.Managers." + GameManager.Instance.CurrentChallengeData.ScriptName);

            if (scriptType != null && _theScript != null)
            {
                // GetMethod finds the manager's public GameOver, which has to return an int score.
                // For ChallengeClick01Script, that call also locks its buttons.
                int newScore = (int)scriptType.GetMethod("GameOver")?.Invoke(_theScript, null);
                GetPixFromScore(newScore);

                gameOverScore1.text = "Ton score est : " + newScore;
            }
            else
            {
                Debug.LogError("Script type or _theScript is null");
                gameOverScore1.text = "Score: 0";
            }

            gameOverModal.GetComponent<LeanWindow>().TurnOn();
        }

        private void GetPixFromScore(int newScore)
        {
            gameOverLoading.gameObject.SetActive(true);
            // Only students submit. The score is sent as the score query to challenges/submit/
            // plus the challenge key, and the reply's highScore and newPix fill the second and
            // third lines.
            if (GameManager.IsStudent())
            {
                string key = GameManager.Instance.CurrentChallengeData.ChallengeKey;
                var data = new Dictionary<string, string>
                {
                    { "score", newScore.ToString() }
                };

                StartCoroutine(GameManager.Instance.lormelinApi.GetData("challenges/submit/" + key,
                    response =>
                    {
                        // A failed submission shows no best score or Pix, but the player can still
                        // leave.
                        if (response == null || response.HasKey("error"))
                        {
                            gameOverLoading.SetActive(false);
                            gameOverButton.GetComponent<LeanButton>().interactable = true;
                            gameOverButton.transform.Find("Cap").GetComponent<Image>().color =
                                new Color(0.03f, 0.58f, 0.96f, 1f);
                            return;
                        }

                        int highScore = response["highScore"].AsInt;
                        double pix = response["newPix"].AsDouble;

                        gameOverScore2.text = "Ton meilleur score est : " + highScore;
                        gameOverScore3.text = "Tu as gagné : " + pix + " Pix";

                        gameOverLoading.SetActive(false);
                        gameOverScore2.gameObject.SetActive(true);
                        gameOverScore3.gameObject.SetActive(true);
                        gameOverButton.GetComponent<LeanButton>().interactable = true;
                        gameOverButton.transform.Find("Cap").GetComponent<Image>().color =
                            new Color(0.03f, 0.58f, 0.96f, 1f);
                    }, showErrors: false, query: data));
            }
            else
            {
                // Other players see only the first score line and can leave at once.
                gameOverScore2.gameObject.SetActive(false);
                gameOverScore3.gameObject.SetActive(false);
                gameOverLoading.SetActive(false);
                gameOverButton.GetComponent<LeanButton>().interactable = true;
                gameOverButton.transform.Find("Cap").GetComponent<Image>().color = new Color(0.03f, 0.58f, 0.96f, 1f);
            }
        }
    }
}
