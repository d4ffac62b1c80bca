/*
 * Runs the configurator as a single instance. The first process owns the named mutex; a later one
 * broadcasts WmShowme and shuts down. The first instance sets up IoC, turns on developer mode when
 * "-developer" is among the arguments, and restores the saved channel ids. It picks Russian when
 * the system UI language is Russian and English otherwise, then shows the main window. Both view
 * models' Init then run on thread-pool tasks while the update check starts. On exit the channel
 * ids are written back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using LostAlphaConfigurator.Helpers;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.Native;
using LostAlphaConfigurator.Services;

namespace LostAlphaConfigurator
{
    public partial class App : Application
    {
        #region Fields

        /// <summary>
        /// Static, so the mutex stays referenced for the whole process; passing true lets the first
        /// process own it.
        /// </summary>
        public static Mutex Mutex;

        #endregion

        #region Overrides

        protected override void OnStartup(StartupEventArgs p_args)
        {
            Mutex = new Mutex(true, "LostAlphaConfigurator", out var l_isFirstInstance);
            if (!l_isFirstInstance)
            {
                NativeMethods.PostMessage(NativeMethods.HwndBroadcast, NativeMethods.WmShowme, IntPtr.Zero, IntPtr.Zero);
                Shutdown();
                return;
            }

            base.OnStartup(p_args);

            IoC.Setup();
            IoC.LaunchConfigViewModel.DeveloperArg = p_args.Args.Contains("-developer");
            // One integer per non-blank line, so lines "3", "", "7" give [3, 7]; a non-numeric
            // line makes int.Parse throw here.
            IoC.ModsViewModel.EnabledChannels = File.Exists(PathHelper.EnabledChannels)
                ? File.ReadAllLines(PathHelper.EnabledChannels).Where(p_line => !string.IsNullOrWhiteSpace(p_line)).Select(int.Parse).ToList()
                : new List<int>();
            IoC.MainViewModel.Language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ru" ? Language.Russian : Language.English;

            MainWindow = new MainWindow { DataContext = IoC.MainViewModel };
            MainWindow.Show();

            // The tasks are not awaited, so the window shows before loading ends.
            Task.Run(() => IoC.LaunchConfigViewModel.Init());
            Task.Run(() => IoC.ModsViewModel.Init());
            IoC.MainViewModel.CheckUpdate();
        }

        protected override void OnExit(ExitEventArgs p_args)
        {
            // OnExit also runs for a second instance, which returned before IoC.Setup and the
            // channel load; the null checks skip the write when no list exists.
            if (IoC.ModsViewModel?.EnabledChannels != null)
            {
                File.WriteAllLines(PathHelper.EnabledChannels, IoC.ModsViewModel.EnabledChannels.Select(p_id => p_id.ToString()));
            }

            base.OnExit(p_args);
        }

        #endregion
    }
}
