/*
 * Fetches a tour menu's campus tour overview from the portal, putting the menu id string into the
 * query as given.
 */
using System.Threading.Tasks;
using BrileRo.Models;
using mobile.Models;

namespace BrileRo.Utilities
{
    public static class TourUtilities
    {
        public static async Task<ApiResponse<CampusTourOverview>> GetTourOverviewAsync(string menuIdStr)
        {
            return await HttpUtilities.GetResultAsync<CampusTourOverview>($"{AppInfo.APP_BASE}ApiCampusTour/GetTourOverview?tourMenuId={menuIdStr}");
        }
    }
}
