/*
 * Fetches campus map data from the app's API and geocodes street addresses into map positions with
 * the Xamarin.Forms.Maps Geocoder. Both map queries append the menu id string to the query string
 * as given and return the ApiResponse from HttpUtilities unchanged.
 */
using BrileRo.Models;
using mobile.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Maps;

namespace BrileRo.Utilities
{
    public static class MapUtilities
    {
        public static async Task<ApiResponse<IEnumerable<CampusMapDetail>>> GetMapListAsync(string menuIdStr)
        {
            string url = AppInfo.APP_BASE + "ApiCampusMap/GetMapList?mapMenuId=" + menuIdStr;
            return await HttpUtilities.GetResultAsync<IEnumerable<CampusMapDetail>>(url);
        }

        public static async Task<ApiResponse<CampusMapOverview>> GetMapOverviewAsync(string menuIdStr)
        {
            string url = AppInfo.APP_BASE + "ApiCampusMap/GetMapOverview?mapMenuId=" + menuIdStr;
            return await HttpUtilities.GetResultAsync<CampusMapOverview>(url);
        }

        public static async Task<IEnumerable<Position>> GetMapPositionAsync(string streetAddress)
        {
            var geocoder = new Geocoder();
            try
            {
                var positions = await geocoder.GetPositionsForAddressAsync(streetAddress);

                // ToList runs inside the try, so any failure while enumerating the results is also
                // reported. The error is posted and then rethrown with its stack intact, so
                // callers still receive it.
                return positions.ToList();
            }
            catch (System.Exception ex)
            {
                APIUtilities.PostError(ex);
                throw;
            }
        }
    }
}
