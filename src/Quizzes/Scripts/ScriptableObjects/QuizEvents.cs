/*
 * An asset-backed event hub: components holding the same QuizEvents asset share its delegate
 * fields. One side assigns handlers, and another invokes them to refresh quiz, question and answer
 * UI, show the resolution screen or report score changes. The asset also carries the final score.
 */
using Quizzes.Scripts.Monos;
using UnityEngine;

namespace Quizzes.Scripts.ScriptableObjects
{
    [CreateAssetMenu(fileName = "QuizEvents", menuName = "Quiz/new QuizEvents")]
    public class QuizEvents : ScriptableObject
    {
        public UpdateQuizUICallback UpdateQuizUI;
        public UpdateQuestionUICallback UpdateQuestionUI;
        public UpdateAnswerUICallback UpdateAnswerUI;
        public DisplayResolutionScreenCallback DisplayResolutionScreen;
        public ScoreUpdatedCallback ScoreUpdated;
        [HideInInspector] public int currentFinalScore;

        public delegate void UpdateQuizUICallback();

        public delegate void UpdateQuestionUICallback(Question question);

        public delegate void UpdateAnswerUICallback(AnswerData pickedAnswer);

        public delegate void DisplayResolutionScreenCallback(QuizUIManager.ResolutionScreenType type, string score);

        public delegate void ScoreUpdatedCallback();
    }
}
