namespace Velvenor.NetCim6.BootImage.BootImageTool.Model
{
	/// <summary>
	/// Defines a tuple that contains information relevant to the task that is currently being executed.
	/// </summary>
	public class TaskProgressEventArgs
	{
		/// <summary>
		/// Gets or sets the message associated with the task that is currently being executed.
		/// </summary>
		/// <value>
		/// The message associated with the task that is currently being executed.
		/// </value>
		public string Message { get; set; }

		/// <summary>
		/// An indicator of the progress acheieved by the task.
		/// </summary>
		/// <value>
		/// An indicator of the progress acheieved by the task.
		/// </value>
		public int PercentComplete { get; set; }
	}
}
