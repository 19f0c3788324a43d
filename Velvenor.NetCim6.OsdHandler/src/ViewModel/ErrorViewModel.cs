/*
 * Holds the text for an error screen: a main message and an optional exception text, both starting
 * empty. Setting ExceptionMessage also sets ExceptionMessageVisibility, so the exception area is
 * shown only when there is text to show.
 */
using System.Windows;
using GalaSoft.MvvmLight;

namespace Velvenor.NetCim6.OsdHandler.ViewModel
{
    public class ErrorViewModel : ViewModelBase
    {
        private string errorMessage;
        private string exceptionMessage;
        private Visibility exceptionMessageVisibility;

        public ErrorViewModel()
        {
            errorMessage = string.Empty;
            exceptionMessage = string.Empty;
            exceptionMessageVisibility = Visibility.Collapsed;
        }

        public string ErrorMessage
        {
            get { return errorMessage; }
            set
            {
                errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
            }
        }

        public string ExceptionMessage
        {
            get { return exceptionMessage; }
            set
            {
                exceptionMessage = value;
                RaisePropertyChanged("ExceptionMessage");
                // Null and empty text both collapse the area. For example, "" gives Collapsed and
                // "Timeout" gives Visible.
                ExceptionMessageVisibility = !string.IsNullOrEmpty(value) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public Visibility ExceptionMessageVisibility
        {
            get { return exceptionMessageVisibility; }
            set
            {
                exceptionMessageVisibility = value;
                RaisePropertyChanged("ExceptionMessageVisibility");
            }
        }
    }
}
