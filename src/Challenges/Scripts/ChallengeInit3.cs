/*
 * Hosts a challenge played through a row of buttons that each trigger playback. On Start it leaves
 * for the previous scene when no challenge data exists, or when a PC-only challenge runs on a
 * phone. Otherwise it shows the title and description, adds the manager component named by the
 * data and sends it Init. Every button in downloadButtons then sends Play with its index. The
 * start button just closes the description modal, and this host keeps no score, timer or hearts.
 */
using System;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Challenges.Scripts
{
    public class ChallengeInit3 : MonoBehaviour
    {
        public TextMeshProUGUI challengeName;
        public TextMeshProUGUI challengeDesc;
        public GameObject challengeDescModal;
        public GameObject startButton;

        public GameObject[] downloadButtons;


        private Component _theScript;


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
            ShowDescription();
        }

        private void PrepareChallenge()
        {
            challengeName.text = GameManager.Instance.CurrentChallengeData.GetTitle();
            challengeDesc.text = GameManager.Instance.CurrentChallengeData.GetDescription();

            startButton.GetComponent<LeanButton>().interactable = false;
            startButton.transform.Find("Cap").GetComponent<Image>().color = new Color(0.03f, 0.58f, 0.96f, 0.75f);

            Type scriptType = Type.GetType("Challenges.Managers." + GameManager.Instance.CurrentChallengeData.ScriptName);

            if (scriptType != null)
            {
                // If the named class is missing from Challenges.Managers, the else branch only
                // logs an error and the buttons stay without listeners.
                _theScript = gameObject.AddComponent(scriptType);

                _theScript.SendMessage("Init");

                int index = 0;
                foreach (GameObject downloadButton in downloadButtons)
                {
                    // A fresh copy of index per iteration gives each closure its own number, e.g.
                    // 0, 1 and 2 for three buttons. The shared index variable would end at the
                    // button count.
                    int currentIndex = index;
                    downloadButton.GetComponent<LeanButton>().OnClick.AddListener(() =>
                    {
                        _theScript.SendMessage("Play", currentIndex);
                    });
                    index++;
                }
            }
            else
            {
                Debug.LogError("Script type not found: " + GameManager.Instance.CurrentChallengeData.ScriptName);
            }
        }

        private void ShowDescription()
        {
            challengeDescModal.GetComponent<LeanWindow>().TurnOn();

            startButton.GetComponent<LeanButton>().OnClick.AddListener((() =>
            {
                challengeDescModal.GetComponent<LeanWindow>().TurnOff();
            }));

            //allow to play
            startButton.GetComponent<LeanButton>().interactable = true;
            startButton.transform.Find("Cap").GetComponent<Image>().color = new Color(0.03f, 0.58f, 0.96f, 1f);
        }
    }
}
