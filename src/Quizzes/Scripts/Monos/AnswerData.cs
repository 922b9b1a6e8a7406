using Quizzes.Scripts.ScriptableObjects;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Quizzes.Scripts.Monos
{
    /// <summary>
    /// One answer option on screen. It keeps the option's original index, shows its text (and
    /// its media in the media layout), and reports clicks through quizEvents.
    /// </summary>
    public class AnswerData : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI infoTextObject;
        [SerializeField] private Image mediaImage;
        [SerializeField] private Image toggle;
        [SerializeField] private Sprite uncheckedToggle;
        [SerializeField] private Sprite checkedToggle;
        [SerializeField] private QuizEvents quizEvents;

        private int _answerIndex = -1;
        public int AnswerIndex => _answerIndex;

        private bool _checked;
        public bool Checked => _checked;

        public void UpdateData(string info, int index, string mediaUrl)
        {
            infoTextObject.text = info;
            _answerIndex = index;
            if (!string.IsNullOrEmpty(mediaUrl) && mediaImage != null)
            {
                StartCoroutine(GameManager.LoadSpriteFromUrl(mediaUrl, mediaImage));
            }
        }

        public void Reset()
        {
            _checked = false;
            UpdateUI();
        }

        // The answer button's click.
        public void SwitchState()
        {
            _checked = !_checked;
            UpdateUI();
            quizEvents.UpdateAnswerUI?.Invoke(this);
        }

        private void UpdateUI()
        {
            if (toggle == null) return;
            toggle.sprite = _checked ? checkedToggle : uncheckedToggle;
        }
    }
}
