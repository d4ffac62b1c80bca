using System;
using System.Runtime.InteropServices;

namespace LostAlphaConfigurator.Native {
	public static class NativeStructs {
		#region Public Types and Structures

		/// <summary>
		/// Sequential layout in this exact field order; CBSize is preset to the marshaled size,
		/// which the native monitor query requires.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public class MonitorInfo {
			#region Public Fields

			// ReSharper disable once InconsistentNaming
			// ReSharper disable once MemberCanBePrivate.Global
			public int CBSize = Marshal.SizeOf(typeof(MonitorInfo));

			// ReSharper disable once InconsistentNaming
			public Rectangle RCMonitor;

			// ReSharper disable once InconsistentNaming
			public Rectangle RCWork;

			// ReSharper disable once InconsistentNaming
			public int DWFlags;

			#endregion
		}

		/// <summary>
		/// Holds edges, not origin plus size: Left 100 and Right 1380 give Width 1280.
		/// </summary>
		public struct Rectangle {
			#region Public Fields

			public int Left;
			public int Top;
			public int Right;
			public int Bottom;

			#endregion

			#region Public Constructors

			public Rectangle(int p_left, int p_top, int p_right, int p_bottom) {
				Left = p_left;
				Top = p_top;
				Right = p_right;
				Bottom = p_bottom;
			}

			#endregion

			#region Public Properties

			public int Height => Bottom - Top;

			public int Width => Right - Left;

			#endregion
		}

		public struct Point {
			#region Public Fields

			public int X;
			public int Y;
			#endregion

			#region Public Constructors

			public Point(int p_x, int p_y) {
				X = p_x;
				Y = p_y;
			}

			#endregion

			#region Overrides

			/// <summary>
			/// Space-separated, so Point(3, 4) gives "3 4".
			/// </summary>
			public override string ToString() {
				return $"{X} {Y}";
			}

			#endregion
		}

		/// <summary>
		/// Order Left, Right, Top, Bottom differs from Rectangle and matches native MARGINS; do not
		/// reorder.
		/// </summary>
		public struct Margins {
			#region Public Fields

			public int Left;
			public int Right;
			public int Top;
			public int Bottom;

			#endregion
		}

		public struct MinMaxinfo {
			#region Public Fields

			// ReSharper disable once NotAccessedField.Global
			public Point PointReserved;
			// ReSharper disable once NotAccessedField.Global
			public Point PointMaxSize;
			// ReSharper disable once NotAccessedField.Global
			public Point PointMaxPosition;
			// ReSharper disable once NotAccessedField.Global
			public Point PointMinTrackSize;
			// ReSharper disable once NotAccessedField.Global
			public Point PointMaxTrackSize;

			#endregion
		}

		[Flags]
		// ReSharper disable once UnusedMember.Global
		// ReSharper disable once UnusedType.Global
		// ReSharper disable once InconsistentNaming
		internal enum SetWindowPosFlags {
			NOSIZE = 0x0001,
			NOMOVE = 0x0002,
			NOZORDER = 0x0004,
			NOREDRAW = 0x0008,
			NOACTIVATE = 0x0010,
			DRAWFRAME = 0x0020,
			/// <summary>
			/// Shares 0x0020 with DRAWFRAME, as NOREPOSITION shares 0x0200 with NOOWNERZORDER;
			/// either name may print.
			/// </summary>
			FRAMECHANGED = 0x0020,
			SHOWWINDOW = 0x0040,
			HIDEWINDOW = 0x0080,
			NOCOPYBITS = 0x0100,
			NOOWNERZORDER = 0x0200,
			NOREPOSITION = 0x0200,
			NOSENDCHANGING = 0x0400,
			DEFERERASE = 0x2000,
			ASYNCWINDOWPOS = 0x4000
		}

		#endregion
	}
}
