using Xamarin.Forms.Maps;

namespace BrileRo.Renderers
{
    /// <summary>
    /// A map pin that carries its number on an OverviewMap, so a tap on its info window can be
    /// traced back to the item it marks.
    /// </summary>
    public class OverviewPin : Pin
    {
        public string PinId { get; set; }

        public int PinNumber { get; set; }
    }
}
