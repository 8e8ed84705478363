using System;
using Xamarin.Forms;

namespace BrileRo.Renderers
{
    /// <summary>
    /// A web view that can call JavaScript functions on its page through the platform renderer,
    /// which assigns RunJavascript when it binds to the view.
    /// </summary>
    public class CustomWebView : WebView
    {
        /// <summary>
        /// Runs the script in the event args on the native view and sets their Result; null until
        /// a renderer is attached.
        /// </summary>
        public EventHandler<JavascriptEventArgs> RunJavascript { get; set; }

        /// <summary>
        /// Calls functionName with args as its argument text, e.g. ("pressBackButton", "") runs
        /// "pressBackButton();". Returns the renderer's Result, or null when no renderer is
        /// attached or it set none.
        /// </summary>
        public string CallJsFunction(string functionName, string args)
        {
            var e = new JavascriptEventArgs { Script = string.Format("{0}({1});", functionName, args) };
            RunJavascript?.Invoke(this, e);
            return e.Result;
        }
    }
}
