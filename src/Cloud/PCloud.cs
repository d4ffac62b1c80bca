/*
 * Calls pCloud API methods as static helpers. Each request opens a new HttpClient, sends a GET
 * carrying an auth key and deserializes the JSON reply through JsonHelper into a model. Public
 * methods take an optional key and fall back to DefaultKey, which is fetched once over HTTP and
 * then cached. They route into Request, which blocks, or RequestAsync, which awaits; both build
 * the same URL layout.
 */
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Models.Cloud;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace LostAlphaConfigurator.Cloud {
	public class PCloud {
		#region Public Properties

		/// <summary>
		/// Fetched synchronously on first use and kept in defaultKey. A null or whitespace cache
		/// triggers a new fetch on each access. A failed fetch throws and stores nothing.
		/// </summary>
		public static string DefaultKey {
			get {
				if (!string.IsNullOrWhiteSpace(defaultKey)) {
					return defaultKey;
				}

				using (var client = new HttpClient()) {
					defaultKey = client.GetStringAsync("https://api.keyservice.example/launcher/getkey?id=YOUR-APP-ID").GetAwaiter().GetResult();
					return defaultKey;
				}
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Only a null key falls back to DefaultKey; an empty one is sent as is.
		/// </summary>
		public static Task<FileHashModel> GetFileHashAsync(string p_path, string p_key = null) {
			return RequestAsync<FileHashModel>("checksumfile",
				p_key ?? DefaultKey,
				"path=" + Uri.EscapeDataString(p_path),
				"folderid=0");
		}

		public static FileLinkModel GetFileLink(string p_path, string p_key = null) {
			return Request<FileLinkModel>("getfilelink",
				p_key ?? DefaultKey,
				"path=" + Uri.EscapeDataString(p_path),
				"folderid=0");
		}

		public static Task<FileLinkModel> GetFileLinkAsync(string p_path, string p_key = null) {
			return RequestAsync<FileLinkModel>("getfilelink",
				p_key ?? DefaultKey,
				"path=" + Uri.EscapeDataString(p_path),
				"folderid=0");
		}

		public static Task<ListFolderModel> GetFilesAsync(string p_key = null) {
			return RequestAsync<ListFolderModel>("listfolder",
				p_key ?? DefaultKey,
				"folderid=0");
		}

		public static Task<FileHashModel> GetUserInfoAsync(string p_key = null) {
			return RequestAsync<FileHashModel>("userinfo",
				p_key ?? DefaultKey);
		}

		#endregion

		#region Private Static Methods

		private static T Request<T>(string p_method, string p_key, params string[] p_params) {
			using (var client = new HttpClient()) {
				// Example: getfilelink with key K and path "a b" gives
				// getfilelink?auth=K&path=a%20b&folderid=0. With no params, as from
				// GetUserInfoAsync, the query ends in a bare &.
				var request = "https://api.pcloud.com/" + p_method + "?auth=" + p_key + "&" + string.Join("&", p_params);

				// Blocks on .Result for both the response and its body, and hands the body to the
				// deserializer without inspecting the HTTP status.
				return JsonHelper.Deserialize<T>(client.GetAsync(request).Result.Content.ReadAsStringAsync().Result);
			}
		}

		private static async Task<T> RequestAsync<T>(string p_method, string p_key, params string[] p_params) {
			using (var client = new HttpClient()) {
				var request = "https://api.pcloud.com/" + p_method + "?auth=" + p_key + "&" + string.Join("&", p_params);

				// ConfigureAwait(false) keeps both continuations off the caller's synchronization
				// context, such as the UI thread.
				return JsonHelper.Deserialize<T>(await (await client.GetAsync(request).ConfigureAwait(false)).Content.ReadAsStringAsync().ConfigureAwait(false));
			}
		}

		#endregion

		#region Private Fields

		private static string defaultKey;

		#endregion
	}
}
