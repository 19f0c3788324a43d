/*
 * Holds a user's name, role flags, language and time zone offset.
 */
using Velvenor.NetCim6.Common.Permission;
using System.Web;

namespace Velvenor.NetcimGui.Utils
{
    /// <summary>
    /// User with domain and role
    /// </summary>
    public class User
    {
        public RoleEnum Role { get; set; }
        public string Name { get; set; }
        public Language Language { get; set; }
        public int TimeZoneOffset { get; set; }
        public bool IsAdmin
        {
            // OR-ing in Administrator leaves Role unchanged only when that bit is set: 3 | 1 = 3
            // gives true, 2 | 1 = 3 gives false.
            get { return (Role | RoleEnum.Administrator) == Role; }
        }
    }
}
