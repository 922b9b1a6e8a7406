/*
 * Fills one mission card. A locked mission gets a grey cap with a lock and cannot be clicked. An
 * unlocked one gets a colour by type, stars lit from its best time, and a click handler. The click
 * writes the mission's name and localized description into a shared modal and opens it. The
 * modal's play button stores the mission on the game manager, resets the level index and total
 * time to zero, and loads the game scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Lean.Gui;

namespace Bot
{
public class MissionCard : MonoBehaviour
{
    public void SetMission(Mission mission, string type, GameObject modal, int missionTime)
    {
        var cap = transform.Find("Cap");

        LeanButton btn = gameObject.GetComponent<LeanButton>();
        // A locked card gets only this look; its listeners, stars and text are left unchanged.
        if (mission.IsActive == false)
        {
            btn.interactable = false;

            cap.GetComponent<Image>().color = new Color(0.75f, 0.75f, 0.75f);
            cap.Find("Lock").gameObject.SetActive(true);
            cap.Find("Logo").gameObject.SetActive(false);
            cap.Find("Star1").gameObject.SetActive(false);
            cap.Find("Star2").gameObject.SetActive(false);
            cap.Find("Star3").gameObject.SetActive(false);
        }
        else
        {
            btn.interactable = true;

            cap.Find("Lock").gameObject.SetActive(false);
            cap.Find("Logo").gameObject.SetActive(true);

            string missionName = mission.MissionName;
            // The description is taken from the first level only, so LevelsList needs at least one
            // entry; ProductionsListScript builds cards only for missions that have levels.
            string missionDesc = GetLocalizedDescription(mission.LevelsList[0].Desc.ToArray());

            Image capImage = cap.GetComponent<Image>();
            capImage.color = type switch
            {
                "production1" => new Color(0.58f, 0.76f, 0.34f),
                "production2" => new Color(0.99f, 0.83f, 0.27f),
                _ => new Color(0.90f, 0.15f, 0.15f)
            };

            // A time of zero means no result, and lower times earn more stars. With Stars [30, 60,
            // 90], a time of 50 lights the Star2 and Star1 images but not Star3. Any nonzero time
            // turns the frame green.
            if (missionTime != 0)
            {
                if (missionTime <= mission.Stars[2])
                {
                    cap.Find("Star2").GetComponent<Image>().color = new Color(1, 1, 1, 1);
                }
                if (missionTime <= mission.Stars[1])
                {
                    cap.Find("Star1").GetComponent<Image>().color = new Color(1, 1, 1, 1);
                }
                if (missionTime <= mission.Stars[0])
                {
                    cap.Find("Star3").GetComponent<Image>().color = new Color(1, 1, 1, 1);
                }

                cap.Find("Frame").GetComponent<Image>().color = new Color(0, 0.75f, 0);
            }

            // Clearing first stops a reused card from stacking handlers; the modal's play button
            // is cleared on each click too, so it starts whichever mission was clicked last.
            btn.OnClick.RemoveAllListeners();
            btn.OnClick.AddListener(() =>
                {
                    modal.transform.Find("Panel/Title").GetComponent<TextMeshProUGUI>().text = missionName;
                    modal.transform.Find("Panel/Text").GetComponent<TextMeshProUGUI>().text = missionDesc;

                    LeanButton playBtn = modal.transform.Find("Panel/Play").GetComponent<LeanButton>();
                    playBtn.OnClick.RemoveAllListeners();
                    playBtn.OnClick.AddListener(() =>
                        {
                            GameManager.Instance.currentMissionData = mission;
                            GameManager.Instance.currentMissionLevelIndex = 0;
                            GameManager.Instance.currentMissionTotalTime = 0;
                            GameManager.Instance.LoadScene("PxBotJrGameScene");
                        }
                    );

                    LeanWindow modalWindow = modal.GetComponent<LeanWindow>();
                    modalWindow.TurnOn();
                }
            );

            transform.Find("Text").GetComponent<TextMeshProUGUI>().text = missionName;
        }
    }

    /// <summary>
    /// Index 0 is used for ar, 1 for en and 2 for any other code. A missing or empty slot falls
    /// back to slot 2, then slot 0, and an empty array gives "". With code en and [a, "", c], c is
    /// returned.
    /// </summary>
    private string GetLocalizedDescription(string[] descArray)
    {
        string langCode = LocalizationHelper.GetCurrentLanguageCode();
        int index = langCode switch
        {
            "ar" => 0,
            "en" => 1,
            _    => 2
        };

        if (index < descArray.Length && !string.IsNullOrEmpty(descArray[index]))
        {
            return descArray[index];
        }

        if (descArray.Length > 2 && !string.IsNullOrEmpty(descArray[2]))
        {
            return descArray[2];
        }

        return descArray.Length > 0 ? descArray[0] : "";
    }
}

}
