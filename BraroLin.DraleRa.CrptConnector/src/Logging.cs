/*
 * Supplies log4net loggers and configures log4net on the first call that finds the repository
 * unconfigured. The configuration file is read from beside the assembly, and the library version
 * is logged once.
 */
using System.IO;
using System.Reflection;
using log4net;
using log4net.Config;

namespace BraroLin.DraleRa.CrptConnector
{
    internal static class Logging
    {
        internal static ILog GetLogger(System.Type type)
        {
            if (!LogManager.GetRepository().Configured)
            {
                // The path is the first module's full path with ".config" appended, so "X.dll"
                // reads "X.dll.config".
                var confPath = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName + ".config";
                XmlConfigurator.Configure(new FileInfo(confPath));
                LogManager.GetLogger(typeof(Logging)).Info($"Инициализирована библиотека CrptConnector. Версия: {VersionConsts.VersionString}");
            }

            return LogManager.GetLogger(type);
        }
    }
}
