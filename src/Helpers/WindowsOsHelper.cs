/*
 * Provides Windows-specific helpers: finding the active window, computing a relative path between
 * two folders through the shell path API, detecting the Windows version through WMI, and setting
 * the thread's DPI awareness on versions that support it. A detected version other than
 * Unsupported is cached in a static field.
 */
using System.Linq;
using System.Management;
using System.Windows;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.Native;

namespace LostAlphaConfigurator.Helpers {
	public static class WindowsOsHelper {
		private const int FileAttributeDirectory = 0x10;

		private static WindowsVersion m_cachedWindowsVersion;

		public static void ActivateCurrentWindow() {
			GetCurrentWindow()?.Activate();
		}

		public static Window GetCurrentWindow() {
			if (Application.Current == null)
				return null;

			// Prefers the main window when it is active; otherwise returns the single active
			// window among all application windows, or null when none is active.
			return Application.Current.MainWindow?.IsActive == true ? Application.Current.MainWindow : Application.Current.Windows.Cast<Window>().SingleOrDefault(p_x => p_x.IsActive);
		}

		public static string GetRelativePath(string p_fromPath, string p_toPath) {
			// The buffer holds 260 characters, the classic MAX_PATH size. Both paths are treated
			// as directories, and a zero result returns null.
			var l_pathSb = new System.Text.StringBuilder(260);

			return NativeMethods.PathRelativePathTo(l_pathSb, p_fromPath, FileAttributeDirectory, p_toPath, FileAttributeDirectory) != 0 ? l_pathSb.ToString() : null;
		}

		public static WindowsVersion GetWindowsVersion() {
			// Unsupported also means "not yet detected", so on an unsupported system the WMI query
			// repeats on every call.
			if (m_cachedWindowsVersion != WindowsVersion.Unsupported)
				return m_cachedWindowsVersion;

			var l_windowsVersion = WindowsVersion.Unsupported;
			var l_version        = string.Empty;
			using (var l_searcher = new ManagementObjectSearcher(new ManagementScope(), new ObjectQuery("SELECT Version FROM Win32_OperatingSystem")))
			using (var l_objCollection = l_searcher.Get())
			using (var l_managementObjectCollection = l_objCollection.GetEnumerator()) {
				if (l_managementObjectCollection.MoveNext()) {
					l_version = l_managementObjectCollection.Current["Version"].ToString();
				}
			}

			// Windows 10 build 14393 or later counts as Win102016; e.g. 10.0.17763 gives Win102016
			// and 10.0.10586 gives Win10.
			if (l_version.StartsWith("6.1"))
				l_windowsVersion = WindowsVersion.Win7;
			else if (l_version.StartsWith("6.2"))
				l_windowsVersion = WindowsVersion.Win8;
			else if (l_version.StartsWith("6.3"))
				l_windowsVersion = WindowsVersion.Win81;
			else if (l_version.StartsWith("10."))
				l_windowsVersion = int.Parse(l_version.Split('.')[2]) >= 14393 ? WindowsVersion.Win102016 : WindowsVersion.Win10;

			m_cachedWindowsVersion = l_windowsVersion;
			return m_cachedWindowsVersion;
		}

		public static string GetWindowsVersionNumber() {
			var l_version = string.Empty;
			using (var l_searcher = new ManagementObjectSearcher(new ManagementScope(), new ObjectQuery("SELECT Version FROM Win32_OperatingSystem")))
			using (var l_objCollection = l_searcher.Get().GetEnumerator())
				if (l_objCollection.MoveNext())
					l_version = l_objCollection.Current["Version"].ToString();

			return l_version;
		}

		public static void SetDpiProcessPerMonitor() {
			// Acts only on Win102016 or later; earlier versions keep the thread's current DPI
			// awareness.
			if (GetWindowsVersion() >= WindowsVersion.Win102016)
				NativeMethods.SetThreadDpiAwarenessContext(NativeEnums.DpiAwarenessContext.DpiAwarenessContextPerMonitorAware);
		}

		public static void SetDpiProcessUnaware() {
			if (GetWindowsVersion() >= WindowsVersion.Win102016)
				NativeMethods.SetThreadDpiAwarenessContext(NativeEnums.DpiAwarenessContext.DpiAwarenessContextSystemAware);
		}
	}
}
