/*
 * Draws an icon tile. A rounded card is filled with the item's background color and the Iconize
 * image view is drawn on top. Unless ImageOnly is set, a translucent white band with title and
 * description goes along the bottom, and if ShowCount is set, a count badge goes in the top right
 * corner. DrawChild does all of it around the base call, under one outer canvas Save whose rounded
 * clip covers every later step. Any exception falls back to drawing the child alone.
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
using Plugin.Iconize;

[assembly: ExportRenderer(typeof(FaIconTile), typeof(FaIconTileRenderer))]
namespace BrileRo.Droid.Renderers
{
    class FaIconTileRenderer : IconImageRenderer
    {
        public FaIconTileRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Image> e)
        {
            base.OnElementChanged(e);

            // Canvas.ClipPath has no hardware-accelerated support before API 18, so older devices
            // draw this view in software; this is checked only for the first element.
            if ((e.OldElement == null) && ((int)Android.OS.Build.VERSION.SdkInt < 18))
            {
                SetLayerType(LayerType.Software, null);
            }
        }

        protected override bool DrawChild(Canvas canvas, Android.Views.View child, long drawingTime)
        {
            try
            {
                var item = ((FaIconTile)Element).Item;
                var imageOnly = ((FaIconTile)Element).ImageOnly;
                var pth = new Path();
                var rect = new RectF(0, 0, Width, Height);
                // Corner radius 20 on both axes. The same rectangle is filled below, so the clip
                // and the card edge match.
                pth.AddRoundRect(rect, 20, 20, Path.Direction.Cw);
                canvas.Save();
                canvas.ClipPath(pth);
                Paint paint = new Paint();
                paint.SetStyle(Paint.Style.Fill);
                // White is passed to HelperUtilities.GetColor as the fallback color.
                paint.Color = HelperUtilities.GetColor(item.BackgroundColor, Xamarin.Forms.Color.White).ToAndroid();
                canvas.DrawRoundRect(rect, 20, 20, paint);
                // Bottom padding lifts the icon: 5 px when only the image shows, 10 px when a
                // label band is drawn.
                child.SetPadding(0, 0, 0, imageOnly ? 5 : 10);
                var result = base.DrawChild(canvas, child, drawingTime);

                // The label area is a third of the height and the title font 40% of that, in whole
                // pixels. Example: Height 300 gives 100 and 40, and a description font of 30.
                var textAreaHeight = Height / 3;
                var titleFontSize = (int)(textAreaHeight / 2.5);
                if (!imageOnly)
                {
                    canvas.Save();
                    var textPaint = new TextPaint { StrokeWidth = 1, TextSize = titleFontSize };
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
                    {
                        SetLayerType(LayerType.Software, textPaint);
                    }
                    textPaint.SetStyle(Paint.Style.FillAndStroke);
                    textPaint.Color = Android.Graphics.Color.Black;
                    var title = new StaticLayout(item.Title ?? string.Empty, textPaint, Width - 10, Android.Text.Layout.Alignment.AlignCenter, 1, 0, false);

                    // The description font is 0 when there is no description, otherwise 10 below
                    // the title's.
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
                    // The band is at least the third-height area and grows upward for longer text.
                    // Example: Height 300, title 50 and description 40 give 95, which is raised to
                    // 100. The band then starts at 200 and the title at 205. With no description
                    // the title moves down (100 − 50) / 2 = 25 to 230, centered.
                    textHeight = textHeight > textAreaHeight ? textHeight : textAreaHeight;
                    var labelBoxTop = Height - textHeight;
                    var labelTop = labelBoxTop + 5;
                    if (string.IsNullOrEmpty(item.Description))
                    {
                        labelTop += (textHeight - title.Height) / 2;
                    }

                    // This band clip is undone by the Restore after the title, so the description
                    // is drawn under the rounded clip alone.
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
                    // Width is half a font size per digit plus 20, and never narrower than the
                    // height of font plus 10. Example: font 40 and count 7 give 40, widened to the
                    // height of 50; count 1234 gives 100 by 50.
                    var countTextWidth = item.Count.ToString().Length * titleFontSize / 2 + 20;
                    var countTextHeight = titleFontSize + 10;
                    countTextWidth = countTextWidth < countTextHeight ? countTextHeight : countTextWidth;
                    var circlePath = new Path();
                    var circleRect = new RectF(0, 0, countTextWidth, countTextHeight);
                    circlePath.AddRoundRect(circleRect, 10, 10, Path.Direction.Cw);
                    // The badge's translate and clip go with the outer Save, restored below.
                    canvas.Translate(Width - countTextWidth - 20, 20);
                    // The badge is a rounded rectangle of radius 10, filled translucent white
                    // before the count is drawn.
                    canvas.ClipPath(circlePath);
                    canvas.DrawARGB(200, 255, 255, 255);
                    TextPaint countPaint = new TextPaint { TextSize = titleFontSize };
                    countPaint.SetStyle(Paint.Style.Fill);
                    countPaint.Color = Android.Graphics.Color.Black;
                    StaticLayout countLayout = new StaticLayout(item.Count.ToString(), countPaint, countTextWidth, Android.Text.Layout.Alignment.AlignCenter, 1, 0, false);
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
                    {
                        SetLayerType(LayerType.Software, countPaint);
                    }
                    // Shifts the count text 5 px down, half of the badge's extra 10 px over the
                    // font size.
                    canvas.Translate(0, 5);
                    countLayout.Draw(canvas);
                    countPaint.Dispose();
                }
                canvas.Restore();

                paint.Dispose();
                pth.Dispose();

                return result;
            }
            catch (Exception)
            {
                // Any failure above, such as a null Item or an element of another type, leaves
                // only the child drawn.
                return base.DrawChild(canvas, child, drawingTime);
            }
        }
    }
}
