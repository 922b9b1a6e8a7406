using UnityEngine;

namespace Quizzes.Scripts.Monos
{
    /// <summary>
    /// Background colours of the resolution screen, one per outcome.
    /// </summary>
    [System.Serializable]
    public class UIManagerParameters
    {
        [SerializeField] private Color correctBgColor = Color.green;
        public Color CorrectBgColor => correctBgColor;

        [SerializeField] private Color incorrectBgColor = Color.red;
        public Color IncorrectBgColor => incorrectBgColor;

        [SerializeField] private Color finalBgColor = Color.black;
        public Color FinalBgColor => finalBgColor;
    }
}
