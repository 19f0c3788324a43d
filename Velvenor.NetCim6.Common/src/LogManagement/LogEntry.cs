/*
 * Extends the log entry attributes with five stored fields: ID, creation time, system name, level
 * and user name. Equality requires the base attributes and all five fields to match, and the hash
 * XORs the base hash with them.
 */
using System;
using System.Runtime.Serialization;
namespace Velvenor.NetCim6.Common.LogManagement
{
    [DataContract]
    public class LogEntry : LogEntryAttributes
    {
        [DataMember]
        public long ID { get; set; }

        [DataMember]
        public DateTime CreationTime { get; set; }

        [DataMember]
        public string SystemName { get; set; }

        [DataMember]
        public LogLevel LogLevel { get; set; }

        [DataMember]
        public string UserName { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            LogEntry param = obj as LogEntry;

            if (param == null)
                return false;

            // Only another LogEntry can be equal. Null names equal each other under
            // string.Compare, and CreationTime compares by ticks.
            if (base.Equals(param)
                && param.ID == ID
                && param.CreationTime == CreationTime
                && string.Compare(param.SystemName, SystemName) == 0
                && param.LogLevel == LogLevel
                && string.Compare(param.UserName, UserName) == 0)
                return true;

            else
                return false;
        }

        public override int GetHashCode()
        {
            // Null names contribute 0, so an entry with no SystemName or UserName still hashes.
            int code =
              base.GetHashCode()
              ^ ID.GetHashCode() 
              ^ CreationTime.GetHashCode()
              ^ (SystemName != null ? SystemName.GetHashCode() : 0)
              ^ LogLevel.GetHashCode()
              ^ (UserName != null ? UserName.GetHashCode() : 0);

            return code;
        }
    }
}
