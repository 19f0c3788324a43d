using System.Windows;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Service
{
    /// <summary>
    /// The message service shows message boxes to the user.
    /// </summary>
    public class MessageService : IMessageService
    {
        /// <summary>
        /// Message box that asks the user if he wants to delete all files and continue the boot image creation or upload.
        /// </summary>
        /// <param name="path">Path to the (non-empty) directory.</param>
        /// <returns>true if yes, else false</returns>
        public bool DeleteExistingFiles(string path)
        {
            // The default button is No, so pressing Enter keeps the files. Only Yes returns true.
            return (MessageBox.Show($"The directory \"{path}\" is not empty. Do you want to delete all files and continue?", "Directory not empty", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes);
        }

        /// <summary>
        /// Message box that tells the user that a directory is not empty.
        /// </summary>
        /// <param name="path">Path to the (non-empty) directory.</param>
        public void DirectoryIsNotEmpty(string path)
        {
            // Hand shows the stop/error icon. This box only informs and returns nothing.
            MessageBox.Show($"The directory \"{path}\" is not empty.", "Directory not empty", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        }

        /// <summary>
        /// Message box that tells the user that a directory does not exist.
        /// </summary>
        /// <param name="path">Path to the (non-existing) directory.</param>
        public void DirectoryDoesNotExist(string path)
        {
            MessageBox.Show($"The directory \"{path}\" does not exist.", "Directory does not exist", MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
        }

        /// <summary>
        /// Message box that asks the user if he wants to replace an existing boot image.
        /// </summary>
        /// <returns>true for yes, false for no</returns>
        public bool ReplaceExistingBootImage()
        {
            // The default button is No, so pressing Enter keeps the existing image. Any result
            // other than Yes returns false.
            return MessageBox.Show("A boot image already exists. Do you want to replace the existing boot image?", "Boot image already exists", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes;
        }
    }
}
