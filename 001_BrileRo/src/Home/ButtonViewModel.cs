using System.Collections.Generic;
using BrileRo.Models;

namespace BrileRo.Home
{
    /// <summary>
    /// A block of springboard buttons for MenuPage: one list of menu items per row, and the
    /// menu's default image.
    /// </summary>
    public class ButtonViewModel
    {
        public List<List<MobileMenu>> RowList { get; set; }

        public string DefaultImage { get; set; }
    }
}
