using System;
using log4net;
using System.Reflection;

namespace Velvenor.NetCim6.OsdHandler.Core {
	/// <summary>
	/// State-Klasse für das Setzen der temporären Boot-Sequenz, z. B. ImaEX.
	/// </summary>
	public class SetTemporaryBootSequenceState : AbstractState {
		private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		private readonly string sequenceName;

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="sequenceName">Sequenz-Name</param>
		/// <exception cref="ArgumentException">Wird geworfen, wenn sequenceName null oder Leerstring ist.</exception>
		public SetTemporaryBootSequenceState(string sequenceName)
			: base(State.SetTemporaryBootSequence) {
			if (string.IsNullOrEmpty(sequenceName)) {
				throw new ArgumentException("sequenceName is null or empty");
			}

			this.sequenceName = sequenceName;
		}

		/// <summary>
		/// Liefert den Sequenz-Namen.
		/// </summary>
		public string SequenceName {
			get { return sequenceName; }
		}

		/// <summary>
		/// Always moves on to closing; a failure to set the boot sequence becomes the closing error
		/// instead of an exception.
		/// </summary>
		protected override AbstractState DoNext(IHandlerEnvironment environment) {
			// Sequenz temporär als Boot-Sequenz setzen, sodass imaEX beim Start gestartet wird
			Error error = null;
			try {
				environment.ScriptEnvironment.SetTemporaryBootSequence(sequenceName);
			} catch (Exception e) {
				Log.Error("SetTemporaryBootSequenceState failed", e);
				error = new Error { Message = "SetTemporaryBootSequenceState failed", Exception = e };
			}

			return new ClosingState(error);
		}
	}
}
