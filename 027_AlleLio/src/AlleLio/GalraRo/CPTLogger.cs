/*
 * Wraps a CPTLog in a base class whose instance and static methods filter each message by level
 * before handing it to the log. Each constructor installs a log through SetLog or a CreateLog
 * overload and throws ChpqException when m_log is left null, so a newly built object starts with a
 * log. Every instance log method reads m_log once, checks it for null and against the log's
 * MinLogLevel, and then calls the static overload of the same name. That static overload repeats
 * both checks and forwards the identity, sub-identity and message or format arguments to the
 * CPTLog method of the same name. Because the static overloads take the log as a parameter, code
 * without a CPTLogger instance gets the same filtering.
 */
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Security.Principal;


namespace AlleLio.GalraRo
{
    using PTLog;

    /// <summary >
    /// Base class providing logging through a CPTLog object.
    /// </summary>
    [ComVisible(false)]
    public class CPTLogger : CPTObject
    {
        /// <summary>
        /// Marked volatile because it is replaced by SetLog and CreateLog and read by the instance
        /// log methods; readers copy it into a local once, so a null check and a later use see the
        /// same object.
        /// </summary>
        protected volatile CPTLog m_log;

        /// <summary>
        /// Returns whatever m_log holds at the moment of the call, which is null after SetLog(null)
        /// or after a CreateLog call that failed.
        /// </summary>
        public CPTLog Log
        {
            get { return m_log; }
        }


        /// <summary>
        /// Uses the default log from CPTLog.GetLog with no arguments.
        /// </summary>
        public CPTLogger()
        {
            // CreateLog catches any failure from the factory and reports it only as false, so this
            // throw is what stops an object from being built without a log.
            if ( !CreateLog() )
            {
                throw new ChpqException("Could not create a new default CPTLog object");
            }
        }


        /// <summary>
        /// SetLog returns false only for a null argument, so passing null ends construction with
        /// the exception below.
        /// </summary>
        public CPTLogger(CPTLog log)
        {
            if ( ! SetLog(log) )
            {
                // The ternary keeps the message text from being built on a null reference while
                // the exception is prepared.
                throw new ChpqException("Could not set log object, " + ( log == null ? "null" : log.ToString() ) + " into CPTLogger object.");
            }
        }

        /// <summary>
        /// Asks the factory for a log of the given type and file name, and fails construction if
        /// none is returned.
        /// </summary>
        public CPTLogger(enLogType eLogType, string sFileName)
        {
            if ( !CreateLog(eLogType, sFileName) )
            {
                // The log type and the file name both appear in the exception text, with a null
                // file name written as the word null.
                throw new ChpqException("Could not create new log object with " + eLogType.ToString() + ", " + ( sFileName == null ? "null" : sFileName.ToString() ) + " in CPTLogger object.");
            }
        }


        /// <summary>
        /// Stores the argument even when it is null, so SetLog(null) removes the current log and
        /// returns false; from then on every instance log method writes nothing and Log returns
        /// null.
        /// </summary>
        public bool SetLog(CPTLog log)
        {
            m_log = log;
            return ( m_log == null ? false : true );
            
            
        }


        /// <summary>
        /// Replaces any log held before with the default log from CPTLog.GetLog and returns whether
        /// one was obtained.
        /// </summary>
        public bool CreateLog()
        {
            // Clearing first means a failing GetLog leaves the object with no log rather than the
            // previous one, and instance log calls made while GetLog runs see null and skip their
            // message.
            m_log = null;

            try
            {
                m_log = CPTLog.GetLog();
            }
            catch
            {
                // Any exception from the factory is swallowed here; callers learn of it only
                // through the false return.
                m_log = null;
            }
            return ( m_log == null ? false : true );
        }

        /// <summary>
        /// Same steps as the parameterless overload, but the factory receives the log type and file
        /// name, and any failure again yields false with m_log left null.
        /// </summary>
        public bool CreateLog(enLogType eLogType, string sFileName)
        {
            m_log = null;

            try
            {
                m_log = CPTLog.GetLog(eLogType, sFileName);
            }
            catch
            {
                m_log = null;
            }
            return ( m_log == null ? false : true );
        }
        

        #region Static/Instance-specific logging functions

