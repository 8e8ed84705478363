// The resource ids of Resources/, as the Android build generates them.
namespace BrileRo.Droid
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int icon = 0x7f020000;
        }
    }
}
