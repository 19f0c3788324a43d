using System.Runtime.Serialization;

namespace Velvenor.NetCim6.Common
{
    /// <summary>
    /// Base of every list filter; data access applies a filter only while it is valid.
    /// </summary>
    [DataContract]
    public abstract class AbstractFilter
    {
        public bool IsValid
        {
            get { return CheckIsValid(); }
        }

        public abstract void Clear();

        protected abstract bool CheckIsValid();
    }
}
