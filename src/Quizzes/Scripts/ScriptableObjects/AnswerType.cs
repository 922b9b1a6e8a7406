/*
 * Lists the four answer formats a quiz question can use.
 */
namespace Quizzes.Scripts.ScriptableObjects
{
	public enum AnswerType
	{
		Qcm,
		Connect,
		Click,
		Order,
	}
}
