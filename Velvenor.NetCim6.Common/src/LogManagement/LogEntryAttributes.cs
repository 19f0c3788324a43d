using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.LogManagement
{
    /// <summary>
    /// Diagnosedienst: Struktur der Datensätze in der Logdatei.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LogEntry))]
    public class LogEntryAttributes
    {
        /// <summary>
        /// Zeitstempel des Logeintrags
        /// </summary>
        [DataMember]
        public DateTime LogTime
        {
            get; set;
        }

        /// <summary>
        /// Bezeichnung der Level-Klasse
        /// </summary>
        [DataMember]
        public string LogLevelName
        {
            get; set;
        }

        /// <summary>
        /// Name der Anwendung, die den Logeintrag verursacht
        /// </summary>
        [DataMember]
        public string Application
        {
            get; set;
        }

        /// <summary>
        /// Name der Instanz der Anwendung, die den Logeintrag verursacht
        /// </summary>
        [DataMember]
        public string Logger
        {
            get; set;
        }

        /// <summary>
        /// Detailierte Logbeschreibung
        /// </summary>
        [DataMember]
        public string Message
        {
            get; set;
        }

        /// <summary>
        /// Falls exception-verursacht, hier ist der Stack Trace
        /// </summary>
        [DataMember]
        public string Exception
        {
            get; set;
        }

        /// <summary>
        /// Equals implementation. 
        /// <seealso cref="object.Equals(object)"/>
        /// </summary>
        /// <param name="obj">Die zugehörige Instanz</param>
        /// <returns>true, falls identisch zur gegebenen Instanz, false sonst</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            var other = obj as LogEntryAttributes;

            if (other == null)
                return false;

            // All fields must match, including the exact timestamp down to the tick; string
            // comparisons are culture-sensitive and case-sensitive.
            return other.LogTime == LogTime &&
                string.Compare(other.LogLevelName, LogLevelName) == 0 &&
                string.Compare(other.Application, Application) == 0 &&
                string.Compare(other.Logger, Logger) == 0 &&
                string.Compare(other.Message, Message) == 0 &&
                string.Compare(other.Exception, Exception) == 0;
        }

        /// <summary>
        /// Gets the hash code of the instance.
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // XOR of the member hashes; null strings count as 0, matching Equals where null equals
            // null.
            return LogTime.GetHashCode() ^
                (LogLevelName != null ? LogLevelName.GetHashCode() : 0) ^
                (Application != null ? Application.GetHashCode() : 0) ^
                (Logger != null ? Logger.GetHashCode() : 0) ^
                (Message != null ? Message.GetHashCode() : 0) ^
                (Exception != null ? Exception.GetHashCode() : 0);
        }
    }
}
