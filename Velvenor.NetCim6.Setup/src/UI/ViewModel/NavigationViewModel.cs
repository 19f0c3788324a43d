/*
 * Defines ViewItem, which pairs a wizard page with its navigation flags, component ID and the
 * install or uninstall modes it applies to.
 */
using System;
using GalaSoft.MvvmLight;
using System.Windows.Controls;
using Velvenor.NetCim6.Setup.UI.Model;

namespace Velvenor.NetCim6.Setup.UI.ViewModel
{
    [Flags]
    public enum ViewItemMode
    {
        Install = 0x1,
        Uninstall = 0x2,
        /// <summary>
        /// Both is 0x3, so a bitwise test for either Install or Uninstall matches it.
        /// </summary>
        Both = Install | Uninstall
    }

    public class ViewItem
    {
        public Page View { get; set; }
        public bool CanNext { get; set; }
        public bool CanBack { get; set; }
        public bool Enabled { get; set; }
        public string SetupComponentID { get; set; }
        public ViewItemMode Modes { get; set; }
    }
}
