/*
 * Completed is true when the finished task reported no error message.
 */
using System;

namespace Velvenor.NetCim6.OsdHandler.Core {
	public class TaskCompletedEventArgs: EventArgs {
		public AbstractTask Task { get; set; }

		public bool Completed { get; set; }
	}
}
