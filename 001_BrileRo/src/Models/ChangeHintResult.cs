/*
 * Outcome codes for changing a hint, with Success as 0.
 */
namespace BrileRo.Models {
	public enum ChangeHintResult {
		Success,
		AnswerRequired,
		QuestionRequired,
		UnknownError
	}
}
