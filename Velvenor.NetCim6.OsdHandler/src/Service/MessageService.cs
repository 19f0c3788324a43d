using System.Windows;

namespace Velvenor.NetCim6.OsdHandler.Service
{
    public class MessageService : IMessageService {
        public MessageBoxResult ShowMessage(string caption, string message, MessageBoxImage icon, MessageBoxButton button, MessageBoxResult defaultResult)
        {
            // MessageBox.Show takes the message text first and the caption second.
            return MessageBox.Show(message, caption, button, icon, defaultResult);
        }
    }
}
