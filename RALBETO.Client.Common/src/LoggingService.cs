/*
 * Hands out log4net loggers from a lazily created singleton. The first GetLogger call made while
 * no loggers exist configures log4net from ClientPaths.LogConfigurationFile, and ConfigureAndWatch
 * reloads it when that file changes.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;
using RALBETO.Client.Common.Global;

namespace RALBETO.Client.Common
{
    public class LoggingService
    {
        private LoggingService()
        {
        }

        public static LoggingService Instance
        {
            get
            {
                return _singleton.Value;
            }
        }

        public ILog GetLogger(Type type)
        {
            var loggers = LogManager.GetCurrentLoggers();
            if (loggers.Length > 0)
            {
                return LogManager.GetLogger(type);
            }

            var path = new FileInfo(ClientPaths.Instance.LogConfigurationFile);
            XmlConfigurator.ConfigureAndWatch(path);

            return LogManager.GetLogger(type);
        }

        public ILog GetLogger(Type type, string configFilePath)
        {
            // Configures log4net from the given file on every call, whatever was configured
            // before.
            XmlConfigurator.ConfigureAndWatch(new FileInfo(configFilePath));

            return LogManager.GetLogger(type);
        }

        private static readonly Lazy<LoggingService> _singleton = new Lazy<LoggingService>(() => new LoggingService());
    }
}
