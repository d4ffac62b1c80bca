/*
 * Win32 constants for P/Invoke: SetWindowPos flags combined as bits, process DPI awareness levels,
 * and DPI awareness context pseudo-handles given as negative values.
 */
using System;

namespace LostAlphaConfigurator.Native {
	public static class NativeEnums {
		[Flags]
		public enum WindowPosFlags : uint {
			NoZOrder = 0x0004,
			NoActivate = 0x0010,
			NoOwnerZOrder = 0x0200
		}

		public enum DpiAwareness {
			Unaware = 0,
			SystemAware = 1,
			PerMonitor = 2
		}

		/// <summary>
		/// DPI_AWARENESS_CONTEXT handle values
		/// </summary>
		public enum DpiAwarenessContext {
			DpiAwarenessContextSystemAware = -2,
			DpiAwarenessContextPerMonitorAware = -3
		}
	}
}
