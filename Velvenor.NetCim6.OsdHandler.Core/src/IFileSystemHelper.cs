/*
 * Abstraction over file system work: reading and writing text, creating and opening file streams,
 * creating, cleaning and deleting directories, deleting files, existence checks, file and
 * directory listings, copying and appending files, and listing drives. Callers go through this
 * interface instead of calling the file system directly.
 */
using System.Collections.Generic;
using System.IO;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IFileSystemHelper
    {
        string ReadAllText(string path);

        void WriteTextFile(string path, string content);

        Stream CreateNewFile(string path);

        Stream OpenFile(string path);

        void DeleteDirectory(string path);

        void CleanDirectory(string path);

        void DeleteFile(string path);

        bool DirectoryExists(string path);

        bool FileExists(string path);

        ICollection<string> GetFiles(string path, string searchPattern);

        ICollection<DirectoryInfo> GetDirectories(string path);

        void CopyFile(string sourceFileName, string destFileName);

        void AppendTextFile(string file1, string file2);

        void CreateDirectory(string path);

        ICollection<string> ListDrives();
    }
}
