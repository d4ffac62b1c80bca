/*
 * Lets a window be brought forward by a window message. Once the window has a handle, a hook
 * watches for NativeMethods.WmShowme; on receiving it, the hook restores a minimized window to its
 * last non-minimized state and activates it, while StateChanged keeps that state current.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using LostAlphaConfigurator.Native;

namespace LostAlphaConfigurator.Helpers
{
    public class SingleInstanceHelper
    {
        private readonly Window _window;
        /// <summary>
        /// Starts as Normal, the enum's default value, so a window that goes straight to Minimized
        /// is restored to Normal.
        /// </summary>
        private WindowState _lastState;

        public SingleInstanceHelper(Window p_window)
        {
            _window = p_window;
            // The hook can only be added after SourceInitialized, because only then does the
            // window have an HWND.
            _window.SourceInitialized += Window_SourceInitialized;
            _window.StateChanged += Window_StateChanged;
        }

        public static SingleInstanceHelper ApplyToWindow(Window p_window)
        {
            return new SingleInstanceHelper(p_window);
        }

        private IntPtr HandleMessages(IntPtr p_hWnd, int p_msg, IntPtr p_wParam,
            IntPtr p_lParam, ref bool p_handled)
        {
            if (p_msg == NativeMethods.WmShowme)
            {
                if (_window.WindowState == WindowState.Minimized)
                {
                    _window.WindowState = _lastState;
                }

                _window.Activate();
            }
            // Returning zero without setting p_handled leaves the message to normal processing.
            return IntPtr.Zero;
        }

        private void Window_StateChanged(object p_sender, EventArgs p_args)
        {
            if (_window.WindowState != WindowState.Minimized)
            {
                _lastState = _window.WindowState;
            }
        }

        private void Window_SourceInitialized(object p_sender, EventArgs p_e)
        {
            var l_source = HwndSource.FromHwnd(new WindowInteropHelper(_window).Handle);
            l_source?.AddHook(HandleMessages);
        }
    }
}
