// Stand-in for Android.Views: views with a size and padding, and view groups that draw their children
// on a canvas (which draws nothing on this device).
using Android.Content;
using Android.Graphics;

namespace Android.Views
{
    public enum LayerType
    {
        None,
        Software,
        Hardware
    }

    public enum SoftInput
    {
        AdjustPan = 0x20
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public LayerType LayerType { get; private set; }

        public void Layout(int left, int top, int right, int bottom)
        {
            Width = right - left;
            Height = bottom - top;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        /// <summary>
        /// Only records the type here, while Android also switches how the view is rendered.
        /// </summary>
        public void SetLayerType(LayerType layerType, Paint paint)
        {
            LayerType = layerType;
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Android, where View.Draw renders the view's
        /// background and content onto the canvas.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        /// <summary>Draws the child on the canvas.</summary>
        protected virtual bool DrawChild(Canvas canvas, View child, long drawingTime)
        {
            child.Draw(canvas);
            return true;
        }
    }
}
