using System;

namespace BrileRo.Renderers
{
    /// <summary>
    /// The script a CustomWebView asks its renderer to run, and the result the renderer gives
    /// back.
    /// </summary>
    public class JavascriptEventArgs : EventArgs
    {
        public string Script { get; set; }

        public string Result { get; set; }
    }
}
