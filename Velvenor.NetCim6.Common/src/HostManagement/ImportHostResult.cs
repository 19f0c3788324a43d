/*
 * Records the outcome of one import action on one host: which action, its state, when it completed
 * and any error text. Equals and GetHashCode compare all five fields by value.
 */
using System;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public class ImportHostResult
    {
        [DataMember]
        public int HostID { get; set; }

        [DataMember]
        public ImportHostAction ImportHostAction { get; set; }

        [DataMember]
        public ImportHostActionState ImportHostActionState { get; set; }

        [DataMember]
        public DateTime CompletedTime { get; set; }

        [DataMember]
        public string ErrorMessage { get; set; }


        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            ImportHostResult param = obj as ImportHostResult;

            if (param == null)
                return false;

            // DateTime equality compares ticks only, so values with the same ticks but a different
            // Kind still match. A null ErrorMessage equals only another null.
            if (param.HostID == HostID
                && param.ImportHostAction == ImportHostAction
                && param.ImportHostActionState == ImportHostActionState
                && param.CompletedTime == CompletedTime
                && string.Compare(param.ErrorMessage, ErrorMessage) == 0)
                return true;

            else
                return false;
        }

        public override int GetHashCode()
        {
            // A null message contributes 0 to the XOR.
            int code =
              HostID.GetHashCode()
              ^ ImportHostAction.GetHashCode()
              ^ ImportHostActionState.GetHashCode()
              ^ CompletedTime.GetHashCode()
              ^ (ErrorMessage != null ? ErrorMessage.GetHashCode() : 0);

            return code;
        }
    }
}
