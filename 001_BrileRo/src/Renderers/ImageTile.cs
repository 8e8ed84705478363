namespace BrileRo.Renderers
{
    /// <summary>
    /// A menu tile showing the item's picture from a URL, laid out as an icon tile.
    /// </summary>
    public class ImageTile : IconTile
    {
    }
}
