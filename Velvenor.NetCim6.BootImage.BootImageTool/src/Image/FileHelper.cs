using System.IO;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Image
{
    /// <summary>
    /// File and directory operations used to build the working copy and to fill the mounted image.
    /// </summary>
    internal static class FileHelper
    {
        /// <summary>
        /// Creates the directory and any missing parent; an existing one is left as it is.
        /// </summary>
        public static void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        /// <summary>
        /// Copies every file and subdirectory of source into target, replacing files that exist.
        /// </summary>
        public static void CopyDirectoryStructure(string source, string target)
        {
            CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            }
            foreach (var directory in Directory.GetDirectories(source))
            {
                CopyDirectoryStructure(directory, Path.Combine(target, Path.GetFileName(directory)));
            }
        }

        /// <summary>
        /// Copies the file, creating the target's directory and replacing a file that exists.
        /// </summary>
        public static void CopyFile(string source, string target)
        {
            CreateDirectory(Path.GetDirectoryName(target.Replace('\\', Path.DirectorySeparatorChar)));
            File.Copy(source, target, true);
        }

        public static void DeleteFile(string path)
        {
            File.Delete(path);
        }
    }
}
