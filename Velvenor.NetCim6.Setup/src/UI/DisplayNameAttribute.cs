/*
 * Attaches a display string to a member, which ToDisplayName returns for enum values.
 */
using System;

namespace Velvenor.NetCim6.Setup.UI {
    public class DisplayNameAttribute : Attribute {
        
        public DisplayNameAttribute(string displayName) {
            DisplayName = displayName;
        }

        public string DisplayName { get; private set; }

    }
}
