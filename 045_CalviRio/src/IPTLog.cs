/*
 * Defines a logging contract: SetLogging picks the log type and file, identity and user fields
 * name the source, and Show switches choose which fields and labels each entry carries. There are
 * level-specific logging methods, plus LogMessage and LogMessageEx that take an explicit level;
 * each returns bool, and LastErrorMessage is a read-only string.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace CalviRio
{
	[ComVisible(false)]
	public interface IPTLog
	{
		string PolicyFile{get; set;}

		enLogType LogType{get;}
		string LogFile{get;}

		string ProcessName{get;set;}

		string Identity{get; set;}
		string SubIdentity{get; set;}
		string ApplicationName{get; set;}
		string UserName{get; set;}

		bool ShowTimeStamp{get; set;}
		bool ShowUserName{get; set;}
		bool ShowApplicationName{get; set;}
		bool ShowProcessName{get; set;}
		bool ShowLogLevel{get; set;}
		bool ShowMessage{get; set;}

		bool AutoSave{get;set;}
		bool AppendMode{get;set;}

		bool ShowLabels{get; set;}

		string LastErrorMessage{get;}
		bool SetLogging(enLogType eLogType, string sLogFile);
		bool Clear();
		bool Save();
		bool LogMessage(enLogLevel eLogLevel, string sMessage);
		bool LogTraceInMessage(string sMessage);
		bool LogInformationMessage(string sMessage);
		bool LogWarningMessage(string sMessage);
		bool LogErrorMessage(string sMessage);
		bool LogErrorMessage(string sIdentity, string sSubIdentity, string sMessage);
		[MethodImpl(MethodImplOptions.PreserveSig)]
		bool LogMessageEx(enLogLevel eLogLevel, string sIdentity, string sSubIdentity, string sMessage);
	}
}
