using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Runtime.InteropServices;
using AlleLio.GalraRo.Xml;

namespace AlleLio.PTLog
{
    /// <summary>
    /// Interface for PT logging service.
    /// </summary>
    [ComVisibleAttribute(false)]
    public interface IPTLog
    {
        #region Properties

        /// <summary>
        /// Indicates the full path file name of the policy file.
        /// </summary>
        string PolicyFile
        {
            // The getter and setter pair lets callers change the policy file after the logger has
            // been created.
            get;
            set;
        }

        /// <summary>
        /// Indicates what log file type is used for logging.
        /// </summary>
        enLogType LogType
        {
            // Read-only here; the type is set together with the file through SetLogging.
            get;
        }

        /// <summary>
        /// Indicates the full path file name of the log file.
        /// </summary>
        string LogFile
        {
            // Read-only here; SetLogging supplies the path together with the log type.
            get;
        }

        /// <summary>
        /// Retrieve or set process name.
        /// </summary>
        string ProcessName
        {
            // Settable so a shared logger can label entries with the caller's process.
            get;
            set;
        }

        /// <summary>
        /// Indicates the identity name to use in the logs.
        /// </summary>
        string Identity
        {
            // The LogMessage and Log*Message shortcuts log with an empty identity rather than with
            // this value, per their documentation.
            get;
            set;
        }

        /// <summary>
        /// Indicates the sub-identity name to use in the logs.
        /// </summary>
        string SubIdentity
        {
            // The shortcut methods log with an empty sub-identity; pass one explicitly through
            // LogMessageEx or the three-argument LogErrorMessage.
            get;
            set;
        }

        /// <summary>
        /// Retrieve or set the name you want to show in your logs.
        /// </summary>
        string ApplicationName
        {
            // Only appears in the output while ShowApplicationName is true.
            get;
            set;
        }

        /// <summary>
        /// Retrieve or set the windows user name.
        /// </summary>
        string UserName
        {
            // Only appears in the output while ShowUserName is true.
            get;
            set;
        }

        /// <summary>
        /// Retrieve or set indication to display time or not in the logs.
        /// </summary>
        bool ShowTimeStamp
        {
            // Controls the TimeStamp field of each entry.
            get;
            set;
        }

        /// <summary>
        /// Retrieve or set indication to display user name or not in the logs.
        /// </summary>
        bool ShowUserName
        {
            // Goes together with UserName.
            get;
            set;
        }

        /// <summary>
        /// Retrieve or set indication to display application name or not in the logs.
        /// </summary>
        bool ShowApplicationName
        {
            // Goes together with ApplicationName.
            get;
            set;
        }

        /// <summary>
        /// Retrieve or set indication to display process name, i.e. your exe file name or not in the logs.
        /// </summary>
        bool ShowProcessName
        {
            // Goes together with ProcessName.
            get;
            set;
        }

        /// <summary>
        /// Retrieve or set indication to display log level or not in the logs.
        /// </summary>
        bool ShowLogLevel
        {
            // Controls whether the enLogLevel value is written.
            get;
            set;
        }

        /// <summary>
        /// Retrieve or set indication to display log actual message or not in the logs.
        /// </summary>
        bool ShowMessage
        {
            // When false, entries carry no message text.
            get;
            set;
        }

        /// <summary>
        /// Retrieve or set indication to auto save the log data to file. Not used in the following case.
        /// enLogType.EventLog, and CPtXmlLog
        /// </summary>
        bool AutoSave
        {
            // Documented as ignored for enLogType.EventLog and CPtXmlLog; there Save must be
            // called.
            get;
            set;
        }

        /// <summary>
        /// Indicates to use append mode when logging.
        /// Default is false.
        /// </summary>
        bool AppendMode
        {
            // Defaults to false, per its documentation.
            get;
            set;
        }

        /// <summary>
        /// Indicate to show node labels in the Xml Log.
        /// </summary>
        bool ShowLabels
        {
            // Applies to XML logs only, per its documentation.
            get;
            set;
        }

        /// <summary>
        /// Indicates the last error message.
        /// </summary>
        string LastErrorMessage
        {
            // Read-only; refer to it after a method returns false.
            get;
        }


        #endregion


        #region Logging Methods

        /// <summary>
        /// Define logging type to use and logging file name.
        /// </summary>
        /// <param name="eLogType">Type of log to use.</param>
        /// <param name="sLogFile">Full path log file name.</param>
        /// <returns>true/false to indicate success.</returns>
        bool SetLogging(enLogType eLogType, string sLogFile);


        /// <summary>
        /// Clear all the logs in memory or in the log file.
        /// </summary>
        /// <returns>true/false to indicate success.</returns>
        bool Clear();


        /// <summary>
        /// Save logs to a file.
        /// </summary>
        /// <returns>true/false to indicate success.</returns>
        bool Save();

        /// <summary>
        /// Log a message using properties:
        /// 
        /// Identity = ""
        /// SubIdentity = ""
        /// </summary>
        /// <param name="eLogLevel">Indication to the severity of the log.</param>
        /// <param name="sMessage">Actual information.</param>
        /// <returns>true/false to indicate success</returns>
        bool LogMessage(enLogLevel eLogLevel, string sMessage);

