/*
 * Adds per-monitor DPI handling to a WPF window by subscribing to the window's events in the
 * constructor. On Initialized it checks, on Windows 8.1 or later, whether the process is
 * per-monitor DPI aware; on SourceInitialized it hooks the message loop and reads the starting
 * DPI. Each WM_DPICHANGED then moves the window to the suggested rectangle and updates CurrentDpi,
 * ScaleFactor and the text formatting mode. WM_NCCALCSIZE is optionally handled so that default
 * frame calculation is skipped. It must be attached before Initialized fires, or per-monitor
 * handling stays off.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using LostAlphaConfigurator.Native;

namespace LostAlphaConfigurator.Helpers {
	public class PerMonitorDpiWindow {
		private const int WmDpiChanged = 0x02e0;
		private const int WmNcCalcSize = 0x0083;

		public bool ClearTypeHack { get; }
		public double CurrentDpi { get; private set; }
		public bool IsPerMonitorDpiEnabled { get; private set; }
		public double ScaleFactor { get; private set; }
		public double WpfDpi { get; private set; }

		private readonly Window m_window;
		/// <summary>
		/// Set once the window handle exists; HandleMessages uses its handle to move and resize the
		/// window.
		/// </summary>
		private HwndSource m_source;

		public PerMonitorDpiWindow(Window p_window, bool p_clearTypeHack = true) {
			m_window      = p_window;
			ClearTypeHack = p_clearTypeHack;
			ScaleFactor   = 1d;

			m_window.StateChanged      += OnStateChanged;
			m_window.SourceInitialized += OnSourceInitialized;
			m_window.Initialized       += OnInitialized;
		}

		public static PerMonitorDpiWindow ApplyToWindow(Window p_window) {
			return new PerMonitorDpiWindow(p_window);
		}

		/// <summary>
		/// Gives a maximized window a 7-unit border and other states none; it runs on state changes
		/// and after every DPI change.
		/// </summary>
		protected void AdjustBorderForMaximized() {
			if (m_window.WindowState == WindowState.Maximized)
				m_window.BorderThickness = new Thickness(7d);
			else
				m_window.BorderThickness = new Thickness(0d);
		}

		private IntPtr HandleMessages(IntPtr p_hwnd, int p_msg, IntPtr p_wParam, IntPtr p_lParam, ref bool p_handled) {
			if (IsPerMonitorDpiEnabled && p_msg == WmDpiChanged) {
				// lParam points to the suggested new window rectangle, which is applied without
				// changing Z order or activation.
				var l_rect = (NativeStructs.Rectangle)Marshal.PtrToStructure(p_lParam, typeof(NativeStructs.Rectangle));
				NativeMethods.SetWindowPos(m_source.Handle, IntPtr.Zero, l_rect.Left, l_rect.Top, l_rect.Width, l_rect.Height,
				                           NativeEnums.WindowPosFlags.NoZOrder | NativeEnums.WindowPosFlags.NoActivate | NativeEnums.WindowPosFlags.NoOwnerZOrder);

				var l_prevDpi = CurrentDpi;
				// The low 16 bits of wParam carry the new DPI; e.g. 0x00780078 gives 120.
				CurrentDpi = (p_wParam.ToInt32() & 0xFFFF);
				// OnDpiChanged runs only when the DPI actually differs from the previous value.
				if (Math.Abs(CurrentDpi - l_prevDpi) > 0)
					OnDpiChanged();
			} else if (ClearTypeHack && p_msg == WmNcCalcSize) {
				return HandleNcCalcSize(p_wParam, out p_handled);
			}

			return IntPtr.Zero;
		}

		/// <summary>
		/// Marks the message handled so default processing is skipped. It returns the fixed flag
		/// value when wParam is non-zero and zero otherwise.
		/// </summary>
		private IntPtr HandleNcCalcSize(IntPtr p_wParam, out bool p_handled) {
			p_handled = true;

			var l_retVal = IntPtr.Zero;
			var l_doCalc = p_wParam.ToInt32() != 0;
			if (l_doCalc)
				l_retVal = new IntPtr(0x0300);

			return l_retVal;
		}

		private void OnDpiChanged() {
			// The scale is relative to WPF's own DPI and never below 1; e.g. 144 over 96 gives
			// 1.5, while 96 over 120 is clamped to 1.
			ScaleFactor = Math.Max(1, CurrentDpi / WpfDpi);

			// Uses Ideal formatting once any scaling applies and Display formatting at plain 96
			// DPI.
			if (ScaleFactor > 1 || WpfDpi > 96)
				TextOptions.SetTextFormattingMode(m_window, TextFormattingMode.Ideal);
			else
				TextOptions.SetTextFormattingMode(m_window, TextFormattingMode.Display);

			AdjustBorderForMaximized();
		}

		private void OnInitialized(object p_sender, EventArgs p_e) {
			// Below Windows 8.1, IsPerMonitorDpiEnabled stays false, so DPI messages are ignored.
			if (WindowsOsHelper.GetWindowsVersion() < Infrastructures.WindowsVersion.Win81) return;

			using (var l_process = System.Diagnostics.Process.GetCurrentProcess()) {
				// Handling is enabled only when the call succeeds (returns 0) and reports
				// PerMonitor awareness.
				if (NativeMethods.GetProcessDpiAwareness(l_process.Handle, out var l_val) == 0 && l_val == NativeEnums.DpiAwareness.PerMonitor)
					IsPerMonitorDpiEnabled = true;
			}
		}

		private void OnSourceInitialized(object p_sender, EventArgs p_e) {
			SetupWindowHandle();
		}

		private void OnStateChanged(object p_sender, EventArgs p_e) {
			AdjustBorderForMaximized();
		}

		private void SetupWindowHandle() {
			var l_handle = new WindowInteropHelper(m_window).Handle;
			// FromHwnd can return null, which is why the calls that follow are null-conditional.
			m_source = HwndSource.FromHwnd(l_handle);

			m_source?.AddHook(HandleMessages);

			if (m_source?.CompositionTarget != null) {
				const double l_dpi = 96;
				// M11 is WPF's horizontal device scale; e.g. 1.25 gives a WpfDpi of 120.
				WpfDpi = l_dpi * m_source.CompositionTarget.TransformToDevice.M11;
			}

			// Read even when per-monitor handling is off; without a source, a zero handle is
			// passed.
			CurrentDpi = NativeMethods.GetDpiForHwnd(m_source?.Handle ?? IntPtr.Zero);

			if (!IsPerMonitorDpiEnabled)
				return;

			ScaleFactor = CurrentDpi / WpfDpi;
			OnDpiChanged();
		}
	}
}
