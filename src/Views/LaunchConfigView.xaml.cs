/*
 * Code-behind for the launch configuration view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace LostAlphaConfigurator.Views
{
   public partial class LaunchConfigView : UserControl
   {
      #region Constructor
      public LaunchConfigView()
      {
         this.InitializeComponent();
      }
      #endregion
   }
}
