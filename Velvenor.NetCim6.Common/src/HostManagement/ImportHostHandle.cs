/*
 * Tracks one host import run by its ID and start time, together with the result of each host
 * action. Completed and CompletedTime are derived from those results on every read and are not
 * data members. A receiver therefore recomputes them from the transferred results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common.HostManagement
{
    [DataContract]
    public class ImportHostHandle
    {
        [DataMember]
        public Guid ID { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        /// <summary>
        /// When completed, a null or empty result list yields StartTime, and otherwise the latest
        /// result time: results at t1 and a later t2 give t2. While any result is unfinished the
        /// value is null.
        /// </summary>
        public DateTime? CompletedTime
        {
            get
            {
                if (Completed)
                {
                    if (ImportHostResults == null)
                        return StartTime;
                    if (ImportHostResults.Count() == 0)
                        return StartTime;

                    return ImportHostResults.Max(x => x.CompletedTime);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// No results counts as completed; otherwise every result must be in the Completed action
        /// state.
        /// </summary>
        public bool Completed
        {
            get
            {
                if ((ImportHostResults == null) ||
                    (ImportHostResults.Count == 0))
                    return true;

                if (ImportHostResults != null && ImportHostResults.Count > 0)
                    return Array.TrueForAll(ImportHostResults.ToArray(),
                        (x => x.ImportHostActionState == ImportHostActionState.Completed));

                return false;
            }                
        }

        [DataMember]
        public ICollection<ImportHostResult> ImportHostResults { get; set; }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            ImportHostHandle param = obj as ImportHostHandle;

            if (param == null)
                return false;

            // Equality uses the derived CompletedTime rather than the results themselves, so two
            // handles with different results but the same finish time compare equal.
            if (param.ID == ID
                && param.StartTime == StartTime
                && param.CompletedTime == CompletedTime)
                return true;

            else
                return false;
        }

        public override int GetHashCode()
        {
            int code =
              ID.GetHashCode()
              ^ StartTime.GetHashCode()
              ^ CompletedTime.GetHashCode();

            return code;
        }
    }
}
