/*
 * Fills one challenge tile from a ChallengeBase: it sets the title text and wires the tile's
 * LeanButton click to one of three outcomes. If the challenge's scene or manager type can't be
 * resolved, the click shows an update warning. If the challenge is PC-only and the device is a
 * phone, the click shows a PC-only warning. Otherwise the click stores the challenge on
 * GameManager and loads its scene.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Lean.Gui;

namespace Challenges.Scripts
{
public class ChallengeButton : MonoBehaviour
{
    private string _title = "";
    private bool _sendNewState = false;

    public void SetChallenge(ChallengeBase challenge)
    {
        _title = challenge.GetTitle("");

        var background = transform.Find("Cap");
        var optionText = background.Find("Title").Find("Text").GetComponent<TextMeshProUGUI>();
        optionText.text = _title;
        // This branch returns before the icon is loaded, so an unplayable tile keeps the image its
        // prefab already has.
        if (IsChallengeInvalid(challenge.SceneName, challenge.ScriptName))
        {
            this.gameObject.GetComponent<LeanButton>().OnClick.AddListener(() =>
            {
                Notification.Show(LocalizationHelper.GetStringSync("UI", "update_game_to_play"), NotificationType.Warning, 750f);
            });
        }
        else
        {
            var icon = background.Find("challengeIcon").GetComponent<Image>();
            GameUtility.LoadLocalImage("Challenges/thumbs/", challenge.ChallengeIcon, icon);

            // The tile is faded to 75% alpha to look unavailable, but it stays clickable so the
            // warning can be shown.
            if (challenge.OnlyPC && GameUtility.IsPhone())
            {
                background.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.75f);
                this.gameObject.GetComponent<LeanButton>().OnClick.AddListener(() =>
                {
                    Notification.Show(LocalizationHelper.GetStringSync("UI", "pc_only_challenge"), NotificationType.Warning, 0f);
                });
            }
            else
            {
                this.gameObject.GetComponent<LeanButton>().OnClick.AddListener(() =>
                {
                    GameManager.Instance.CurrentChallengeData = challenge;
                    GameManager.Instance.LoadScene(challenge.SceneName);
                });
            }
        }
    }

    /// <summary>
    /// A challenge is playable only when both names are non-empty, the scene exists, and a type
    /// named Challenges.Managers plus scriptName resolves; for example, scriptName "X" needs a type
    /// Challenges.Managers.X.
    /// </summary>
    private static bool IsChallengeInvalid(string sceneName, string scriptName)
    {
        return string.IsNullOrEmpty(sceneName) ||
               string.IsNullOrEmpty(scriptName) ||
               !GameUtility.SceneExists(sceneName) ||
               Type.GetType($"Challenges.Managers.{scriptName}") == null;
    }
}
}
