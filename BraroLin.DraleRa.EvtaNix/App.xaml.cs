/*
 * Starts the program. log4net is set to append to a local log file, the version is logged,
 * settings are loaded and the database's product categories are checked, and the program shuts
 * down if that check fails. Otherwise updates are checked and the marking window opens on a new
 * shared model as MainWindow.
 */
using System.Windows;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.EvtaNix.View;
using BraroLin.DraleRa.EvtaNix.ViewModel;

namespace BraroLin.DraleRa.EvtaNix
{
    /// <summary>
    /// Запуск программы: журнал, настройки, база данных, общая модель и главное окно маркировки.
    /// </summary>
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            var layout = new PatternLayout("%date [%thread] %-5level %logger - %message%newline");
            layout.ActivateOptions();
            // MinimalLock holds the log file only while each entry is written, so other processes
            // can open it between writes.
            var appender = new FileAppender
            {
                File = CommonModel.LocalPaths.Instance.LogFile,
                AppendToFile = true,
                LockingModel = new FileAppender.MinimalLock(),
                Layout = layout
            };
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);

            var log = LogManager.GetLogger(typeof(App));
            log.Info($"Запуск программы. Версия: {VersionConsts.VersionString}");

            var settings = Settings.Instance;

            if (!SystemTablesService.CheckProductCategories(out string serviceError))
            {
                Utils.ShowErrorMessage($"Ошибка при открытии базы данных: {serviceError}");
                // Shutdown does not end this method, so the return is what keeps the window from
                // opening.
                Shutdown();
                return;
            }
            UpdateService.CheckUpdates(log);

            var model = new CommonModel();

            // Номер категории в базе на единицу больше номера категории в настройках
            var window = new DemoMilkWindow(model);
            window.DataContext = new DemoMilkViewModel(model, (int)settings.SelectedProductCategory + 1, 0);
            MainWindow = window;
            window.Show();
        }
    }
}
