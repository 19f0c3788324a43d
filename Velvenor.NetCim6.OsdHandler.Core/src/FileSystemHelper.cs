/*
 * Implements IFileSystemHelper by passing each call straight to System.IO's File, Directory,
 * DirectoryInfo and DriveInfo. It adds no checks, so their exceptions reach the caller unchanged.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Velvenor.NetCim6.OsdHandler.Core
{
    public class FileSystemHelper : IFileSystemHelper
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public FileSystemHelper()
        {
        }

        public void WriteTextFile(string path, string content)
        {
            File.WriteAllText(path, content);
        }

        public Stream CreateNewFile(string path)
        {
            // CreateNew mode throws IOException when the file already exists, so callers must
            // delete it first; the stream is read-write, and the caller disposes it.
            return File.Open(path, FileMode.CreateNew, FileAccess.ReadWrite);
        }

        public Stream OpenFile(string path)
        {
            return File.Open(path, FileMode.Open, FileAccess.Read);
        }

        public void DeleteDirectory(string path)
        {
            Directory.Delete(path, true);
        }

        /// <summary>
        /// Empties the directory by deleting its files and then its subdirectories recursively, but
        /// keeps the directory itself.
        /// </summary>
        public void CleanDirectory(string path)
        {
            DirectoryInfo d = new DirectoryInfo(path);
            d.GetFiles().ToList().ForEach(x => x.Delete());
            d.GetDirectories().ToList().ForEach(x => x.Delete(true));
        }

        public void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public System.Collections.Generic.ICollection<string> GetFiles(string path, string searchPattern)
        {
            // Searches only the top directory, not subdirectories, and returns full paths as given
            // by Directory.GetFiles.
            return Directory.GetFiles(path, searchPattern).ToList();
        }

        public void CopyFile(string sourceFileName, string destFileName)
        {
            File.Copy(sourceFileName, destFileName);
        }

        /// <summary>
        /// Appends every line of file2 to file1, creating file1 when it does not exist; file2 is
        /// left unchanged.
        /// </summary>
        public void AppendTextFile(string file1, string file2)
        {
            File.AppendAllLines(file1, File.ReadAllLines(file2));
        }

        public ICollection<DirectoryInfo> GetDirectories(string path)
        {
            DirectoryInfo d = new DirectoryInfo(path);
            var result = d.GetDirectories();
            return result.ToList();
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public ICollection<string> ListDrives()
        {
            // Only fixed drives are listed, each as its root path, such as C:\.
            return DriveInfo.GetDrives()
                .Where(x => x.DriveType == DriveType.Fixed)
                .Select(x => x.RootDirectory.FullName).ToList();
        }

        public string ReadAllText(string path)
        {
            return File.ReadAllText(path);
        }
    }
}
