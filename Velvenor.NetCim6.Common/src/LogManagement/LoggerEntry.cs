using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.LogManagement
{
    /// <summary>
    /// Diagnosedienst: Repräsentiert einen loggenden Dienst
    /// </summary>
    [DataContract]
    public class LoggerEntry
    {
        /// <summary>
        /// Bezeichnung des loggenden Dienstes
        /// </summary>
        [DataMember]
        public string Logger
        {
            get; set;
        }

        /// <summary>
        /// Attribut: Loggen
        /// </summary>
        [DataMember]
        public bool Enabled
        {
            // Used as a switch for whether this logger writes entries.
            get; set;
        }
    }
}
