/*
 * Starts the application in two phases and moves the desktop data directory to its new name.
 * SystemConfig runs from Unity right after assemblies load. Outside the MPTT build it claims the
 * single-instance lock, then configures logging, creates the build config and loads AppConfig, and
 * it quits with -1 on any exception. Init, called later, repeats the logging and config setup,
 * runs the data directory rename, initializes translations and then runs the bootstrapper. The
 * bootstrapper's Configure registers the logging manager, the container configurers and the event
 * aggregator, and Quitting reverses the window and single-instance setup.
 */
using System;
using System.IO;
using Caliburn.Micro;
using NLog;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Platform.Windows;
using Sydenor.Backend.Settings;
using Sydenor.Utils;
using Sydenor.Translation;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils;
using PeldaRia.Utils.IO;
using UnityEngine;
using Backtrace.Unity;
using ApplicationUtils = PeldaRia.Utils.ApplicationUtils;

namespace Sydenor.Backend
{
    public class AppBootstrapper : UnityBootstrapperBase
    {
        /// <summary>
        /// Shared by the static phases and the instance overrides; Configure and Quitting write to
        /// it without a null check, so one of the static phases must have set it first.
        /// </summary>
        private static ILogger log;

        /// <summary>
        /// Outcome of UpdateToSydenorDesktop, logged by Init; UpdateToSydenor returns None on
        /// platforms other than macOS and Windows.
        /// </summary>
        private enum NameChangeStatus
        {
            None,
            FirstInstall,
            AlreadyUpdated,
            JustUpdated,
            Error
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
        public static void SystemConfig()
        {
            try
            {
                if (!PeldaRia.Configurations.SystemConfig.IsMpttAppMacro)
                {
                    if (!WindowsAppSingleton.StartAsSingletonApp())
                    {
                        ApplicationUtils.Quit(-1);
                    }
                }
                
                LoggerConfigurator.Configure();

                log = SydenorLogger.GetLogger(typeof(AppBootstrapper));

                var cnf = BuildConfig.GetInstance();
                
                AppConfig.Load();
            }
            catch (Exception e)
            {
                // The exception can come before the logger exists, so Unity's own console logging
                // is the fallback.
                if (log != null)
                    log.Fatal(e, "Backend init failed: " + e.StrictToString());
                else
                    Debug.LogException(e);

                ApplicationUtils.Quit(-1);
            }
        }



        private static bool initialized;
        private static bool initializing;

        public static void Init()
        {
            // initializing is set before any work is done and is never cleared, so every call
            // after the first returns here.
            if (initialized || initializing)
            {
                return;
            }

            initializing = true;

            LoggerConfigurator.Configure();
            
            AppConfig.Load();

            log = SydenorLogger.GetLogger(typeof(AppBootstrapper));
            
            // The rename reads log and AppConfig.DataDir, so it must come after the two steps
            // above.
            var result = UpdateToSydenor();
            log.Info($"Name update result: {result}");

            I18nUtils.Init();

            try
            {
                new AppBootstrapper().Initialize();
            }
            catch (Exception ex)
            {
                log.Error(ex, "Initialize failed: " + ex.Message);
                throw;
            }
            
            initialized = true;
        }
        

        private static NameChangeStatus UpdateToSydenor()
        {
            var cnf = BuildConfig.GetInstance();
            if (cnf.IsOsx || cnf.IsWin)
                return UpdateToSydenorDesktop();
            return NameChangeStatus.None;
        }

        private static NameChangeStatus UpdateToSydenorDesktop()
        {
            string dirName;
            // The folder name under the company directory depends on the build type, so dev, debug
            // and release data are moved separately.
            if (PeldaRia.Configurations.SystemConfig.IsDevBuildMacro)
                dirName = "Sydenor AR Dev";
            else if (PeldaRia.Configurations.SystemConfig.IsDebugBuildMacro)
                dirName = "Sydenor AR Debug";
            else
                dirName = "Sydenor AR";

            // If the target data directory already exists, the move counts as done and nothing is
            // touched.
            if (Directory.Exists(AppConfig.DataDir))
                return NameChangeStatus.AlreadyUpdated;


            string oldApBpath = BuildConfig.GetInstance().ApplicationDataPath;
            var oldApBpathNorm = (Path.GetFullPath(oldApBpath).TrimEnd('\\', '/')).ReplaceDirSeparator();

            var csn = Path.Combine(Application.companyName, Application.productName).TrimEnd('\\', '/');
            
            // The application data path must end in company/product, or the string replacement
            // below could not derive the old paths from it.
            if (!oldApBpathNorm.EndsWith(csn))
            {
                log.Error("Too old application directory: " + oldApBpath);
                return NameChangeStatus.Error;
            }

            var apBpathNorm = Path.GetFullPath(AppConfig.DataDir).TrimEnd('\\', '/').ReplaceDirSeparator();
            
            var pcsn = Path.Combine(Application.companyName, dirName).TrimEnd('\\', '/');

            // Replacing the company/product segment with company/dirName gives the old location;
            // for example, Company/NewName/data becomes Company/Sydenor AR/data.
            string oldDataPath = apBpathNorm.Replace(csn, pcsn);
            if (!Directory.Exists(oldDataPath))
            {
                log.Info("First install, directory not exist: " + oldDataPath);
                return NameChangeStatus.FirstInstall;
            }

            try
            {
                // A failed move returns Error and leaves the old data where it was; a missing old
                // directory was already handled above as a first install.
                Directory.Move(oldDataPath, apBpathNorm);
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to move dir " + oldDataPath + ": " + e.Message);
                return NameChangeStatus.Error;
            }

            // For example, with company C and product P, an application data path ending in C/P
            // maps to one ending in C/Sydenor AR. This old directory is deleted recursively, and a
            // failure here is only logged, so the result is still JustUpdated.
            var oldDir = oldApBpathNorm.Replace(csn, pcsn);
            try
            {
                Directory.Delete(oldDir, true);
            }
            catch (Exception e)
            {
                log.Error(e, "Unable to remove dir " + oldDir + ": " + e.Message);
            }

            return NameChangeStatus.JustUpdated;
        }

        public override void Configure(SimpleContainer container)
        {
            var cnf = BuildConfig.GetInstance();
            
            log.Info("AppBootstrapper.Configure, version: " + AppConfig.Version);
            
            
            var loggingManager = new LoggingManager(cnf);
            container.Instance<ILoggingManager>(loggingManager);
            
            PeldaRia.fastJSONConfigurer.Configure();

            AddConfigurer(new Backend.ContainerConfigurer(cnf));
            
            AddConfigurer(new UI.ContainerConfigurer());
            container.Singleton<IEventAggregator, EventAggregator>();

            // Called last, after the logging manager, both configurers and the event aggregator
            // have been registered.
            base.Configure(container);
        }

        public AppBootstrapper()
        {
        }

        public override void Quitting(SimpleContainer container)
        {
            log.Info("AppBootstrapper.Quitting");
            base.Quitting(container);

            UnityEngine.Screen.fullScreen = false;

            WindowsSysCall.HideUnityMainWindow();

            // The single-instance lock is released under the same condition under which
            // SystemConfig acquired it.
            if (!PeldaRia.Configurations.SystemConfig.IsMpttAppMacro)
            {
                WindowsAppSingleton.StopAsSingletonApp();
            }
        }
    }
}
