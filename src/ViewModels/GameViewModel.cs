/*
 * Game settings tab view model whose only own setting points its inherited property handling at
 * the "Game.ini" file.
 */
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Models.Properties;
using static LostAlphaConfigurator.Services.IoC;
using LostAlphaConfigurator.ViewModels.Base;
using LostAlphaConfigurator.Views.Windows;

namespace LostAlphaConfigurator.ViewModels
{
   public class GameViewModel : BasePropertyViewModel
   {
      #region Properties

      public override string Filename { get; } = "Game.ini";

      #endregion
	}
}
