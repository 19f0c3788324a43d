/*
 * Holds one log entry: level, message, exception text, logger, application, and system and user
 * names. It has no relations.
 */
namespace Velvenor.NetCim6.Entities
{
    using System;
    
    public partial class Log
    {
        public int ID { get; set; }
        public System.DateTime LogTime { get; set; }
        public System.DateTime CreationTime { get; set; }
        public string SystemName { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// The context's CleanupLogEntries takes separate maximum ages for debug and for other
        /// entries.
        /// </summary>
        public int LogLevel { get; set; }
        public string Application { get; set; }
        public string Logger { get; set; }
        public string Message { get; set; }
        public string Exception { get; set; }
    }
}
