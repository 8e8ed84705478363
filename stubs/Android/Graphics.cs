// Stand-in for Android.Graphics and Android.Graphics.Drawables: colours, paints, paths and a canvas that
// keeps its save stack, translation and clip but draws nothing; bitmaps that know their size from the
// image header.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Graphics
{
    /// <summary>A colour as alpha, red, green and blue bytes.</summary>
    public struct Color : IEquatable<Color>
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(byte r, byte g, byte b, byte a = 255)
            : this((a << 24) | (r << 16) | (g << 8) | b)
        {
        }

        public Color(int r, int g, int b, int a = 255)
            : this((byte)r, (byte)g, (byte)b, (byte)a)
        {
        }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public int ToArgb() => _argb;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

        public static implicit operator int(Color color) => color._argb;

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Gray => new Color(128, 128, 128);
        public static Color Red => new Color(255, 0, 0);
        public static Color Green => new Color(0, 255, 0);
        public static Color Blue => new Color(0, 0, 255);

        public bool Equals(Color other) => _argb == other._argb;
        public override bool Equals(object obj) => obj is Color other && Equals(other);
        public override int GetHashCode() => _argb;
        public static bool operator ==(Color left, Color right) => left.Equals(right);
        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        public override string ToString() => $"#{(uint)_argb:X8}";
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        private Style _style = Style.Fill;

        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; } = 12;
        public bool FakeBoldText { get; set; }

        public void SetStyle(Style style)
        {
            _style = style;
        }

        public Style GetStyle() => _style;

        /// <summary>
        /// The advance of the text, estimated from the widths of a sans-serif face (narrow, digit,
        /// lower-case, upper-case and wide letters), scaled by the text size.
        /// </summary>
        public float MeasureText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            float em = 0;
            foreach (var c in text)
                em += CharWidth(c);
            return em * TextSize * (FakeBoldText ? 1.05f : 1f);
        }

        private static float CharWidth(char c)
        {
            if ("iljI.,;:'!|".IndexOf(c) >= 0)
                return 0.25f;
            if (c == ' ' || "frt()[]-\"".IndexOf(c) >= 0)
                return 0.33f;
            if ("mwMW@".IndexOf(c) >= 0)
                return 0.85f;
            if (char.IsDigit(c))
                return 0.56f;
            if (char.IsUpper(c))
                return 0.65f;
            return 0.53f;
        }
    }

    public class RectF
    {
        public RectF()
        {
        }

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
        public bool IsEmpty => Left >= Right || Top >= Bottom;

        public override string ToString() => $"RectF({Left}, {Top}, {Right}, {Bottom})";
    }

    public class Rect
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;

        public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
    }

    /// <summary>A path made of rounded rectangles; it knows the bounds of what it holds.</summary>
    public class Path : Java.Lang.Object
    {
        public enum Direction
        {
            Cw,
            Ccw
        }

        private readonly List<RectF> _rects = new List<RectF>();

        public void AddRoundRect(RectF rect, float rx, float ry, Direction dir)
        {
            _rects.Add(new RectF(rect.Left, rect.Top, rect.Right, rect.Bottom));
        }

        public bool IsEmpty => _rects.Count == 0;

        public void ComputeBounds(RectF bounds, bool exact)
        {
            if (_rects.Count == 0)
            {
                bounds.Left = bounds.Top = bounds.Right = bounds.Bottom = 0;
                return;
            }
            bounds.Left = float.MaxValue;
            bounds.Top = float.MaxValue;
            bounds.Right = float.MinValue;
            bounds.Bottom = float.MinValue;
            foreach (var r in _rects)
            {
                bounds.Left = Math.Min(bounds.Left, r.Left);
                bounds.Top = Math.Min(bounds.Top, r.Top);
                bounds.Right = Math.Max(bounds.Right, r.Right);
                bounds.Bottom = Math.Max(bounds.Bottom, r.Bottom);
            }
        }
    }

    /// <summary>
    /// A canvas that draws nothing, but keeps what a real one keeps: the save stack, the translation
    /// and the clip bounds (in canvas coordinates). Restoring more than was saved throws, as on Android.
    /// </summary>
    public class Canvas : Java.Lang.Object
    {
        private struct State
        {
            public float Dx, Dy;
            public float ClipLeft, ClipTop, ClipRight, ClipBottom;
        }

        private readonly Stack<State> _saved = new Stack<State>();
        private State _state;

        public Canvas() : this(null)
        {
        }

        public Canvas(Bitmap bitmap)
        {
            Width = bitmap?.Width ?? 0;
            Height = bitmap?.Height ?? 0;
            _state.ClipLeft = bitmap == null ? float.MinValue : 0;
            _state.ClipTop = bitmap == null ? float.MinValue : 0;
            _state.ClipRight = bitmap == null ? float.MaxValue : Width;
            _state.ClipBottom = bitmap == null ? float.MaxValue : Height;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>The number of saved states plus one, as Android counts.</summary>
        public int SaveCount => _saved.Count + 1;

        /// <summary>The current clip, in the current (translated) coordinates.</summary>
        public RectF ClipBounds => new RectF(_state.ClipLeft - _state.Dx, _state.ClipTop - _state.Dy, _state.ClipRight - _state.Dx, _state.ClipBottom - _state.Dy);

        public int Save()
        {
            _saved.Push(_state);
            return _saved.Count;
        }

        public void Restore()
        {
            if (_saved.Count == 0)
                throw new InvalidOperationException("Underflow in restore - more restores than saves");
            _state = _saved.Pop();
        }

        public void Translate(float dx, float dy)
        {
            _state.Dx += dx;
            _state.Dy += dy;
        }

        public bool ClipRect(float left, float top, float right, float bottom)
        {
            _state.ClipLeft = Math.Max(_state.ClipLeft, left + _state.Dx);
            _state.ClipTop = Math.Max(_state.ClipTop, top + _state.Dy);
            _state.ClipRight = Math.Min(_state.ClipRight, right + _state.Dx);
            _state.ClipBottom = Math.Min(_state.ClipBottom, bottom + _state.Dy);
            return _state.ClipLeft < _state.ClipRight && _state.ClipTop < _state.ClipBottom;
        }

        public bool ClipRect(RectF rect) => ClipRect(rect.Left, rect.Top, rect.Right, rect.Bottom);

        /// <summary>Clips to the bounds of the path.</summary>
        public bool ClipPath(Path path)
        {
            var bounds = new RectF();
            path.ComputeBounds(bounds, true);
            return ClipRect(bounds);
        }

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }

        public void DrawARGB(int a, int r, int g, int b)
        {
        }
    }

    /// <summary>A decoded image: only its size is kept.</summary>
    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>Reads the size from a PNG, GIF, JPEG or BMP header; null for anything else.</summary>
        public static Bitmap DecodeStream(Stream stream)
        {
            if (stream == null)
                return null;
            var data = new MemoryStream();
            stream.CopyTo(data);
            var size = ImageHeader.ReadSize(data.ToArray());
            return size.HasValue ? new Bitmap(size.Value.width, size.Value.height) : null;
        }
    }

    internal static class ImageHeader
    {
        public static (int width, int height)? ReadSize(byte[] b)
        {
            // PNG: signature, then the IHDR chunk with big-endian width and height.
            if (b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
                return (BigEndian(b, 16), BigEndian(b, 20));
            // GIF: "GIF8", then little-endian 16-bit width and height.
            if (b.Length >= 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F' && b[3] == '8')
                return (b[6] | (b[7] << 8), b[8] | (b[9] << 8));
            // BMP: "BM", then the info header's 32-bit width and height.
            if (b.Length >= 26 && b[0] == 'B' && b[1] == 'M')
                return (BitConverter.ToInt32(b, 18), Math.Abs(BitConverter.ToInt32(b, 22)));
            // JPEG: walk the segments to the start-of-frame marker.
            if (b.Length >= 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                var i = 2;
                while (i + 9 < b.Length)
                {
                    if (b[i] != 0xFF)
                        return null;
                    var marker = b[i + 1];
                    if (marker == 0xFF)
                    {
                        i++;
                        continue;
                    }
                    var length = (b[i + 2] << 8) | b[i + 3];
                    var isFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (isFrame)
                        return ((b[i + 7] << 8) | b[i + 8], (b[i + 5] << 8) | b[i + 6]);
                    i += 2 + length;
                }
            }
            return null;
        }

        private static int BigEndian(byte[] b, int offset) =>
            (b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3];
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; private set; } = new Rect();

        public void SetBounds(int left, int top, int right, int bottom)
        {
            Bounds = new Rect(left, top, right, bottom);
        }

        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;

        /// <summary>Decodes an image from the stream; null when it is not an image.</summary>
        public static Drawable CreateFromStream(System.IO.Stream stream, string srcName)
        {
            var bitmap = BitmapFactory.DecodeStream(stream);
            return bitmap == null ? null : new BitmapDrawable(bitmap);
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        public override int IntrinsicWidth => Bitmap?.Width ?? -1;
        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
    }
}
