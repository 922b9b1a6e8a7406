/*
 * Groups the scene references used by the quiz UI: title and image, top buttons, two answer areas
 * with their question texts, the resolution screen parts, the final score text, the done button
 * and the main canvas group. The fields are assigned in the Inspector and read through getter-only
 * properties.
 */
using Quizzes.Scripts.ScriptableObjects;
using Quizzes.Scripts.Utilities;

using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Quizzes.Scripts.Monos
{
    /// <summary>
    /// A struct that Unity serializes as part of its owner. Copies hold the same object references,
    /// so changing a referenced object through a copy affects the shared scene object.
    /// </summary>
    [Serializable]
    public struct UIElements
    {
        [SerializeField] private Transform mainCanvas;

        [Space]
        [SerializeField] private TextMeshProUGUI quizTitle;

        [SerializeField] private Image quizImage;
        [SerializeField] private GameObject quizImageFull;
        [SerializeField] private GameObject[] quizTopButtons;

        [Space]
        [SerializeField] private RectTransform answersContentArea;

        [SerializeField] private RectTransform answers2ContentArea;
        [SerializeField] private TextMeshProUGUI questionInfoTextObject;
        [SerializeField] private TextMeshProUGUI question2InfoTextObject;

        [SerializeField] private Image resolutionBg;

        [SerializeField] private TextMeshProUGUI resolutionStateInfoText;
        [SerializeField] private TextMeshProUGUI resolutionStateInfoDesc;
        [SerializeField] private TextMeshProUGUI finalScoreText;
        [SerializeField] private GameObject doneButton;

        [Space(10)]
        [SerializeField] private Animator resolutionScreenAnimator;

        [SerializeField] private CanvasGroup mainCanvasGroup;

        [Space]
        [SerializeField] private RectTransform resultUIElements;

        /// <summary>
        /// Getter-only properties, so these references change only through the serialized fields,
        /// not from calling code.
        /// </summary>
        public Transform MainCanvas => mainCanvas;

        public TextMeshProUGUI QuizTitle => quizTitle;
        public Image QuizImage => quizImage;
        public GameObject QuizImageFull => quizImageFull;
        public GameObject[] QuizTopButtons => quizTopButtons;
        public RectTransform AnswersContentArea => answersContentArea;
        public RectTransform Answers2ContentArea => answers2ContentArea;
        public TextMeshProUGUI QuestionInfoTextObject => questionInfoTextObject;
        public TextMeshProUGUI Question2InfoTextObject => question2InfoTextObject;
        public Image ResolutionBg => resolutionBg;
        public TextMeshProUGUI ResolutionStateInfoText => resolutionStateInfoText;
        public TextMeshProUGUI ResolutionStateInfoDesc => resolutionStateInfoDesc;
        public TextMeshProUGUI FinalScoreText => finalScoreText;
        public GameObject DoneButton => doneButton;
        public Animator ResolutionScreenAnimator => resolutionScreenAnimator;
        public CanvasGroup MainCanvasGroup => mainCanvasGroup;
        public RectTransform ResultUIElements => resultUIElements;
    }
}