        /// <summary>
        /// LogFormatTraceInMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sFormat">string</param>
        /// <param name="list">object params</param>
        public void LogFormatTraceInMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            CPTLog log = m_log;
            // A message passes only when its level, cast to uint, is at least log.MinLogLevel cast
            // to uint; for example, with MinLogLevel at 3, a level of 2 is dropped and a level of
            // 4 is written.
            if ( log != null )
            {
                // 0 is trace in
                if ((uint)enLogLevel.TraceIn >= (uint)log.MinLogLevel)
                {
                    // The static overload repeats the null and level checks, so the check above
                    // only saves the call for messages that would be dropped anyway.
                    LogFormatTraceInMessage(log, sIdentity, sSubIdentity, sFormat, list);
                }
            }
        }
        /// <summary>
        /// Takes the log as an argument so it can be used without a CPTLogger instance; a null log
        /// or a level below log.MinLogLevel makes the call do nothing, otherwise the format string
        /// and params array go unchanged to CPTLog.LogFormatTraceInMessage.
        /// </summary>
        public static void LogFormatTraceInMessage(CPTLog log, string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            if ( log != null )
            {
                // 0 is trace in
                if ((uint)enLogLevel.TraceIn >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogFormatTraceInMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                    else
                    {
                        log.LogFormatTraceInMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                }
            }
        }


        /// <summary>
        /// LogFormatTraceOutMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sFormat">string</param>
        /// <param name="list">object params</param>
        public void LogFormatTraceOutMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            // Same pattern as the trace-in overload, using the local copy for both the checks and
            // the call.
            CPTLog log = m_log;
            if ( log != null )
            {
                // 1 is trace out
                if ((uint)enLogLevel.TraceOut >= (uint)log.MinLogLevel)
                {
                    // Hands the copied log to the static overload, which checks TraceOut against
                    // MinLogLevel again before writing.
                    LogFormatTraceOutMessage(log, sIdentity, sSubIdentity, sFormat, list);
                }
            }
        }
        /// <summary>
        /// Forwards to CPTLog.LogFormatTraceOutMessage only when log is not null and TraceOut, cast
        /// to uint, is not below MinLogLevel.
        /// </summary>
        public static void LogFormatTraceOutMessage(CPTLog log, string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            if ( log != null )
            {
                // 1 is trace out
                if ((uint)enLogLevel.TraceOut >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogFormatTraceOutMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                    else
                    {
                        log.LogFormatTraceOutMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                }
            }
        }
        
        /// <summary>
        /// LogFormatInformationMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sFormat">string</param>
        /// <param name="list">object params</param>
        public void LogFormatInformationMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            // Filters Information messages against the copied log before handing them to the
            // static overload.
            CPTLog log = m_log;
            if ( log != null )
            {                
                // 2 is informational
                if ((uint)enLogLevel.Information >= (uint)log.MinLogLevel)
                {
                    LogFormatInformationMessage(log, sIdentity, sSubIdentity, sFormat, list);
                }
            }
        }
        /// <summary>
        /// Static form for Information; a null log makes it return without writing.
        /// </summary>
        public static void LogFormatInformationMessage(CPTLog log, string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            if ( log != null )
            {                                
                // 2 is informational
                if ((uint)enLogLevel.Information >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogFormatInformationMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                    else
                    {
                        log.LogFormatInformationMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                }
            }
        }
        
        /// <summary>
        /// LogFormatWarningMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sFormat">string</param>
        /// <param name="list">object params</param>
        public void LogFormatWarningMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            // Filters Warning messages on the copied log, following the same order of checks as
            // the other instance methods.
            CPTLog log = m_log;
            if ( log != null ) 
            {
                // 3 is warning
                if ((uint)enLogLevel.Warning >= (uint)log.MinLogLevel)
                {
                    LogFormatWarningMessage(log, sIdentity, sSubIdentity, sFormat, list);
                }
            }
        }
        /// <summary>
        /// Forwards the format and its arguments to CPTLog.LogFormatWarningMessage only when the
        /// Warning level is not below MinLogLevel.
        /// </summary>
        public static void LogFormatWarningMessage(CPTLog log, string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            if ( log != null )
            {
                // 3 is warning
                if ((uint)enLogLevel.Warning >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogFormatWarningMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                    else
                    {
                        log.LogFormatWarningMessage(sIdentity, sSubIdentity, sFormat, list);
                    } 
                }
            }
        }
        
