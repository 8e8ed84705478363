// Stand-in for Android.Text and Android.Text.Method: text paints, a StaticLayout that wraps text to a
// width and measures its height (drawing nothing), Html.FromHtml turning markup into plain text the
// way Android does (asking the image getter for each image), and the link movement method.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Text
{
    public class TextPaint : Paint
    {
        public TextPaint()
        {
        }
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

    /// <summary>
    /// Text broken into lines that fit the width (at spaces, or inside a word too long for a line), each
    /// line as tall as the paint's font (ascent 0.928 and descent 0.244 of the text size, as Roboto).
    /// </summary>
    public class StaticLayout : Layout
    {
        private readonly List<string> _lines = new List<string>();

        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            if (width < 0)
                throw new ArgumentException("Layout: " + width + " < 0");
            Text = source;
            Width = width;
            Paint = paint;
            Break(source, paint, width);

            var ascent = (int)Math.Ceiling(paint.TextSize * 0.928f);
            var descent = (int)Math.Ceiling(paint.TextSize * 0.244f);
            if (includepad)
            {
                ascent = (int)Math.Ceiling(paint.TextSize * 1.056f);
                descent = (int)Math.Ceiling(paint.TextSize * 0.271f);
            }
            var lineHeight = ascent + descent;
            // Line spacing applies between lines, not below the last one.
            var extra = (int)Math.Round(lineHeight * (spacingmult - 1) + spacingadd);
            Height = _lines.Count * lineHeight + (_lines.Count - 1) * extra;
        }

        public string Text { get; }
        public int Width { get; }
        public TextPaint Paint { get; }
        public int Height { get; }
        public int LineCount => _lines.Count;

        public string GetLineText(int line) => _lines[line];

        public void Draw(Canvas canvas)
        {
        }

        private void Break(string source, TextPaint paint, int width)
        {
            foreach (var paragraph in source.Split('\n'))
            {
                var line = new StringBuilder();
                foreach (var word in Regex.Split(paragraph, "(?<= )"))
                {
                    if (word.Length == 0)
                        continue;
                    // Trailing spaces do not count against the width.
                    if (paint.MeasureText((line + word).TrimEnd(' ')) <= width)
                    {
                        line.Append(word);
                        continue;
                    }
                    if (line.Length > 0)
                    {
                        _lines.Add(line.ToString());
                        line.Clear();
                    }
                    foreach (var c in word)
                    {
                        if (line.Length > 0 && c != ' ' && paint.MeasureText(line.ToString() + c) > width)
                        {
                            _lines.Add(line.ToString());
                            line.Clear();
                        }
                        line.Append(c);
                    }
                }
                _lines.Add(line.ToString());
            }
        }
    }

    public interface ISpanned
    {
        int Length();
    }

    internal class SpannedString : ISpanned
    {
        private readonly string _text;

        public SpannedString(string text)
        {
            _text = text;
        }

        public int Length() => _text.Length;

        public override string ToString() => _text;
    }

    [Flags]
    public enum FromHtmlOptions
    {
        ModeLegacy = 0,
        SeparatorLineBreakParagraph = 1,
        SeparatorLineBreakHeading = 2,
        SeparatorLineBreakListItem = 4,
        SeparatorLineBreakList = 8,
        SeparatorLineBreakDiv = 16,
        SeparatorLineBreakBlockquote = 32,
        ModeCompact = 63,
        OptionUseCssColors = 256
    }

    /// <summary>
    /// Markup to text as Android converts it: tags dropped, runs of white space collapsed to one space
    /// (none at the start of a line), &lt;br&gt; a line break, block elements separated by a blank line
    /// (one line break in compact mode), entities decoded, and each &lt;img&gt; one object replacement
    /// character, its drawable asked from the image getter.
    /// </summary>
    public static class Html
    {
        public interface IImageGetter
        {
            Drawable GetDrawable(string source);
        }

        public interface ITagHandler
        {
            void HandleTag(bool opening, string tag, StringBuilder output);
        }

        private static readonly Regex Token = new Regex(
            "<!--[\\s\\S]*?-->|<(/?)([A-Za-z][A-Za-z0-9]*)((?:[^>\"']|\"[^\"]*\"|'[^']*')*)>|<[!?][^>]*>",
            RegexOptions.Compiled);

        private static readonly Regex SrcAttribute = new Regex(
            "\\bsrc\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+))",
            RegexOptions.Compiled | RegexOptions.IgnoreCase);

        private static readonly Dictionary<string, FromHtmlOptions> Blocks = new Dictionary<string, FromHtmlOptions>(StringComparer.OrdinalIgnoreCase)
        {
            ["p"] = FromHtmlOptions.SeparatorLineBreakParagraph,
            ["h1"] = FromHtmlOptions.SeparatorLineBreakHeading,
            ["h2"] = FromHtmlOptions.SeparatorLineBreakHeading,
            ["h3"] = FromHtmlOptions.SeparatorLineBreakHeading,
            ["h4"] = FromHtmlOptions.SeparatorLineBreakHeading,
            ["h5"] = FromHtmlOptions.SeparatorLineBreakHeading,
            ["h6"] = FromHtmlOptions.SeparatorLineBreakHeading,
            ["li"] = FromHtmlOptions.SeparatorLineBreakListItem,
            ["ul"] = FromHtmlOptions.SeparatorLineBreakList,
            ["div"] = FromHtmlOptions.SeparatorLineBreakDiv,
            ["blockquote"] = FromHtmlOptions.SeparatorLineBreakBlockquote
        };

        private static readonly HashSet<string> KnownInline = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "br", "img", "a", "b", "strong", "i", "em", "cite", "dfn", "u", "ins", "del", "s", "strike",
            "big", "small", "font", "span", "sub", "sup", "tt", "code", "html", "head", "body"
        };

        public static ISpanned FromHtml(string source)
        {
            return FromHtml(source, FromHtmlOptions.ModeLegacy, null, null);
        }

        public static ISpanned FromHtml(string source, FromHtmlOptions flags)
        {
            return FromHtml(source, flags, null, null);
        }

        public static ISpanned FromHtml(string source, IImageGetter imageGetter, ITagHandler tagHandler)
        {
            return FromHtml(source, FromHtmlOptions.ModeLegacy, imageGetter, tagHandler);
        }

        public static ISpanned FromHtml(string source, FromHtmlOptions flags, IImageGetter imageGetter, ITagHandler tagHandler)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));
            var text = new StringBuilder();
            var position = 0;
            foreach (Match match in Token.Matches(source))
            {
                AppendCharacters(text, source.Substring(position, match.Index - position));
                position = match.Index + match.Length;
                if (!match.Groups[2].Success)
                    continue;
                var closing = match.Groups[1].Value == "/";
                var tag = match.Groups[2].Value;
                if (Blocks.TryGetValue(tag, out var separator))
                {
                    AppendNewlines(text, (flags & separator) != 0 ? 1 : 2);
                }
                else if (!closing && tag.Equals("br", StringComparison.OrdinalIgnoreCase))
                {
                    text.Append('\n');
                }
                else if (!closing && tag.Equals("img", StringComparison.OrdinalIgnoreCase))
                {
                    var src = SrcAttribute.Match(match.Groups[3].Value);
                    var value = src.Success ? WebUtility.HtmlDecode(src.Groups[1].Success ? src.Groups[1].Value : src.Groups[2].Success ? src.Groups[2].Value : src.Groups[3].Value) : null;
                    imageGetter?.GetDrawable(value);
                    text.Append('\uFFFC');
                }
                else if (!KnownInline.Contains(tag))
                {
                    tagHandler?.HandleTag(!closing, tag, text);
                }
            }
            AppendCharacters(text, source.Substring(position));
            return new SpannedString(text.ToString());
        }

        private static void AppendCharacters(StringBuilder text, string raw)
        {
            if (raw.Length == 0)
                return;
            foreach (var c in WebUtility.HtmlDecode(raw))
            {
                if (c == ' ' || c == '\n' || c == '\r' || c == '\t')
                {
                    var previous = text.Length == 0 ? '\n' : text[text.Length - 1];
                    if (previous != ' ' && previous != '\n')
                        text.Append(' ');
                }
                else
                {
                    text.Append(c);
                }
            }
        }

        private static void AppendNewlines(StringBuilder text, int minimum)
        {
            if (text.Length == 0)
                return;
            var existing = 0;
            for (var i = text.Length - 1; i >= 0 && existing < minimum && text[i] == '\n'; i--)
                existing++;
            text.Append('\n', minimum - existing);
        }
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod
    {
    }

    /// <summary>Makes links in a text view follow taps.</summary>
    public class LinkMovementMethod : IMovementMethod
    {
        private static readonly LinkMovementMethod Shared = new LinkMovementMethod();

        public static IMovementMethod Instance => Shared;
    }
}
