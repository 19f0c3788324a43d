/*
 * Message calls that take a path or nothing; two return a bool answer and two return nothing.
 */
namespace Velvenor.NetCim6.BootImage.BootImageTool.Service {
    public interface IMessageService {
        bool DeleteExistingFiles(string path);
        void DirectoryIsNotEmpty(string path);
        void DirectoryDoesNotExist(string path);
        bool ReplaceExistingBootImage();
    }
}
