/*
 * Extends the host attributes with an import state and a list of error messages, and widens
 * equality and hashing to cover both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public class ImportHostAttributes : HostAttributes
    {
        [DataMember]
        public ImportHostState ImportHostState { get; set; }

        [DataMember]
        public ICollection<string> ErrorMessages { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            ImportHostAttributes param = obj as ImportHostAttributes;

            if (param == null)
                return false;

            // The other object must itself be an ImportHostAttributes. The base comparison then
            // checks the shared host fields, and the message lists must match in order or both be
            // null.
            if (base.Equals(obj) 
                && param.ImportHostState == ImportHostState
                && ((param.ErrorMessages != null && ErrorMessages != null && param.ErrorMessages.SequenceEqual(ErrorMessages))
                   || (param.ErrorMessages == null && ErrorMessages == null)))
                return true;

            else
                return false;
        }

        public override int GetHashCode()
        {
            int code =
              base.GetHashCode()
              ^ ImportHostState.GetHashCode();

            // Messages are XORed into the code, so their order does not change the hash.
            if (ErrorMessages != null)
            {
                foreach (string s in ErrorMessages)
                {
                    code ^= s.GetHashCode();
                }
            }


            return code;
        }
    }
}
