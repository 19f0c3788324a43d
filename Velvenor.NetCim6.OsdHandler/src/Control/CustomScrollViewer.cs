/*
 * Keeps a ScrollViewer from scrolling on arrow keys while passing every other key to the normal
 * handling.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

namespace Velvenor.NetCim6.OsdHandler.Control
{
    internal class CustomScrollViewer : ScrollViewer
    {
        // Workaround to prevent ScrollViewer beeing scrolled with keyboard http://stackoverflow.com/questions/3556901/wpf-listbox-prevent-up-down-arrow-from-scrolling-the-listbox
        
        private readonly Key[] keys = new[] { Key.Left, Key.Up, Key.Right, Key.Down };

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Arrow keys skip base.OnKeyDown entirely, so the ScrollViewer neither scrolls on them
            // nor marks the event handled here.
            if (!keys.Contains(e.Key))
            {
                base.OnKeyDown(e);
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (!keys.Contains(e.Key))
            {
                base.OnKeyUp(e);
            }
        }       
    }
}
