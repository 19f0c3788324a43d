namespace Velvenor.NetCim6.BootImage.BootImageTool.Model
{
	/// <summary>
	/// Defines a tuple that contains information relevant to the task that has been completed.
	/// </summary>
	public class TaskCompletedEventArgs
	{
        /// <summary>
        /// Gets or sets a flag indicating whether the operation was successful.
        /// </summary>
        /// <value>
        /// <c>true</c> if the operation was successful; otherwise, <c>false</c>.
        /// </value>
        public bool Success { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Gets or sets the error reason.
        /// </summary>
        /// <value>
        /// The error reason.
        /// </value>
        public string ErrorReason { get; set; }
	}
}
