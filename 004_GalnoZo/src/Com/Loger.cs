/*
 * Loger wraps one log4net logger named "GalnoZo". The public Lazy instance builds it on first
 * access and reads the log4net configuration at that moment. Each method passes its message, and
 * any exception, straight to that logger. The three-argument Error chooses the log4net method from
 * the given LogLevels value.
 */
using System;
using log4net;

namespace GalnoZo.Com
{
    public enum LogLevels
    {
        Debug,
        Info,
        Warn,
        Error,
        Fatal
    }

    /// <summary>
    /// The service's log, over log4net as app.config sets it up; made on first use.
    /// </summary>
    public class Loger
    {
        /// <summary>
        /// Lazy with a factory is thread-safe by default, so the constructor and its configuration
        /// run only once, even when several threads touch instance.Value together.
        /// </summary>
        public static readonly Lazy<Loger> instance = new Lazy<Loger>(() => new Loger());

        private readonly ILog log;

        private Loger()
        {
            // Reads the log4net settings from the application's configuration file before the
            // logger is fetched.
            log4net.Config.XmlConfigurator.Configure();
            log = LogManager.GetLogger("GalnoZo");
        }

        public void Info(string message)
        {
            log.Info(message);
        }

        public void Error(string message)
        {
            log.Error(message);
        }

        public void Error(string message, Exception exception)
        {
            log.Error(message, exception);
        }

        /// <summary>
        /// Logs the error at the level given.
        /// </summary>
        public void Error(string message, Exception exception, LogLevels level)
        {
            switch (level)
            {
                case LogLevels.Debug:
                    log.Debug(message, exception);
                    break;
                case LogLevels.Info:
                    log.Info(message, exception);
                    break;
                case LogLevels.Warn:
                    log.Warn(message, exception);
                    break;
                case LogLevels.Fatal:
                    log.Fatal(message, exception);
                    break;
                // Catches LogLevels.Error and any value outside the enum; for example,
                // (LogLevels)9 is logged as an error.
                default:
                    log.Error(message, exception);
                    break;
            }
        }
    }
}
