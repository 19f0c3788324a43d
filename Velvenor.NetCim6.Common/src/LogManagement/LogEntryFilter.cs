/*
 * Holds optional search criteria for log entries: an ID, two log time bounds, system name, level,
 * application, a single logger or a collection of loggers, message, exception text and user name.
 * Clear resets all eleven criteria to null, and CheckIsValid reports whether any is set. Equals
 * and GetHashCode compare every criterion by value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
namespace Velvenor.NetCim6.Common.LogManagement
{
    [DataContract]
    public class LogEntryFilter : AbstractFilter
    {     
        /// <summary>
        /// Nullable so that null marks the criterion as unset for CheckIsValid.
        /// </summary>
        [DataMember]
        public int? ID { get; set; }

        [DataMember]
        public DateTime? LogTimeFrom { get; set; }

         [DataMember]
        public DateTime? LogTimeTo { get; set; }

        [DataMember]
        public string SystemName { get; set; }

        [DataMember]
        public LogLevel? LogLevel { get; set; }

        [DataMember]
        public string Application { get; set; }

        [DataMember]
        public string Logger { get; set; }

        [DataMember]
        public ICollection<string> Loggers { get; set; }

        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public string Exception { get; set; }


        [DataMember]
        public string UserName { get; set; }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            LogEntryFilter param = obj as LogEntryFilter;

            if (param == null)
                return false;

            // Nullable values use lifted ==, so null equals only null. Strings compare
            // culture-sensitively with two nulls equal. Loggers must match in order, and an empty
            // collection does not equal a null one.
            if (param.ID == ID
                && param.LogTimeFrom == LogTimeFrom
                && param.LogTimeTo == LogTimeTo
                && string.Compare(param.SystemName, SystemName) == 0
                && param.LogLevel == LogLevel
                && string.Compare(param.Application, Application) == 0
                && string.Compare(param.Logger, Logger) == 0
                && ((param.Loggers != null && Loggers != null && param.Loggers.SequenceEqual(Loggers))
                   || (param.Loggers == null && Loggers == null))
                && string.Compare(param.Message, Message) == 0
                && string.Compare(param.Exception, Exception) == 0
                && string.Compare(param.UserName, UserName) == 0)
                return true;

            else
                return false;
        }

        public override int GetHashCode()
        {
            // Null nullable values hash to 0, as do null strings here. Loggers entries are XORed
            // in, so their order leaves the hash unchanged.
            int code =
              ID.GetHashCode()
              ^ LogTimeFrom.GetHashCode()
              ^ LogTimeTo.GetHashCode()
              ^ (SystemName != null ? SystemName.GetHashCode() : 0)
              ^ LogLevel.GetHashCode()
              ^ (Application != null ? Application.GetHashCode() : 0)
              ^ (Logger != null ? Logger.GetHashCode() : 0)
              ^ (Message != null ? Message.GetHashCode() : 0)
              ^ (Exception != null ? Exception.GetHashCode() : 0)             
              ^ (UserName != null ? UserName.GetHashCode() : 0);

            if (Loggers != null)
            {
                foreach (string s in Loggers)
                {
                    code ^= s.GetHashCode();
                }
            }
               

            return code;
        }
        /// <summary>
        /// After this call CheckIsValid returns false.
        /// </summary>
        public override void Clear()
        {
            ID = null;
            LogTimeFrom = null;
            LogTimeTo = null;
            SystemName = null;
            LogLevel = null;
            Application = null;
            Logger = null;
            Loggers = null;
            Message = null;
            Exception = null;
            UserName = null;
        }
        /// <summary>
        /// Unlike the ID lists of the host filters, an empty Loggers collection still counts as
        /// set, so Loggers = [] alone yields true. An empty string in any text criterion also
        /// counts as set.
        /// </summary>
        protected override bool CheckIsValid()
        {
            if (ID.HasValue ||
                LogTimeFrom.HasValue ||
                LogTimeTo.HasValue ||
                SystemName != null ||
                LogLevel.HasValue ||
                Application != null ||
                Logger != null ||
                Loggers != null ||
                Message != null ||
                Exception != null ||
                UserName != null
                )
                return true;
            else
                return false;
        }
    }
}
