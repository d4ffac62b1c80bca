/*
 * Static service locator. The logger and the user.ltx manager exist from first use of the class,
 * while the view models stay null until Setup runs.
 */
using LostAlphaConfigurator.ViewModels;

namespace LostAlphaConfigurator.Services
{
    public static class IoC
    {
        #region Properties

        public static Logger LogFactory { get; } = new Logger();

        public static UserLtxManager UserLtxService { get; } = new UserLtxManager();

        public static MainViewModel MainViewModel { get; private set; }

        public static LaunchConfigViewModel LaunchConfigViewModel { get; private set; }

        public static ModsViewModel ModsViewModel { get; private set; }

        public static GameViewModel GameViewModel { get; private set; }

        public static GraphicsViewModel GraphicsViewModel { get; private set; }

        #endregion

        #region Methods

        public static void Setup()
        {
            LaunchConfigViewModel = new LaunchConfigViewModel();
            ModsViewModel = new ModsViewModel();
            GameViewModel = new GameViewModel();
            GraphicsViewModel = new GraphicsViewModel();
            // Created last, so the four tab view models are already assigned when its constructor
            // runs; calling Setup again replaces every instance.
            MainViewModel = new MainViewModel();
        }

        #endregion
    }
}
