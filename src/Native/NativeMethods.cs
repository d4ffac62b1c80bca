/*
 * Win32 interop for DPI handling, relative paths, window placement and cross-process messages.
 * GetDpiForHwnd and the enum overload of SetThreadDpiAwarenessContext wrap private imports; the
 * other members are direct imports.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace LostAlphaConfigurator.Native {
	public static class NativeMethods {
		/// <summary>
		/// MONITOR_DEFAULTTONEAREST: a window that lies off every monitor still maps to the closest
		/// one.
		/// </summary>
		private const int MonitorDefaultToNearest = 2;

		/// <summary>
		/// HWND_BROADCAST: a message posted here reaches all top-level windows, so the running
		/// instance gets WmShowme without anyone knowing its handle.
		/// </summary>
		public static readonly IntPtr HwndBroadcast = new IntPtr(0xffff);

		/// <summary>
		/// The message that a second start of the configurator broadcasts to show the running one
		/// </summary>
		public static readonly int WmShowme = RegisterWindowMessage("WM_SHOWME_LOSTALPHACONFIGURATOR");

		public static uint GetDpiForHwnd(IntPtr p_hwnd) {
			var l_monitor = MonitorFromWindow(p_hwnd, MonitorDefaultToNearest);
			try {
				// Type 0 asks for effective DPI; a failing HRESULT falls back to 96, the 100%
				// scale.
				return GetDpiForMonitor(l_monitor, 0, out var l_dpiX, out _) == 0 ? l_dpiX : 96;
			} catch (DllNotFoundException) {
				return 96;
			} catch (EntryPointNotFoundException) {
				return 96;
			}
		}

		[DllImport("shcore.dll")]
		public static extern int GetProcessDpiAwareness(IntPtr p_hprocess, out NativeEnums.DpiAwareness p_value);

		[DllImport("shlwapi.dll", CharSet = CharSet.Auto)]
		public static extern int PathRelativePathTo(StringBuilder p_path, string p_from, int p_attrFrom, string p_to, int p_attrTo);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool PostMessage(IntPtr p_hwnd, int p_msg, IntPtr p_wparam, IntPtr p_lparam);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		public static extern int RegisterWindowMessage(string p_message);

		/// <summary>
		/// Turns the enum into a pseudo-handle, so PerMonitorAware becomes IntPtr(-3); the call
		/// returns the thread's previous context.
		/// </summary>
		public static IntPtr SetThreadDpiAwarenessContext(NativeEnums.DpiAwarenessContext p_context) {
			return SetThreadDpiAwarenessContext(new IntPtr((int)p_context));
		}

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool SetWindowPos(IntPtr p_hwnd, IntPtr p_hwndInsertAfter, int p_x, int p_y, int p_cx, int p_cy, NativeEnums.WindowPosFlags p_flags);

		[DllImport("shcore.dll")]
		private static extern int GetDpiForMonitor(IntPtr p_hmonitor, int p_dpiType, out uint p_dpiX, out uint p_dpiY);

		[DllImport("user32.dll")]
		private static extern IntPtr MonitorFromWindow(IntPtr p_hwnd, int p_flags);

		[DllImport("user32.dll")]
		private static extern IntPtr SetThreadDpiAwarenessContext(IntPtr p_context);
	}
}
