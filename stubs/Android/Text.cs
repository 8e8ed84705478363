// Stand-in for Android.Text and Android.Text.Method: text paints, a StaticLayout that wraps text to a
// width and knows its height (drawing nothing), Html.FromHtml turning markup into text (asking the
// image getter for each image), and the link movement method.
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Text
{
    public class TextPaint : Paint
    {
    }

    public abstract class Layout
    {
        public enum Alignment
        {
            AlignNormal,
            AlignOpposite,
            AlignCenter
        }
    }

    /// <summary>Lines of text at about half the text size a character, each 1.2 text sizes high.</summary>
    public class StaticLayout : Layout
    {
        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (width < 0)
                throw new ArgumentException("Layout: " + width + " < 0");
            var lines = source.Split('\n').Sum(line => Math.Max(1, (int)Math.Ceiling(line.Length * paint.TextSize * 0.55 / Math.Max(width, 1))));
            Height = (int)Math.Ceiling(lines * paint.TextSize * 1.2);
        }

        public int Height { get; }

        public void Draw(Canvas canvas)
        {
        }
    }

    public interface ISpanned
    {
    }

    internal class SpannedString : ISpanned
    {
        private readonly string _text;

        public SpannedString(string text)
        {
            _text = text;
        }

        public override string ToString() => _text;
    }

    [Flags]
    public enum FromHtmlOptions
    {
        OptionUseCssColors = 256
    }

    /// <summary>Markup to text: line breaks for &lt;br&gt; and paragraphs, other tags dropped,
    /// entities decoded; the image getter is asked for each image.</summary>
    public static class Html
    {
        public interface IImageGetter
        {
            Drawable GetDrawable(string source);
        }

        public interface ITagHandler
        {
        }

        public static ISpanned FromHtml(string source, IImageGetter imageGetter, ITagHandler tagHandler)
        {
            return FromHtml(source, 0, imageGetter, tagHandler);
        }

        public static ISpanned FromHtml(string source, FromHtmlOptions flags, IImageGetter imageGetter, ITagHandler tagHandler)
        {
            foreach (Match image in Regex.Matches(source, "<img[^>]*\\bsrc\\s*=\\s*[\"']([^\"']*)[\"']", RegexOptions.IgnoreCase))
                imageGetter?.GetDrawable(WebUtility.HtmlDecode(image.Groups[1].Value));
            var text = Regex.Replace(source, "<br\\s*/?>|</p>|</div>", "\n", RegexOptions.IgnoreCase);
            return new SpannedString(WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty)).Trim());
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    public class LinkMovementMethod : IMovementMethod
    {
        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}
