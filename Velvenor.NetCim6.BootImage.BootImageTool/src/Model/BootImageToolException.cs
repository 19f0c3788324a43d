using System;

namespace Velvenor.NetCim6.BootImage.BootImageTool.Model
{
	/// <summary>
	/// Tool-specific error that carries a localized Reason alongside the base Message. With no
	/// access modifier the class is internal to its assembly.
	/// </summary>
	class BootImageToolException : Exception
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BootImageToolException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="reason">The localized reason for the error.</param>
		public BootImageToolException(string message, string reason)
			: base(message)
		{
			// Reason is stored as given, so a null argument leaves Reason null.
			Reason = reason;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BootImageToolException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="reason">The localized reason for the error.</param>
		/// <param name="innerException">The inner exception obtained during the operation.</param>
		public BootImageToolException(string message, string reason, Exception innerException)
			: base(message, innerException)
		{
			Reason = reason;
		}

		#endregion

		/// <summary>
		/// Gets or sets a message indicating the reason for the error
		/// </summary>
		/// <value>
		/// Gets or sets a message indicating the reason for the error.
		/// </value>
		public string Reason { get; set; }
	}
}
