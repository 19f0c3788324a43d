/*
 * Provides one action that returns a password as a SecureString.
 */
using System.Security;

namespace Velvenor.NetCim6.BootImage.BootImageTool.ViewModel {
    public interface ICreateActions {
        SecureString GetSecurePassword();
    }
}
