/*
 * Declares the WCF contract for reading, adding and purging log entries, along with the level
 * flags and the property names used to sort listings. A listing takes an optional filter, order
 * definitions keyed by LogEntryPropertyName, and skip and take counts. Every operation declares
 * WcfFaultMessage as its typed fault, so clients can catch FaultException<WcfFaultMessage>.
 */
namespace Velvenor.NetCim6.Common.LogManagement
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;
	using System.ServiceModel;

	[ServiceContract(Namespace = "http://vendor.example/netcim6/server")]
	public interface ILogManager
	{
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		ICollection<LoggerEntry> ListLoggerEntries();

		/// <summary>
		/// The defaults (no filter, no ordering, skip 0, take 1000) are compiled into the caller's
		/// call site, so they apply only to callers built against this interface.
		/// </summary>
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		ListResult<LogEntry> ListLogEntries(LogEntryFilter filter = null, IEnumerable<OrderDefinition<LogEntryPropertyName>> orderDefinitions = null, int skip = 0, int take = 1000);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		void AddLogEntry(LogEntryAttributes logEntry, string systemName, string userName);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		void AddLogEntries(IEnumerable<LogEntryAttributes> logEntries, string systemName, string userName);

		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		void AddLogEntriesByGuid(IEnumerable<LogEntryAttributes> logEntries, DateTime currentLocalTime, Guid biosGuid, string userName);
		
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		int DeleteLogEntries(DateTime deletingLimit);
		
		[OperationContract]
		[FaultContract(typeof(WcfFaultMessage))]
		int CleanupLogEntries();
	}

	/// <summary>
	/// These are flag bits, so levels combine: Warning | Error | Fatal is 0x04 + 0x08 + 0x10 =
	/// 0x1C. No member has the value 0.
	/// </summary>
	[DataContract]
	[Flags]
	public enum LogLevel
	{
		[EnumMember]
		Debug = 0x01,
		[EnumMember]
		Info = 0x02,
		[EnumMember]
		Warning = 0x04,
		[EnumMember]
		Error = 0x08,
		[EnumMember]
		Fatal = 0x10,
	}
	
	[DataContract]
	public enum LogEntryPropertyName
	{
		[EnumMember]
		LogTime,
		[EnumMember]
		SystemName,
		[EnumMember]
		LogLevel,
		[EnumMember]
		Application,
		[EnumMember]
		Logger,
		[EnumMember]
		Message,
		[EnumMember]
		Exception,
		[EnumMember]
		UserName,
		[EnumMember]
		ID,
	}
}
