using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace Velvenor.NetCim6.Common.HostGroupManagement
{
    /// <summary>
    /// A secret sent in plain text and stored only as its hash; OverwriteExistingValue says whether
    /// the stored hash is to be replaced.
    /// </summary>
    [DataContract]
    public class HashValue
    {
        [DataMember]
        public string NewValue { get; set; }

        [DataMember]
        public bool OverwriteExistingValue { get; set; }

        /// <summary>
        /// The original algorithm is unknown: unsalted SHA-256 of NewValue (UTF-8), lower-case hex.
        /// </summary>
        public string GetHashedValue()
        {
            if (NewValue == null)
            {
                return null;
            }

            using (var sha = SHA256.Create())
            {
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(NewValue)).Select(x => x.ToString("x2")));
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as HashValue;
            return other != null && other.NewValue == NewValue && other.OverwriteExistingValue == OverwriteExistingValue;
        }

        public override int GetHashCode()
        {
            return (NewValue != null ? NewValue.GetHashCode() : 0) ^ OverwriteExistingValue.GetHashCode();
        }
    }
}
