/*
 * Carries app and security settings together with a list of site menu property records.
 */
using System.Collections.Generic;

namespace BrileRo.Models
{
    public class AppSiteList
    {
        public AppProperties AppProperties { get; set; }
        public IList<SitePropMenuDetail> Sites { get; set; }
        public SecuritySettings SecuritySettings { get; set; }
    }
}
