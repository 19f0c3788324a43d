/*
 * Bindable UI model for one setup message and whether it is an error.
 */
using GalaSoft.MvvmLight;

namespace Velvenor.NetCim6.Setup.UI.Model
{
    public class SetupMessage : ViewModelBase
    {
        public string Message { get; set; }
        public bool IsError { get; set; }
    }
}