        /// <summary>
        /// Shortcut method to log Enter message using properties:
        /// 
        /// LogLevel = TraceIn
        /// Identity = ""
        /// SubIdentity = ""
        /// </summary>
        /// <param name="sMessage">Actual information.</param>
        /// <returns>true/false to indicate success.</returns>
        bool LogTraceInMessage(string sMessage);

        /// <summary>
        /// Shortcut method to log Information message using properties:
        /// 
        /// LogLevel = Information
        /// Identity = ""
        /// SubIdentity = ""
        /// </summary>
        /// <param name="sMessage">Actual information.</param>
        /// <returns>true/false to indicate success.</returns>
        bool LogInformationMessage(string sMessage);

        /// <summary>
        /// Shortcut method to log Information message using properties:
        /// 
        /// LogLevel = Warning
        /// Identity = ""
        /// SubIdentity = ""
        /// </summary>
        /// <param name="sMessage">Actual information.</param>
        /// <returns>true/false to indicate success.</returns>
        bool LogWarningMessage(string sMessage);

        /// <summary>
        /// Shortcut method to log Information message using properties:
        /// 
        /// LogLevel = Error
        /// Identity = ""
        /// SubIdentity = ""
        /// </summary>
        /// <param name="sMessage">Actual information.</param>
        /// <returns>true/false to indicate success.</returns>
        bool LogErrorMessage(string sMessage);

        /// <summary>
        /// Shortcut method to log Information message using properties:
        /// 
        /// LogLevel = Error
        /// </summary>
        /// <param name="sIdentity">Identifier.</param>
        /// <param name="sSubIdentity">Sub Identifier.</param>
        /// <param name="sMessage">Actual information.</param>
        /// <returns>true/false to indicate success.</returns>
        bool LogErrorMessage(string sIdentity, string sSubIdentity, string sMessage);

        /// <summary>
        /// Log a message.
        /// </summary>
        /// <param name="eLogLevel">Indication to the severity of the log.</param>
        /// <param name="sIdentity">Identifier.</param>
        /// <param name="sSubIdentity">Sub Identifier.</param>
        /// <param name="sMessage">Actual information.</param>
        /// <returns>true/false to indicate success</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        bool LogMessageEx(enLogLevel eLogLevel, string sIdentity, string sSubIdentity, string sMessage);

        #endregion
    }

    /// <summary>
    /// Defines Log file encryption type.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enLogEncryptionType
    {
        /// <summary>
        /// No log file encryption.
        /// </summary>
        None,
        
        /// <summary>
        /// Symmetric encryption.
        /// </summary>
        Symmetric,
        
        /// <summary>
        /// Asymmetric encryption.
        /// </summary>
        Asymetric,
    }
       
    /// <summary>
    /// Log severity types
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enLogLevel
    {
        /// <summary>
        /// Trace-in log.
        /// </summary>
        TraceIn,


        /// <summary>
        /// Trace-out log.
        /// </summary>
        TraceOut,


        /// <summary>
        /// Information log
        /// </summary>
        Information,


        /// <summary>
        /// Warning log.
        /// </summary>
        Warning,


        /// <summary>
        /// Error log.
        /// </summary>
        Error,


        /// <summary>
        /// No logging
        /// </summary>
        NoLogging = 99,


        /// <summary>
        /// Critical log.
        /// </summary>
        Critical = 100,

        /// <summary>
        /// User-defined log.
        /// </summary>
        User = 101
    }

    /// <summary>
    /// Log types
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enLogType
    {
        /// <summary>
        /// Text log file type.
        /// </summary>
        TextFile,


        /// <summary>
        /// XML log file type.
        /// </summary>
        XmlFile,


        /// <summary>
        /// Windows event log file type.
        /// </summary>
        EventLog,

        /// <summary>
        /// Thread safe XML log file type.
        /// </summary>
        XmlFileThreadSafe
    }

    /// <summary>
    /// Log file node names. Use in path strings to get values using XPath search mode.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enNodeLogName
    {
        /// <summary>
        /// Application name.
        /// </summary>
        ApplicationName,

        /// <summary>
        /// Log identity.
        /// </summary>
        Identity,

        /// <summary>
        /// Log sub-identity.
        /// </summary>
        SubIdentity,

        /// <summary>
        /// Time stamp of log data.
        /// </summary>
        TimeStamp,

        /// <summary>
        /// Process node where the log was defined.
        /// </summary>
        Process,

        /// <summary>
        /// Win32 user node.
        /// </summary>
        User,

        /// <summary>
        /// Node where the log message is stored.
        /// </summary>
        Message,

        /// <summary>
        /// Log entry node.
        /// </summary>
        LogEntry,

        /// <summary>
        /// Log severity.
        /// </summary>
        LogLevel,

        /// <summary>
        /// Log file name.
        /// </summary>
        LogFile,

        /// <summary>
        /// Process thread id.
        /// </summary>
        ThreadId
    }

    /// <summary>
    /// Used to define " &lt; &gt; &amp; ' as per the XML standard.
    /// </summary>
    [ComVisibleAttribute(false)]
    public enum enXmlEscape
    {
        /// <summary>
        /// No escape literal.
        /// </summary>
        None,

        /// <summary>
        /// &lt;![CDATA["FullString"]]&gt;
        /// </summary>
        CData,

        /// <summary>
        /// "word1 &amp; word2; etc"
        /// </summary>
        Ampersand
    }
}
