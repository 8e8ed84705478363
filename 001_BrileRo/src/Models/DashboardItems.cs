/*
 * Holds a list of menu entries, each a MobileMenu item.
 */
using System.Collections.Generic;

namespace BrileRo.Models
{
    public class DashboardItems
    {
        public IList<MobileMenu> List { get; set; }
    }
}
