/*
 * Carries the task that RunTaskSequenceState is about to execute.
 */
using System;

namespace Velvenor.NetCim6.OsdHandler.Core {
	public class StartTaskEventArgs: EventArgs {
		public AbstractTask Task { get; set; }
	}
}
