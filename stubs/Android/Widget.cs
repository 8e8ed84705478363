// Stand-in for Android.Widget: a text view that holds its text and movement method, and an image view.
using Android.Content;
using Android.Text;
using Android.Text.Method;

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public enum BufferType
        {
            Normal,
            Spannable
        }

        public TextView(Context context) : base(context)
        {
        }

        /// <summary>The text shown, without markup.</summary>
        public string Text { get; private set; } = string.Empty;

        public IMovementMethod MovementMethod { get; set; }

        public void SetText(string text, BufferType type)
        {
            Text = text ?? string.Empty;
        }

        public void SetText(ISpanned text, BufferType type)
        {
            Text = text?.ToString() ?? string.Empty;
        }
    }

    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }
}
