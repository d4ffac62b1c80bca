/*
 * Holds the configurator's file and folder locations, all derived from GamePath. The static
 * constructor sets GamePath to the folder holding the executing assembly, and SetGamePath can
 * replace it. Most folder properties create their directory on every read, so even reading them
 * writes to disk; file properties only combine paths. Portable moves the common data root from the
 * machine-wide CommonApplicationData folder into the game folder.
 */
using System;
using System.IO;
using System.Reflection;

namespace LostAlphaConfigurator.Helpers {
	public static class PathHelper {
		public static bool Portable { get; set; }

		public static string AppDataFolder { get { return CreateIfNotExist(Path.Combine(GamePath, "appdata")); } }
		public static string Cache { get { return CreateIfNotExist(Path.Combine(ConfiguratorCommonData, "Cache")); } }
		public static string Channels { get { return Path.Combine(Cache, "Channels.ini"); } }
		public static string EnabledChannels { get { return Path.Combine(Cache, "EnabledChannels.ini"); } }
		public static string UserChannels { get { return Path.Combine(Cache, "UserChannels.ini"); } }
		/// <summary>
		/// With Portable set, ConfiguratorCommonData and everything under it, such as Cache, the
		/// channel files and ModsImages, are placed inside the game folder.
		/// </summary>
		public static string CommonApplicationData { get { return Portable ? GamePath : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData); } }
		public static string ConfiguratorCommonData { get { return CreateIfNotExist(Path.Combine(CommonApplicationData, "Lost Alpha Configurator")); } }
		public static string GameDebugExeFile { get { return string.Empty; } }
		public static string GamePath { get; private set; }
		public static string GameReleaseExeFile { get { return Path.Combine(GamePath, "bins", "XR_3DA.exe"); } }
		/// <summary>
		/// The user name is lower-cased, so e.g. ADMIN gives configurator_admin.log.
		/// </summary>
		public static string LogFile { get { return Path.Combine(LogsFolder, "configurator_" + Environment.UserName.ToLower() + ".log"); } }
		public static string LogsFolder { get { return CreateIfNotExist(Path.Combine(AppDataFolder, "logs")); } }
		public static string ModsFolder { get { return CreateIfNotExist(Path.Combine(GamePath, "mods")); } }
		public static string ModsImages { get { return CreateIfNotExist(Path.Combine(ConfiguratorCommonData, "Mods")); } }
		public static string SavedGamesFolder { get { return CreateIfNotExist(Path.Combine(AppDataFolder, "savedgames")); } }
		public static string UserFile { get { return Path.Combine(AppDataFolder, "user.ltx"); } }
		public static string UserFileBak { get { return Path.Combine(AppDataFolder, "user.ltx.old"); } }

		static PathHelper() {
			// CodeBase is a URI, so it is unescaped to turn escapes such as %20 back into spaces
			// before the directory is taken.
			var uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
			SetGamePath(Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path)));
		}

		public static void SetGamePath(string p_path) {
			GamePath = p_path;
		}

		private static string CreateIfNotExist(string p_path) {
			if (!Directory.Exists(p_path))
				Directory.CreateDirectory(p_path);

			return p_path;
		}
	}
}
