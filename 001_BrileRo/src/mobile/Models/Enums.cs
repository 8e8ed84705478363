/*
 * API result codes. Success is 1, and the failure and condition cases use distinct other values.
 */
namespace mobile.Models {
	public enum ApiStatusCode {
		Success = 1,
		Failure = -1,
		NetworkFailure = -100,
		NotAuthenticated = 5,
		NoPermissions = 10,
		NoWebService = 20,
		ResultsTooLarge = 50,
		NoDataReturned = 100
	}
}
