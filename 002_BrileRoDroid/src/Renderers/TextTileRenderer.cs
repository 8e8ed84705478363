/*
 * Draws a text-only tile over the platform label renderer. It paints a rounded card in the item's
 * background color, the label view, a translucent white band, and a centered title with the
 * description below it. Text is sized from the tile's height and made larger for TextLarge items.
 * A count badge goes in the top right corner when ShowCount is set. All of it happens in DrawChild
 * around the base call, inside an outer canvas Save that keeps the rounded clip until the final
 * Restore. An exception anywhere leaves only the child drawn.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Webkit;
using BrileRo.Models;
using BrileRo.Renderers;
using BrileRo.Droid.Renderers;
using BrileRo.Utilities;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TextTile), typeof(TextTileRenderer))]
namespace BrileRo.Droid.Renderers
{
	class TextTileRenderer : LabelRenderer
    {
        public TextTileRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            // Canvas.ClipPath cannot be hardware accelerated before API 18, so those devices draw
            // this view in software; this is set only for the first element.
            if ((e.OldElement == null) && ((int)Android.OS.Build.VERSION.SdkInt < 18))
            {
                SetLayerType(LayerType.Software, null);
            }
        }

        protected override bool DrawChild(Canvas canvas, Android.Views.View child, long drawingTime)
        {
            try
            {
                var item = ((TextTile)Element).Item;
                var pth = new Path();
                var rect = new RectF(0, 0, Width, Height);
                pth.AddRoundRect(rect, 20, 20, Path.Direction.Cw);
                canvas.Save();
                canvas.ClipPath(pth);
                Paint paint = new Paint();
                paint.SetStyle(Paint.Style.Fill);
                paint.Color = HelperUtilities.GetColor(item.BackgroundColor, Xamarin.Forms.Color.White).ToAndroid();
                canvas.DrawRoundRect(rect, 20, 20, paint);
                var result = base.DrawChild(canvas, child, drawingTime);
                // Here the text area is half the height and the font 1/3.75 of it. Example: Height
                // 300 gives 150 and 40, or 60 for TextLarge, with a description font 10 smaller.
                var textAreaHeight = Height / 2;
                var titleFontSize = (int)(textAreaHeight / 3.75);

				if (item.Size == MenuSizeType.TextLarge)
				{
					titleFontSize = (int)(titleFontSize * 1.5);
				}

                var textPaint = new TextPaint { StrokeWidth = 1, TextSize = titleFontSize };
                if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
                {
                    SetLayerType(LayerType.Software, textPaint);
                }
                textPaint.SetStyle(Paint.Style.FillAndStroke);
                textPaint.Color = Android.Graphics.Color.Black;
                var title = new StaticLayout(item.Title ?? string.Empty, textPaint, Width - 10, Android.Text.Layout.Alignment.AlignCenter, 1, 0, false);

                // The description paint is always 10 below the title size, even for an empty
                // description, and its layout height always counts in textHeight.
                var descPaint = new TextPaint { StrokeWidth = 1, TextSize = titleFontSize - 10 };
                if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
                {
                    SetLayerType(LayerType.Software, descPaint);
                }
                descPaint.SetStyle(Paint.Style.Fill);
                descPaint.Color = Android.Graphics.Color.Black;
                var desc = new StaticLayout(item.Description ?? string.Empty, descPaint, Width - 10, Android.Text.Layout.Alignment.AlignCenter, 1, 0, false);

                var textHeight = title.Height + desc.Height + 5;
                var height = textHeight > textAreaHeight ? textHeight : textAreaHeight;
                // This reduces to height, the larger of the text height and the text area.
                var labelBoxTop = textAreaHeight + (height - textAreaHeight);
                // Text starts half a font size plus 5 down, then is centered in height. Without a
                // description only the title is centered; otherwise title and description are
                // centered together. Example: font 40, height 150, title 50 and description 40
                // give 25 + (150 − 95) / 2 = 52 for the title and 102 for the description.
                var labelTop = titleFontSize / 2 + 5;

                if (string.IsNullOrEmpty(item.Description))
                {
                    labelTop += (height - title.Height) / 2;
                }
                else
                {
                    labelTop += (height - textHeight) / 2;
                }

                var descTop = labelTop + title.Height;
                canvas.Save();
                // The band runs from y = textAreaHeight − half the font size down to labelBoxTop
                // at alpha 191. Its own Save and Restore keep this clip away from the text drawn
                // next.
                canvas.ClipRect(0, textAreaHeight - titleFontSize / 2, Width, labelBoxTop);
                canvas.DrawARGB(191, 255, 255, 255);
                canvas.Restore();

                // Title
                canvas.Save();
                canvas.Translate(5, labelTop);
                title.Draw(canvas);
                canvas.Restore();

				// Description
				canvas.Save();
				canvas.Translate(5, descTop);
				desc.Draw(canvas);
				canvas.Restore();

                // The badge is drawn inside the rounded-tile clip, whose Save is restored after
                // it.
                if (item.ShowCount)
                {
                    // Badge width is half a font size per digit plus 20, never less than its
                    // height of font plus 10. Example: font 40 and count 12 give 60 by 50.
                    var countTextWidth = item.Count.ToString().Length * titleFontSize / 2 + 20;
                    var countTextHeight = titleFontSize + 10;
                    countTextWidth = countTextWidth < countTextHeight ? countTextHeight : countTextWidth;
                    var circlePath = new Path();
                    var circleRect = new RectF(0, 0, countTextWidth, countTextHeight);
                    circlePath.AddRoundRect(circleRect, 10, 10, Path.Direction.Cw);
                    // Places the badge 20 px in from the top and right edges.
                    canvas.Translate(Width - countTextWidth - 20, 20);
                    canvas.ClipPath(circlePath);
                    canvas.DrawARGB(200, 255, 255, 255);
                    TextPaint countPaint = new TextPaint { StrokeWidth = 5, TextSize = titleFontSize, FakeBoldText = true };
                    countPaint.SetStyle(Paint.Style.Fill);
                    countPaint.Color = Android.Graphics.Color.Black;
                    StaticLayout countLayout = new StaticLayout(item.Count.ToString(), countPaint, countTextWidth, Android.Text.Layout.Alignment.AlignCenter, 1, 0, false);
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 11)
                    {
                        SetLayerType(LayerType.Software, countPaint);
                    }
                    // Pushes the count text 5 px down inside the badge.
                    canvas.Translate(0, 5);
                    countLayout.Draw(canvas);
                    countPaint.Dispose();
                }
                canvas.Restore();

                paint.Dispose();
                textPaint.Dispose();
                descPaint.Dispose();
                pth.Dispose();

                return result;
            }
            catch (Exception)
            {
                // Any failure, such as a null Item or an element that is not a TextTile, draws
                // just the child.
                return base.DrawChild(canvas, child, drawingTime);
            }
        }
    }
}
