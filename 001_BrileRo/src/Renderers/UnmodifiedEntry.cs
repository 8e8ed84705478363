using Xamarin.Forms;

namespace BrileRo.Renderers
{
    /// <summary>
    /// The login page's user name entry. No platform renderer handles it yet, so it behaves as a
    /// plain Entry.
    /// </summary>
    public class UnmodifiedEntry : Entry
    {
    }
}
