using log4net;
using System.Web;

namespace Velvenor.NetcimGui.Utils.Log
{
    /// <summary>
    /// Logger for the CIM GUI
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// All error output goes through WriteErrorToFile.
        /// </summary>
        public static void WriteError(string str)
        {
            WriteErrorToFile(str);
        }

        /// <summary>
        /// The message is formatted here with string.Format, so braces in str must be valid format
        /// items.
        /// </summary>
        public static void WriteErrorFormat(string str, params object[] objs)
        {
            WriteError(string.Format(str, objs));
        }

        /// <summary>
        /// Writes given error message string to log file.
        /// </summary>
        /// <param name="str">The error message.</param>
        private static void WriteErrorToFile(string str)
        {
            // The logger is named after the Logger type, so every message shares one log4net
            // logger regardless of its caller.
            var logger = LogManager.GetLogger(typeof(Logger));
            logger.Error(str);
        }

        /// <summary>
        /// Writes given info message string to log file.
        /// </summary>
        /// <param name="str">The info message.</param>
        public static void WriteInfoFormat(string str, params object[] objs)
        {
            var logger = LogManager.GetLogger(typeof(Logger));
            // log4net does the formatting, so objs are used only when Info is enabled.
            logger.InfoFormat(str, objs);
        }

        public static void WriteInfo(string str)
        {
            var logger = LogManager.GetLogger(typeof(Logger));
            logger.Info(str);
        }

        public static void WriteDebug(string str)
        {
            var logger = LogManager.GetLogger(typeof(Logger));
            logger.Debug(str);
        }
    }
}
