/*
 * Draws an image tile on top of the platform image renderer. A rounded card is painted in the
 * item's background color and the image is drawn inset by padding. Unless ImageOnly is set, a
 * translucent white label band with title and description goes at the bottom, and if ShowCount is
 * set, a bold count badge goes in the top right corner. DrawChild does all of it around the base
 * call inside one outer canvas Save, whose rounded clip covers every later step. If any step
 * throws, only the child is drawn.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Webkit;
using BrileRo.Renderers;
using BrileRo.Droid.Renderers;
using BrileRo.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(IconTile), typeof(IconTileRenderer))]
namespace BrileRo.Droid.Renderers
{
    class IconTileRenderer : ImageRenderer
    {
        public IconTileRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);

            // Before API 18 hardware acceleration cannot apply Canvas.ClipPath, so the view is
            // drawn in software; this is set only when the first element arrives.
            if ((e.OldElement == null) && ((int)Android.OS.Build.VERSION.SdkInt < 18))
            {
                SetLayerType(LayerType.Software, null);
            }
        }

        protected override bool DrawChild(Canvas canvas, Android.Views.View child, long drawingTime)
        {
            try
            {
                var item = ((IconTile)Element).Item;
                var imageOnly = ((IconTile)Element).ImageOnly;
                var pth = new Path();
                var rect = new RectF(0, 0, Width, Height);
                // Radius 20 is used for both clip and fill, so the card's edge follows the clip.
                pth.AddRoundRect(rect, 20, 20, Path.Direction.Cw);
                canvas.Save();
                canvas.ClipPath(pth);
                Paint paint = new Paint();
                paint.SetStyle(Paint.Style.Fill);
                paint.Color = HelperUtilities.GetColor(item.BackgroundColor, Xamarin.Forms.Color.White).ToAndroid();
                canvas.DrawRoundRect(rect, 20, 20, paint);
                // The image is inset on every side: 20 px when it fills the tile, 30 px when the
                // label band will be drawn over its lower part.
                if (imageOnly)
                {
                    child.SetPadding(20, 20, 20, 20);
                }
                else
                {
                    child.SetPadding(30, 30, 30, 30);
                }
                var result = base.DrawChild(canvas, child, drawingTime);

                // The label area is the lower third of the tile and the title font 40% of it,
                // truncated to whole pixels. Example: Height 240 gives 80 and 32, and a
                // description font of 22.
                var textAreaHeight = Height / 3;
                var titleFontSize = (int)(textAreaHeight / 2.5);
                if (!imageOnly)
                {
                    canvas.Save();
                    var textPaint = new TextPaint { StrokeWidth = 1, TextSize = titleFontSize };
                    // From API 11 the view's layer is switched to software with this paint at each
                    // draw.
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
                    {
                        SetLayerType(LayerType.Software, textPaint);
                    }
                    textPaint.SetStyle(Paint.Style.FillAndStroke);
                    textPaint.Color = Android.Graphics.Color.Black;
                    // Lines wrap at Width − 10, leaving 5 px on each side once the canvas is
                    // translated by 5.
                    var title = new StaticLayout(item.Title ?? string.Empty, textPaint, Width - 10, Android.Text.Layout.Alignment.AlignCenter, 1, 0, false);

                    // Size 0 when there is no description, otherwise 10 below the title.
                    var descFontSize = string.IsNullOrEmpty(item.Description) ? 0 : titleFontSize - 10;
                    textPaint = new TextPaint { StrokeWidth = 1, TextSize = descFontSize };
                    textPaint.SetStyle(Paint.Style.Fill);
                    textPaint.Color = Android.Graphics.Color.Black;
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
                    {
                        SetLayerType(LayerType.Software, textPaint);
                    }
                    var desc = new StaticLayout(item.Description ?? string.Empty, textPaint, Width - 10, Android.Text.Layout.Alignment.AlignCenter, 1, 0, false);

                    var textHeight = title.Height + desc.Height + 5;
                    // Band height is the text's height or the third-height area, whichever is
                    // larger, measured up from the bottom. Example: Height 240, title 40 and
                    // description 30 give 75, raised to 80. The band then starts at 160 and the
                    // title at 165. Without a description the title drops (80 − 40) / 2 = 20 to
                    // 185.
                    textHeight = textHeight > textAreaHeight ? textHeight : textAreaHeight;
                    var labelBoxTop = Height - textHeight;
                    var labelTop = labelBoxTop + 5;
                    if (string.IsNullOrEmpty(item.Description))
                    {
                        labelTop += (textHeight - title.Height) / 2;
                    }

                    // This band clip lasts until the Restore after the title; the description is
                    // drawn under the rounded clip alone.
                    canvas.ClipRect(0, labelBoxTop, Width, Height);
                    canvas.DrawARGB(200, 255, 255, 255);
                    canvas.Translate(5, labelTop);
                    title.Draw(canvas);
                    canvas.Restore();

                    canvas.Save();
                    canvas.Translate(5, labelTop + title.Height);
                    desc.Draw(canvas);
                    canvas.Restore();

                    textPaint.Dispose();
                }

                if (item.ShowCount)
                {
                    // Badge width is half a font size per digit plus 20, at least the badge height
                    // of font plus 10. Example: font 32 and count 5 give 36, widened to 42; count
                    // 250 gives 68 by 42.
                    var countTextWidth = item.Count.ToString().Length * titleFontSize / 2 + 20;
                    var countTextHeight = titleFontSize + 10;
                    countTextWidth = countTextWidth < countTextHeight ? countTextHeight : countTextWidth;
                    var circlePath = new Path();
                    var circleRect = new RectF(0, 0, countTextWidth, countTextHeight);
                    circlePath.AddRoundRect(circleRect, 10, 10, Path.Direction.Cw);
                    // Positions the badge 20 px in from the top and right edges.
                    canvas.Translate(Width - countTextWidth - 20, 20);
                    canvas.ClipPath(circlePath);
                    canvas.DrawARGB(200, 255, 255, 255);
                    // Bold through FakeBoldText, unlike the stroke-and-fill paint used for the
                    // title.
                    TextPaint countPaint = new TextPaint { StrokeWidth = 5, TextSize = titleFontSize, FakeBoldText = true };
                    countPaint.SetStyle(Paint.Style.Fill);
                    countPaint.Color = Android.Graphics.Color.Black;
                    StaticLayout countLayout = new StaticLayout(item.Count.ToString(), countPaint, countTextWidth, Android.Text.Layout.Alignment.AlignCenter, 1, 0, false);
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
                    {
                        SetLayerType(LayerType.Software, countPaint);
                    }
                    // Drops the count text 5 px, half of the badge's extra height over the font
                    // size.
                    canvas.Translate(0, 5);
                    countLayout.Draw(canvas);
                }

                // Restores the outer Save, removing the badge translate and clip, if any, and the
                // rounded-tile clip.
                canvas.Restore();

                paint.Dispose();
                pth.Dispose();

                return result;
            }
            catch (Exception)
            {
                // If the item is missing or any drawing step throws, the tile falls back to the
                // bare child.
                return base.DrawChild(canvas, child, drawingTime);
            }
        }
    }
}
