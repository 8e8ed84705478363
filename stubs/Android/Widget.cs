// Stand-in for Android.Widget: a text view that holds its text (plain or from Html) and movement
// method, and an image view.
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
            Spannable,
            Editable
        }

        private ISpanned _formatted;
        private string _text = string.Empty;

        public TextView(Context context) : base(context)
        {
        }

        /// <summary>The text shown, without markup.</summary>
        public string Text
        {
            get => _text;
            set => SetText(value, BufferType.Normal);
        }

        /// <summary>The styled text last set, or null when plain text was set.</summary>
        public ISpanned TextFormatted => _formatted;

        public BufferType TextBufferType { get; private set; }

        public IMovementMethod MovementMethod { get; set; }

        public void SetText(string text, BufferType type)
        {
            _formatted = null;
            _text = text ?? string.Empty;
            TextBufferType = type;
        }

        public void SetText(ISpanned text, BufferType type)
        {
            _formatted = text;
            _text = text?.ToString() ?? string.Empty;
            TextBufferType = type;
        }
    }

    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context)
        {
        }
    }
}
