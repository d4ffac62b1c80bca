/*
 * Provides a modal window, built from the NotificationBox XAML, in place of the standard message
 * box. Each static Show overload creates a window, picks its owner and position, fills in the
 * text, and adds buttons, an icon and a system sound. It then blocks in ShowDialog and returns the
 * result that the clicked button stored in m_result. ShowError adds a button next to OK that ends
 * the whole process. Image choices use the nested MessageBoxImage enum, which adds a Success value
 * and, inside this class, hides the WPF enum of the same name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LostAlphaConfigurator.Helpers;

namespace LostAlphaConfigurator.Controls
{
    /// <summary>
    /// Interaction logic for NotificationBox.xaml
    /// </summary>
    public partial class NotificationBox : Window
    {
        /// <summary>
        /// This is the result returned by the Show methods. Button handlers set it before the
        /// dialog closes, and it stays at its default None when the window is closed some other
        /// way.
        /// </summary>
        private MessageBoxResult m_result;

        public NotificationBox()
        {
            InitializeComponent();

            // Добавляем обработчик для событий
            CloseButton.Click += (p_sender, p_args) =>
            {
                // The window's own close button reports None, the same as closing without pressing
                // any button.
                m_result = MessageBoxResult.None;
                this.DialogResult = true;
                this.Close();
            };
        }

        /// <summary>
        /// Shows a plain message with no caption: one OK button, no icon and a beep. Like every
        /// overload, it blocks until the dialog closes.
        /// </summary>
        public static MessageBoxResult Show(string p_message)
        {
            var l_box = new NotificationBox()
            {
                Title = string.Empty,
            };
            // The main window becomes the owner only while it is visible, and the box is centred
            // over it. Otherwise, for example before the main window is shown, the box has no
            // owner and is centred on the screen.
            l_box.Owner = (System.Windows.Application.Current.MainWindow?.IsVisible ?? false) ? System.Windows.Application.Current.MainWindow : null;
            l_box.WindowStartupLocation = (System.Windows.Application.Current.MainWindow?.IsVisible ?? false) ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            l_box.MessageContainer.Text = p_message;
            l_box.AddButtons(MessageBoxButton.OK);
            l_box.AddImage(MessageBoxImage.None);
            l_box.PlaySound(MessageBoxImage.None);
            l_box.ShowDialog();

            return l_box.m_result;
        }

        /// <summary>
        /// Works like the one-argument overload but sets the caption as the window title.
        /// </summary>
        public static MessageBoxResult Show(string p_message, string p_caption)
        {
            var l_box = new NotificationBox()
            {
                Title = p_caption,
            };
            l_box.Owner = (System.Windows.Application.Current.MainWindow?.IsVisible ?? false) ? System.Windows.Application.Current.MainWindow : null;
            l_box.WindowStartupLocation = (System.Windows.Application.Current.MainWindow?.IsVisible ?? false) ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            l_box.MessageContainer.Text = p_message;
            l_box.AddButtons(MessageBoxButton.OK);
            l_box.AddImage(MessageBoxImage.None);
            l_box.PlaySound(MessageBoxImage.None);
            l_box.ShowDialog();

            return l_box.m_result;
        }

        /// <summary>
        /// Lets the caller choose the button set. Any MessageBoxButton value outside the four
        /// handled in AddButtons throws ArgumentException before the window is shown.
        /// </summary>
        public static MessageBoxResult Show(string p_message, string p_caption, MessageBoxButton p_buttons)
        {
            var l_box = new NotificationBox()
            {
                Title = p_caption,
            };
            l_box.Owner = (System.Windows.Application.Current.MainWindow?.IsVisible ?? false) ? System.Windows.Application.Current.MainWindow : null;
            l_box.WindowStartupLocation = (System.Windows.Application.Current.MainWindow?.IsVisible ?? false) ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            l_box.MessageContainer.Text = p_message;
            l_box.AddButtons(p_buttons);
            l_box.AddImage(MessageBoxImage.None);
            l_box.PlaySound(MessageBoxImage.None);
            l_box.ShowDialog();

            return l_box.m_result;
        }

        /// <summary>
        /// The image value also picks the icon and the sound; for example, Warning loads the
        /// warning drawing and plays the Exclamation sound.
        /// </summary>
        public static MessageBoxResult Show(string p_message, string p_caption, MessageBoxButton p_buttons, MessageBoxImage p_image)
        {
            var l_box = new NotificationBox()
            {
                Title = p_caption,
            };
            l_box.Owner = (System.Windows.Application.Current.MainWindow?.IsVisible ?? false) ? System.Windows.Application.Current.MainWindow : null;
            l_box.WindowStartupLocation = (System.Windows.Application.Current.MainWindow?.IsVisible ?? false) ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            l_box.MessageContainer.Text = p_message;
            l_box.AddButtons(p_buttons);
            l_box.AddImage(p_image);
            l_box.PlaySound(p_image);
            l_box.ShowDialog();

            return l_box.m_result;
        }

        /// <summary>
        /// Shows an error box with two buttons: one that terminates the application, and OK, which
        /// is the Enter default and returns OK.
        /// </summary>
        public static MessageBoxResult ShowError(string p_message, string p_caption)
        {
            var l_box = new NotificationBox()
            {
                Title = p_caption
            };
            l_box.Owner = (System.Windows.Application.Current.MainWindow?.IsVisible ?? false) ? System.Windows.Application.Current.MainWindow : null;
            l_box.WindowStartupLocation = (System.Windows.Application.Current.MainWindow?.IsVisible ?? false) ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            l_box.MessageContainer.Text = p_message;
            // The exit button is added before OK, so it comes first in ButtonContainer.
            l_box.AddExitButton(LocalizationHelper.GetLocalizationString("NotificationBox.CloseApplication"));
            l_box.AddButton("OK", MessageBoxResult.OK, false, true);
            l_box.AddImage(MessageBoxImage.Error);
            l_box.PlaySound(MessageBoxImage.Error);
            l_box.ShowDialog();

            return l_box.m_result;
        }

        /// <summary>
        /// Adds one button that stores its result and closes the dialog. Setting p_isCancel lets
        /// Escape click it, and setting p_isEnter lets Enter click it.
        /// </summary>
        private void AddButton(string p_text, MessageBoxResult p_result, bool p_isCancel = false, bool p_isEnter = false)
        {
            var l_button = new System.Windows.Controls.Button()
            {
                Content = p_text,
                IsCancel = p_isCancel,
                IsDefault = p_isEnter,
                Margin = new Thickness(10, 0, 0, 0),
                MinHeight = 25,
                MinWidth = 75,
            };

            l_button.Click += (p_o, p_args) =>
            {
                m_result = p_result;
                // Setting DialogResult on a window shown with ShowDialog closes it, so no Close
                // call is needed. ShowDialog then returns, and the Show method reads m_result.
                DialogResult = true;
            };

            this.ButtonContainer.Children.Add(l_button);
        }

        /// <summary>
        /// This button has no result. Clicking it calls Environment.Exit(2), which ends the process
        /// with exit code 2 instead of returning from ShowDialog.
        /// </summary>
        private void AddExitButton(string p_text)
        {
            var l_button = new System.Windows.Controls.Button()
            {
                Content = p_text,
                Margin = new Thickness(10, 0, 0, 0),
                MinHeight = 25,
                MinWidth = 75,
            };

            l_button.Click += (p_o, p_args) =>
            {
                Environment.Exit(2);
            };

            this.ButtonContainer.Children.Add(l_button);
        }

        /// <summary>
        /// Maps the WPF button set to buttons in a fixed order, with localized captions for all but
        /// OK. The first button is always the Enter default. The last button is the Escape cancel
        /// button, except for OK alone, which has none.
        /// </summary>
        private void AddButtons(MessageBoxButton p_buttons)
        {
            switch (p_buttons)
            {
                case MessageBoxButton.OK:
                    AddButton("OK", MessageBoxResult.OK, false, true);
                    break;
                case MessageBoxButton.OKCancel:
                    AddButton("OK", MessageBoxResult.OK, false, true);
                    AddButton(LocalizationHelper.GetLocalizationString("NotificationBox.Cancel"), MessageBoxResult.Cancel, true);
                    break;
                case MessageBoxButton.YesNo:
                    AddButton(LocalizationHelper.GetLocalizationString("NotificationBox.Yes"), MessageBoxResult.Yes, false, true);
                    AddButton(LocalizationHelper.GetLocalizationString("NotificationBox.No"), MessageBoxResult.No, true);
                    break;
                case MessageBoxButton.YesNoCancel:
                    AddButton(LocalizationHelper.GetLocalizationString("NotificationBox.Yes"), MessageBoxResult.Yes, false, true);
                    AddButton(LocalizationHelper.GetLocalizationString("NotificationBox.No"), MessageBoxResult.No);
                    AddButton(LocalizationHelper.GetLocalizationString("NotificationBox.Cancel"), MessageBoxResult.Cancel, true);
                    break;
                default:
                    throw new ArgumentException("Unknown button value", nameof(p_buttons));
            }
        }

        /// <summary>
        /// Picks an icon drawing from the window's resources, and FindResource throws if a key is
        /// missing. None, and any other unlisted value, collapses the image element.
        /// </summary>
        private void AddImage(MessageBoxImage p_image)
        {
            switch (p_image)
            {
                case MessageBoxImage.Error:
                    this.ImageMessage.Source = (DrawingImage)this.FindResource("ErrorIconDrawingImage");
                    break;

                case MessageBoxImage.Warning:
                    this.ImageMessage.Source = (DrawingImage)this.FindResource("WarningDrawingImage");
                    break;

                case MessageBoxImage.Question:
                    this.ImageMessage.Source = (DrawingImage)this.FindResource("HelpIconDrawingImage");
                    break;

                case MessageBoxImage.Info:
                    this.ImageMessage.Source = (DrawingImage)this.FindResource("InfoIconDrawingImage");
                    break;

                case MessageBoxImage.Success:
                    this.ImageMessage.Source = (DrawingImage)this.FindResource("OkIconDrawingImage");
                    break;

                default:
                    this.ImageMessage.Visibility = System.Windows.Visibility.Collapsed;
                    break;
            }
        }

        /// <summary>
        /// Every enum value plays a system sound; None, Question and Success all use Beep.
        /// </summary>
        private void PlaySound(MessageBoxImage p_image)
        {
            switch (p_image)
            {
                case MessageBoxImage.Error:
                    System.Media.SystemSounds.Hand.Play();
                    break;

                case MessageBoxImage.Warning:
                    System.Media.SystemSounds.Exclamation.Play();
                    break;

                case MessageBoxImage.Info:
                    System.Media.SystemSounds.Asterisk.Play();
                    break;

                case MessageBoxImage.None:
                case MessageBoxImage.Question:
                case MessageBoxImage.Success:
                    System.Media.SystemSounds.Beep.Play();
                    break;
            }
        }

        /// <summary>
        /// Defines this window's own icon list, separate from the WPF enum. Values are numbered
        /// from 0 in declaration order, and AddImage and PlaySound switch on these members.
        /// </summary>
        public enum MessageBoxImage
        {
            None = 0,
            Error,
            Warning,
            Question,
            Info,
            Success,
        }
    }
}
