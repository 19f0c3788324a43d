/*
 * Provides one action that switches the current page to an integer page ID.
 */
namespace Velvenor.NetCim6.BootImage.BootImageTool.ViewModel {
    public interface IMainActions {
        void SetPage(int pageID);
    }
}
