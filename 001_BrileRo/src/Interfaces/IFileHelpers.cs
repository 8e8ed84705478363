/*
 * Platform contract that returns either the default style or a named style as strings.
 */
namespace BrileRo.Interfaces {
	public interface IFileHelpers {
		string GetDefaultStyle();
		string GetStyle(string name);
	}
}
