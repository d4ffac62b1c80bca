/*
 * Code-behind for the mods view; it only loads the XAML.
 */
using System.Windows.Controls;

namespace LostAlphaConfigurator.Views
{
   public partial class ModsView : UserControl
   {
      #region Constructor
      public ModsView()
      {
         this.InitializeComponent();
      }
      #endregion
   }
}
