/*
 * Hosts a challenge played through a row of download buttons. On Start it returns to the previous
 * scene when there is no challenge data or when a PC-only challenge runs on a phone. Otherwise it
 * fills in the title and description, adds the manager component named by the data and sends it
 * Init. Each download button then sends Download with its position in downloadButtons. The start
 * button only closes the description modal, and no timer, hearts or game-over screen are involved.
 */
using System;
using Lean.Gui;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Challenges.Scripts
{
    public class ChallengeInit2 : MonoBehaviour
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
                // Type.GetType only looks for the class in Challenges.Managers. If it is not
                // found, only an error is logged and no button gets a listener.
                _theScript = gameObject.AddComponent(scriptType);

                _theScript.SendMessage("Init");

                int index = 0;
                foreach (GameObject downloadButton in downloadButtons)
                {
                    // Copying index on each iteration gives every listener its own value, so three
                    // buttons send 0, 1 and 2. Capturing index itself would make every button send
                    // the final count.
                    int currentIndex = index;
                    downloadButton.GetComponent<LeanButton>().OnClick.AddListener(() =>
                    {
                        _theScript.SendMessage("Download", currentIndex);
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
