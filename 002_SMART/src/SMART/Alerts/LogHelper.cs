/*
 * Wraps one static NLog logger in static helpers that write a message, an exception or both at
 * info, error or debug level. Each helper catches any exception thrown by the logging call and
 * discards it, so a logging failure does not propagate to the caller.
 */
using NLog;
using System;


namespace SMART.Alerts
{
    public class LogHelper
    {
        /// <summary>
        /// GetCurrentClassLogger names the logger after LogHelper itself, so every entry carries
        /// this class's name, not the caller's.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Reflects the live NLog configuration; callers can check it before building costly debug
        /// text.
        /// </summary>
        public static bool IsDebugEnabled => Logger.IsDebugEnabled;

        public static void LogInfo(string message)
        {
            try
            {
                Logger.Info(message);
            }
            catch (Exception ex)
            {
                //do
                //Nothing
            }
        }

        public static void LogError(Exception ex)
        {
            try
            {
                Logger.Error(ex);
            }
            catch (Exception e)
            {
                //do
                //Nothing
            }
        }

        public static void LogError(string message)
        {
            try
            {
                Logger.Error(message);
            }
            catch (Exception ex)
            {
                //do
                //Nothing
            }
        }

        public static void LogError(string message, Exception ex)
        {
            try
            {
                // NLog's overload takes the exception first, then the message.
                Logger.Error(ex, message);
            }
            catch (Exception e)
            {
                //do
                //Nothing
            }
        }

        public static void LogDebug(string message)
        {
            try
            {
                Logger.Debug(message);
            }
            catch (Exception e)
            {
                //do
                //Nothing
            }
        }
    }
}
