using System.IO;
using Android.App;
using BrileRo.Interfaces;

namespace BrileRo.Droid.Classes
{
    /// <summary>
    /// Styles for HTML shown in a web view, kept in the app's assets as {name}.css.
    /// </summary>
    class FileHelpers : IFileHelpers
    {
        public string GetDefaultStyle()
        {
            return GetStyle("default");
        }

        public string GetStyle(string name)
        {
            using (var reader = new StreamReader(Application.Context.Assets.Open(name + ".css")))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
