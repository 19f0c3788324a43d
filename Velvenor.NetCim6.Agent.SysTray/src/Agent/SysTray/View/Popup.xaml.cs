/*
 * Code-behind of a user control whose content comes entirely from its XAML.
 */
using System.Windows.Controls;

namespace Velvenor.NetCim6.Agent.SysTray.View
{
    public partial class Popup : UserControl
    {
        public Popup()
        {
            InitializeComponent();
        }
    }
}
