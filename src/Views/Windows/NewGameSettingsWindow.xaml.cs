/*
 * Dialog window that shows a new-game settings view model. It is owned by the main window, and its
 * OK button closes it with a true dialog result.
 */
using System.Windows;
using LostAlphaConfigurator.ViewModels;

namespace LostAlphaConfigurator.Views.Windows
{
   public partial class NewGameSettingsWindow : Window
   {
      #region Constructor
      public NewGameSettingsWindow(NewGameSettingsViewModel p_settingsWindowModel)
      {
         this.InitializeComponent();

         this.Owner = System.Windows.Application.Current.MainWindow;

         this.DataContext = p_settingsWindowModel;
      }
      #endregion

      #region Event Handlers
      private void OkButton_Click(object p_sender, RoutedEventArgs p_args)
      {
         // Setting DialogResult closes a window shown with ShowDialog and makes that call return
         // true.
         this.DialogResult = true;
      }
      #endregion
   }
}
