// Stand-in for Android.Graphics and Android.Graphics.Drawables: colours, paints, paths and a canvas
// that draws nothing; bitmaps that know their size from a PNG header.
using System;
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public static Color Black => new Color(0, 0, 0, 255);
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; } = 12;
        public bool FakeBoldText { get; set; }

        /// <summary>
        /// The style is ignored here, unlike Android.
        /// </summary>
        public void SetStyle(Style style)
        {
        }
    }

    public class RectF
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; }
        public float Top { get; }
        public float Right { get; }
        public float Bottom { get; }
    }

    public class Path : Java.Lang.Object
    {
        public enum Direction
        {
            Cw,
            Ccw
        }

        public void AddRoundRect(RectF rect, float rx, float ry, Direction dir)
        {
        }
    }

    /// <summary>Draws nothing; restoring more than was saved throws, as on Android.</summary>
    public class Canvas : Java.Lang.Object
    {
        private int _saved;

        public int Save() => ++_saved;

        public void Restore()
        {
            if (_saved == 0)
                throw new InvalidOperationException("Underflow in restore - more restores than saves");
            _saved--;
        }

        public void Translate(float dx, float dy)
        {
        }

        /// <summary>
        /// Always true here; Android returns false when the clip becomes empty.
        /// </summary>
        public bool ClipRect(float left, float top, float right, float bottom) => true;

        public bool ClipPath(Path path) => true;

        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint)
        {
        }

        public void DrawARGB(int a, int r, int g, int b)
        {
        }
    }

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
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public void SetBounds(int left, int top, int right, int bottom)
        {
        }

        /// <summary>A PNG image from the stream; null for anything else.</summary>
        public static Drawable CreateFromStream(Stream stream, string srcName)
        {
            var header = new byte[24];
            // Only PNG is read here, taking the IHDR width and height as big-endian numbers at
            // bytes 16 and 20. Android also decodes JPEG, GIF and other formats, which give null
            // here.
            if (stream.Read(header, 0, 24) < 24 || header[1] != 'P' || header[2] != 'N' || header[3] != 'G')
                return null;
            int BigEndian(int i) => (header[i] << 24) | (header[i + 1] << 16) | (header[i + 2] << 8) | header[i + 3];
            return new BitmapDrawable(new Bitmap(BigEndian(16), BigEndian(20)));
        }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }
    }
}
