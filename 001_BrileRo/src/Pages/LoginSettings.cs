/*
 * Holds one login preference: whether RememberMe is set.
 */
namespace BrileRo.Pages
{
    internal class LoginSettings
    {
        public bool RememberMe { get; set; }
    }
}
