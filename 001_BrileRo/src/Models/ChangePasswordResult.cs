/*
 * Outcome codes for a password change: Success is 0, followed by missing-input, validation and
 * update-failure cases.
 */
namespace BrileRo.Models {
	public enum ChangePasswordResult {
		Success,
		AnswerRequired,
		AnswerIncorrect,
		ErpUpdateFailed,
		JicsUpdateFailed,
		EmailSendFailed,
		OldPasswordMissing,
		NewPasswordMissing,
		RetypeMissing,
		PasswordsDontMatch,
		PasswordNotValid,
		OldPasswordWrong,
		UserNameNotValid
	}
}
