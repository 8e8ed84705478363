/*
 * How login data is kept: not at all, by user name only, or remember-me.
 */
namespace BrileRo.Models {
	public enum SaveLoginDataMethod { None, SaveUserName, RememberMe }
}
