/*
 * Sets up one mission button on the mission list. A locked mission is greyed out, shows a lock,
 * hides its stars and gets no click handler or label. A recorded time that is not zero turns the
 * button green and lights stars against the mission's thresholds. Clicking stores the mission in
 * GameManager with level index 0 and total time 0, then loads the game scene.
 */
using Lean.Gui;
using Lean.Transition.Method;
using TMPro;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine;
using UnityEngine.UI;

namespace Bot
{
    public class MissionButton : MonoBehaviour
    {
        public void SetMission(Mission mission, string type, int missionTime)
        {
            var cap = transform.Find("Cap");
            if (!mission.IsActive)
            {
                gameObject.GetComponent<LeanButton>().interactable = false;
                cap.GetComponent<Image>().color = new Color(0.75f, 0.75f, 0.75f);
                cap.Find("Lock").gameObject.SetActive(true);
                cap.Find("Star1").gameObject.SetActive(false);
                cap.Find("Star2").gameObject.SetActive(false);
                cap.Find("Star3").gameObject.SetActive(false);
                return;
            }

            gameObject.GetComponent<LeanButton>().interactable = true;
            cap.Find("Lock").gameObject.SetActive(false);
            var missionName = mission.MissionName;
            // A time of zero means no result is recorded, so the button keeps its default colours
            // and unlit stars.
            if (missionTime != 0)
            {
                // Each star lights when the time is at or under its threshold. With Stars [30, 45,
                // 60] and a time of 40, Star2 (≤ 60) and Star1 (≤ 45) light, but Star3 (≤ 30) does
                // not.
                if (missionTime <= mission.Stars[2]) cap.Find("Star2").GetComponent<Image>().color = new Color(1, 1, 1);
                if (missionTime <= mission.Stars[1]) cap.Find("Star1").GetComponent<Image>().color = new Color(1, 1, 1);
                if (missionTime <= mission.Stars[0]) cap.Find("Star3").GetComponent<Image>().color = new Color(1, 1, 1);
                cap.GetComponent<Image>().color = new Color(0, 0.75f, 0);
                transform.Find("[Normal Transitions]").GetComponent<LeanGraphicColor>().Data.Value = new Color(0, 0.75f, 0);
                transform.Find("[Down Transitions]").GetComponent<LeanGraphicColor>().Data.Value = new Color(0, 0.5f, 0);
            }

            gameObject.GetComponent<LeanButton>().OnClick.AddListener(() =>
            {
                GameManager.Instance.currentMissionData = mission;
                GameManager.Instance.currentMissionLevelIndex = 0;
                GameManager.Instance.currentMissionTotalTime = 0;
                GameManager.Instance.LoadScene("PxBotJrGameScene");
            });
            cap.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = missionName;
        }
    }
}
