/*
 * Platform contract for clearing the web view cache and handling cookies, and for creating
 * HttpClient instances with or without their handler. It also covers saving, opening and
 * downloading files.
 */
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BrileRo.Interfaces {
	public interface IPlatform {
		void ClearWebViewCache();
		void GetCookiesFromWebview();
		void GetCookiesFromHttpClientHandler(HttpClientHandler handler);
		HttpClient GetHttpClient();
		(HttpClient client, HttpClientHandler handler) GetHttpClientAndHandler();
		void DeleteAllCookies();
		void SaveAndOpenFile(byte[] fileBytes, string fileName, string fileType);
		void DownloadFile(string url);
	}
}
