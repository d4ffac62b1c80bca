/*
 * Code-behind of the main window; its constructor applies the single-instance and per-monitor DPI
 * helpers before the XAML content is built.
 */
using System.Windows;
using LostAlphaConfigurator.Helpers;

namespace LostAlphaConfigurator
{
    public partial class MainWindow : Window
    {
        #region Constructor

        public MainWindow()
        {
            SingleInstanceHelper.ApplyToWindow(this);
            PerMonitorDpiWindow.ApplyToWindow(this);
            InitializeComponent();
        }

        #endregion
    }
}