        /// <summary>
        /// LogFormatErrorMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sFormat">string</param>
        /// <param name="list">object params</param>
        public void LogFormatErrorMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            // Error messages pass the same uint comparison, so they are dropped only when
            // MinLogLevel is set above the Error level.
            CPTLog log = m_log;
            if ( log != null )
            {
                // 4 is error
                if ((uint)enLogLevel.Error >= (uint)log.MinLogLevel)
                {
                    LogFormatErrorMessage(log, sIdentity, sSubIdentity, sFormat, list);
                }
            }
        }
        /// <summary>
        /// Static form for Error; returns without writing on a null log.
        /// </summary>
        public static void LogFormatErrorMessage(CPTLog log, string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            if ( log != null )
            {
                // 4 is error
                if ((uint)enLogLevel.Error >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogFormatErrorMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                    else
                    {
                        log.LogFormatErrorMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                }
            }
        }
        
        /// <summary>
        /// LogFormatCriticalMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sFormat">string</param>
        /// <param name="list">object params</param>
        public void LogFormatCriticalMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            // Critical messages are filtered by the same comparison as every other level, so
            // raising MinLogLevel above Critical also silences them.
            CPTLog log = m_log;
            if ( log != null )
            {
                // 100 is critical
                if ((uint)enLogLevel.Critical >= (uint)log.MinLogLevel)
                {
                    LogFormatCriticalMessage(log, sIdentity, sSubIdentity, sFormat, list);
                }
            }
        }
        /// <summary>
        /// Forwards to CPTLog.LogFormatCriticalMessage after the null and level checks.
        /// </summary>
        public static void LogFormatCriticalMessage(CPTLog log, string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            if ( log != null )
            {                
                // 100 is critical
                if ((uint)enLogLevel.Critical >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogFormatCriticalMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                    else
                    {
                        log.LogFormatCriticalMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                }
            }
        }
        
        /// <summary>
        /// LogFormatUserMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sFormat">string</param>
        /// <param name="list">object params</param>
        public void LogFormatUserMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            // User messages are filtered against the copied log in the same way before the static
            // overload is called.
            CPTLog log = m_log;
            if ( log != null )
            {
                // 101 is user
                if ((uint)enLogLevel.User >= (uint)log.MinLogLevel)
                {
                    LogFormatUserMessage(log, sIdentity, sSubIdentity, sFormat, list);
                }
            }
        }
        /// <summary>
        /// Static form for User; the format string is not evaluated here, only passed on with its
        /// arguments.
        /// </summary>
        public static void LogFormatUserMessage(CPTLog log, string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            if ( log != null )
            {                                
                // 101 is user
                if ((uint)enLogLevel.User >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogFormatUserMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                    else
                    {
                        log.LogFormatUserMessage(sIdentity, sSubIdentity, sFormat, list);
                    }
                }
            }
        }
        

        /// <summary>
        /// LogTraceInMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sMessage">string</param>
        public static void LogTraceInMessage(CPTLog log, string sIdentity, string sSubIdentity, string sMessage)
        {
            // The plain-text overloads use the same filter as the format ones but pass sMessage to
            // the log as is, with no format arguments.
            if ( log != null )
            {
                // 0 is trace in
                if ((uint)enLogLevel.TraceIn >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogTraceInMessage(sIdentity, sSubIdentity, sMessage);
                    }
                    else
                    {
                        log.LogTraceInMessage(sIdentity, sSubIdentity, sMessage);
                    }
                }
            }
        }
        /// <summary>
        /// Instance counterpart of the static trace-in method above; it filters on the copied log
        /// first, then calls that method.
        /// </summary>
        public void LogTraceInMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            CPTLog log = m_log;
            if ( log != null )
            {
                // 0 is trace in
                if ((uint)enLogLevel.TraceIn >= (uint)log.MinLogLevel)
                {
                    LogTraceInMessage(log, sIdentity, sSubIdentity, sMessage);
                }
            }
        }


        
        /// <summary>
        /// LogTraceOutMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sMessage">string</param>
        public static void LogTraceOutMessage(CPTLog log, string sIdentity, string sSubIdentity, string sMessage)
        {
            // Writes through CPTLog.LogTraceOutMessage only for a non-null log whose MinLogLevel
            // does not exceed TraceOut.
            if ( log != null )
            {
                // 1 is trace out
                if ((uint)enLogLevel.TraceOut >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogTraceOutMessage(sIdentity, sSubIdentity, sMessage);
                    }
                    else
                    {
                        log.LogTraceOutMessage(sIdentity, sSubIdentity, sMessage);
                    }
                }
            }
        }
        /// <summary>
        /// Checks TraceOut against the copied log, then calls the static overload declared just
        /// above.
        /// </summary>
        public void LogTraceOutMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            // Reads m_log once into a local, so a concurrent SetLog or CreateLog cannot change the
            // log between the check and the call.
            CPTLog log = m_log;
            if ( log != null )
            {
                if ((uint)enLogLevel.TraceOut >= (uint)log.MinLogLevel)
                {
                    LogTraceOutMessage(log, sIdentity, sSubIdentity, sMessage);
                }
            }
        }

        
        /// <summary>
        /// LogInformationMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sMessage">string</param>    
        public static void LogInformationMessage(CPTLog log, string sIdentity, string sSubIdentity, string sMessage)
        {
            // Static plain-text Information call; a null log or a higher MinLogLevel means nothing
            // is written.
            if ( log != null )
            {
                // 2 is informational
                if ((uint)enLogLevel.Information >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogInformationMessage(sIdentity, sSubIdentity, sMessage);
                    }
                    else
                    {
                        log.LogInformationMessage(sIdentity, sSubIdentity, sMessage);
                    }
                }
            }
        }
        /// <summary>
        /// Filters Information messages on the copied log before calling the static overload.
        /// </summary>
        public void LogInformationMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            CPTLog log = m_log;
            if ( log != null )
            {
                // 2 is informational
                if ((uint)enLogLevel.Information >= (uint)log.MinLogLevel)
                {
                    LogInformationMessage(log, sIdentity, sSubIdentity, sMessage);
                }
            }
        }
        
        /// <summary>
        /// LogUserMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sMessage">string</param>
        public static void LogUserMessage(CPTLog log, string sIdentity, string sSubIdentity, string sMessage)
        {
            // Static plain-text User call with the same null and level checks as the others.
            if ( log != null )
            {
                // 101 is user
                if ((uint)enLogLevel.User >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogUserMessage(sIdentity, sSubIdentity, sMessage);
                    }
                    else
                    {
                        log.LogUserMessage(sIdentity, sSubIdentity, sMessage);
                    }
                }
            }
        }
        /// <summary>
        /// Filters User messages on the copied log before calling the static overload.
        /// </summary>
        public void LogUserMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            CPTLog log = m_log;
            if ( log != null )
            {
                // 101 is user
                if ((uint)enLogLevel.User >= (uint)log.MinLogLevel)
                {
                    LogUserMessage(log, sIdentity, sSubIdentity, sMessage);
                }
            }
        }
        
        /// <summary>
        /// LogErrorMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>               
        /// <param name="sMessage">string</param>
        public static void LogErrorMessage(CPTLog log, string sIdentity, string sSubIdentity, string sMessage)
        {
            // Static plain-text Error call; the text goes to CPTLog.LogErrorMessage unchanged.
            if ( log != null )
            {
                // 4 is error
                if ((uint)enLogLevel.Error >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogErrorMessage(sIdentity, sSubIdentity, sMessage);
                    }
                    else
                    {
                        log.LogErrorMessage(sIdentity, sSubIdentity, sMessage);
                    }
                }
            }
        }
        /// <summary>
        /// Filters Error messages on the copied log before calling the static overload.
        /// </summary>
        public void LogErrorMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            CPTLog log = m_log;
            if ( log != null )
            {
                // 4 is error
                if ((uint)enLogLevel.Error >= (uint)log.MinLogLevel)
                {
                    LogErrorMessage(log, sIdentity, sSubIdentity, sMessage);
                }
            }
        }
        
        /// <summary>
        /// LogCriticalMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sMessage">string</param>
        public static void LogCriticalMessage(CPTLog log, string sIdentity, string sSubIdentity, string sMessage)
        {
            // Static plain-text Critical call, filtered by the same uint comparison.
            if ( log != null )
            {
                // 100 is critical
                if ((uint)enLogLevel.Critical >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogCriticalMessage(sIdentity, sSubIdentity, sMessage);
                    }
                    else
                    {
                        log.LogCriticalMessage(sIdentity, sSubIdentity, sMessage);
                    }
                }
            }
        }
        /// <summary>
        /// Filters Critical messages on the copied log before calling the static overload.
        /// </summary>
        public void LogCriticalMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            CPTLog log = m_log;
            if ( log != null )
            {
                // 100 is critical
                if ((uint)enLogLevel.Critical >= (uint)log.MinLogLevel)
                {
                    LogCriticalMessage(log, sIdentity, sSubIdentity, sMessage);
                }
            }
        }
        
        /// <summary>
        /// LogWarningMessage
        /// </summary>
        /// <param name="sIdentity">string</param>
        /// <param name="sSubIdentity">string</param>
        /// <param name="sMessage">string</param>
        public static void LogWarningMessage(CPTLog log, string sIdentity, string sSubIdentity, string sMessage)
        {
            // Static plain-text Warning call; CPTLoggerValidator reaches it through the instance
            // overload below when a trust check fails.
            if ( log != null )
            {
                // 3 is warning
                if ((uint)enLogLevel.Warning >= (uint)log.MinLogLevel)
                {
                    if ( log.LogType == enLogType.XmlFile )
                    {
                        log.LogWarningMessage(sIdentity, sSubIdentity, sMessage);
                    }
                    else
                    {
                        log.LogWarningMessage(sIdentity, sSubIdentity, sMessage);
                    }
                }
            }
        }
        /// <summary>
        /// Filters Warning messages on the copied log before calling the static overload.
        /// </summary>
        public void LogWarningMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            CPTLog log = m_log;
            if ( log != null )
            {
                // 3 is warning
                if ((uint)enLogLevel.Warning >= (uint)log.MinLogLevel)
                {
                    LogWarningMessage(log, sIdentity, sSubIdentity, sMessage);
                }
            }
        }


        #endregion
    }
}
