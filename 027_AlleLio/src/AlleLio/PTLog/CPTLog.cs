using System;
using System.Xml;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.Permissions;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using AlleLio.GalraRo;
using AlleLio.PTPolicy;

namespace AlleLio.PTLog
{
    //=============================================================================
    // C L A S S /////////////////////// C P T L o g /////////////////////// C L A S S
    //=============================================================================
    /// <summary>
    /// Encapsulates most if not all of the logging features for the ProtectTools 
    /// project.
    /// </summary>
    /// 
    [Serializable()]
    [ComVisible(false)]
    public class CPTLog : IPTLog, IDisposable
    {
        #region DATA
        // Configuration passed in through the interface
        private enLogType m_eLogType = enLogType.XmlFile;
        private string m_sLogFile = string.Empty;
        private string m_sPolicyFile = string.Empty;
        private string m_sIdentity = string.Empty;
        private string m_sSubIdentity = string.Empty;
        private string m_sProcessName = string.Empty;
        private string m_sApplicationName = string.Empty;
        /// <summary>
        /// Captured once, when the instance is constructed. Set UserName to change what is shown.
        /// </summary>
        private string m_sUserName = WindowsIdentity.GetCurrent().Name;

        // Internal configuration
        private string m_sLastErrorMessage = string.Empty;
        private bool m_bAutoSave = true;
        private bool m_bAppendMode = true;
        private bool m_bShowTimeStamp = true;
        private bool m_bShowIdentity = true;
        private bool m_bShowSubIdentity = true;
        private bool m_bShowProcessName = true;
        private bool m_bShowLogLevel = true;
        private bool m_bShowMessage = true;
        private bool m_bShowThreadId = true;
        private bool m_bShowUserName = false;
        private bool m_bShowApplicationName = false;
        private bool m_bShowLabels = false;
        /// <summary>
        /// Assigned by InitLogLevel in every constructor.
        /// </summary>
        private enLogLevel m_eMinLogLevel;
        private enLogLevel m_eMaxLogLevel = enLogLevel.User;
        private enXmlEscape m_eXmlEscape = enXmlEscape.Ampersand;
        /// <summary>
        /// Must match the root element written by Open and SetStaticWriter, and the length
        /// enNodeLogName.LogFile gives in LogMessage.
        /// </summary>
        private string m_sCloseLogTag = "</LogFile>";

        // Current state information
        private bool m_bIsOpen = false;
        private bool m_bChanged = false;
        private TextWriter m_twTextFile = null;
        private XmlDocument m_xdXmlFile = null;
        private EventLog m_elEventLog = null;
        private FileStream m_fileStream = null;
        private byte[] m_baCloseLogTag = null;
        private byte[] m_baNewLine = null;
        private enLogEncryptionType m_enEncryptLog = enLogEncryptionType.Symmetric;
        // encryption key and initialization vector (placeholders, supply the real values)
        byte[] m_rijnKey = new byte[32];
        byte[] m_rijnIV = new byte[16];
        // to use symmetric encryption    
        private SymmetricAlgorithm m_symEncAlg = null;
        // To support CDATA element in xml log file
        private byte[] m_baCdataBegin = null;
        private byte[] m_baCdataEnd = null;
        // event log used as emergency logger
        private static EventLog m_elEmergency = null;
        // To support pseudo thread safe logging
        private static XmlWriter m_xWriter = null;
        /// <summary>
        /// Serialises calls to SetStaticWriter, which replaces the shared writer.
        /// </summary>
        private static object m_oSyncRoot = new Object();
        private bool m_bDisposed = false;
        // "singleton" of sorts with default constructor
        protected static CPTLog m_Log = null;
        /// <summary>
        /// Caches the default log directory after the first lookup.
        /// </summary>
        protected static string m_sLogLocation = null;
        #endregion

        public enLogLevel MinLogLevel
        {
            get { return m_eMinLogLevel; }
        }

        public enLogLevel MaxLogLevel
        {
            get { return m_eMaxLogLevel; }
        }

        public enLogEncryptionType EncryptLog
        {
            get { return m_enEncryptLog; }
            set { m_enEncryptLog = value; }
        }

        #region METHODS
        // Constructors
        /// <summary>
        /// Method : Protected constructor to create a Log Instance, used by the 
        ///          instance retrieval methods of the CPTLog class
        /// </summary>
        /// 
        protected CPTLog()
        {
            // InitLogLevel runs first because it sets the level range that PolicyAllowsLogging
            // reads, and it may already write to the event log.
            InitLogLevel();
            //retrieve logging path
            SetDefaultLogFile();
            // InitByteArrays must run before the first XmlFile entry, which writes m_baNewLine and
            // m_baCloseLogTag.
            InitByteArrays();
        }

        /// <summary>
        /// Method : Returns a reference to the log.
        /// 
        /// Returns a reference to the static log instance. If the log is null, 
        /// then a new log is created with the default settings.
        /// </summary>
        /// 
        public static CPTLog GetLog()
        {
            // Created with default settings on the first call; later calls return the same object.
            if (m_Log == null) {
                m_Log = new CPTLog();
            }
            CheckLog();
            return m_Log;
        }

        private static void CheckLog()
        {
            if (m_Log == null) {
                if (m_Log.PolicyAllowsLogging(enLogLevel.Warning)) {
                    LogToEventLog("Unable to retrieve a CPTLog object. CPTLog object is null", EventLogEntryType.Warning, 1742);
                }
            } else {
                // Each retrieval writes an Information entry to the event log when the level range
                // allows it.
                if (m_Log.PolicyAllowsLogging(enLogLevel.Information)) {
                    LogToEventLog("Log retrieved, " + m_Log.LogFile, EventLogEntryType.Information, 1743);
                }
            }
        }
        /// <summary>
        /// Method : Returns a reference to the log.
        /// 
        /// Returns a reference to the static log instance. Uses the parameters passed
        /// in to configure the log to do the type of logging desired.
        /// </summary>
        /// 
        public static CPTLog GetLog(enLogType elogType, string sFileName)
        {
            if (m_Log == null) {
                m_Log = new CPTLog(elogType, sFileName);
            } else {
                // Reconfigures the shared instance, so the new type and file apply to every holder
                // of it, not only to this caller.
                m_Log.SetLogging(elogType, sFileName);
            }
            CheckLog();
            return m_Log;
        }


        /// <summary>
        /// Method : Protected constructor to create a Log Instance, used by the 
        ///          instance retrieval methods of the CPTLog class
        /// </summary>
        /// 
        protected CPTLog(enLogType elogType, string sFileName)
        {
            InitLogLevel();
            // For XmlFileThreadSafe, SetLogging opens the static writer here, before
            // InitByteArrays; that path does not use the byte arrays.
            SetLogging(elogType, sFileName);
            InitByteArrays();
        }
        
        /// <summary>
        /// Initializes byte arrays used in string formating. Is called by the constructors
        /// </summary>
        private void InitByteArrays()
        {
            // The tag is ASCII, so its UTF-8 form is 10 bytes, one per character. The seek
            // arithmetic in LogMessage relies on this.
            m_baCloseLogTag = Encoding.UTF8.GetBytes(m_sCloseLogTag);
            String sNewLine = "\r\n";
            // CRLF is fixed here rather than taken from the environment. It matches the line
            // ending File.WriteAllLines uses on Windows for the skeleton file, which the 12-byte
            // seek counts on.
            m_baNewLine = Encoding.UTF8.GetBytes(sNewLine);
            InitCrypto();
        }

        /// <summary>
        /// Initializes the encryption component. Is called by InitByteArrays, and thus 
        /// indirectly by the constructors.
        /// </summary>
        private void InitCrypto()
        {
            // EncryptLog is read only here, at construction, when it still holds the field default
            // of Symmetric. Changing EncryptLog later neither creates nor drops m_symEncAlg, and
            // the XmlFile writer skips encryption whenever m_symEncAlg is null.
            if (EncryptLog == enLogEncryptionType.Symmetric) {
                m_symEncAlg = SymmetricAlgorithm.Create();
                // PKCS7 padding lets an entry of any length be encrypted, because the last block
                // is always padded.
                m_symEncAlg.Padding = PaddingMode.PKCS7;
            } else if (EncryptLog == enLogEncryptionType.Asymetric) {
                m_symEncAlg = null;
            } else {
                m_symEncAlg = null;
            }

            // Support for CDATA embedded in xml log file
            String sBegin = "<![CDATA[";
            String sEnd = "]]>";
            
            m_baCdataBegin = Encoding.UTF8.GetBytes(sBegin);
            m_baCdataEnd = Encoding.UTF8.GetBytes(sEnd);
        }

        /// <summary>
        /// Initializes the default location of the Log File. This method is called
        /// by the constructor(s)
        /// </summary>
        private void SetDefaultLogFile()
        {
            String newPath=null;
            // m_sLogFile now holds the directory only; the file name is appended below.
            SetLoggingLocation(ref m_sLogFile);
            DirectoryInfo directory = null;
            // Failures to create the directory are ignored. Open creates the directory again
            // before the first write.
            try {
                directory = new DirectoryInfo(m_sLogFile);
                if ((directory != null) && (!directory.Exists)) {
                    directory.Create();
                }
            } catch {
            }

            m_sLogFile = m_sLogFile + "\\PTLOGS.xml";

	        if (File.Exists(m_sLogFile))
            {
                try
                {
                    FileInfo fileInfo = new FileInfo(m_sLogFile);
                    // Rotation happens only at construction, when the default file is over
                    // 1,000,000 bytes. Smaller files are appended to.
                    if (fileInfo.Length > 1000000)
                    {
                        // Every .xml file whose path contains "PTLOG" is a candidate, including
                        // the current PTLOGS.xml.
                        string[] privateFilePath = Directory.GetFiles(fileInfo.DirectoryName, "*.xml");
                        StringCollection mylogs = new StringCollection();
                        foreach (string s in privateFilePath)
                        {
                            if (s.Contains("PTLOG"))
                            {
                                mylogs.Add(s);
                            }//if s PTLOG
                        }//foreach

                        int begin, end, value;
                        int max = 0;
                        char[] delimiters = new char[] {'0','1','2','3','4','5','6','7','8','9'};
                        foreach (String file in mylogs)
                        {
                            // The number is the text from the first digit anywhere in the full
                            // path up to ".xml"; "...\PTLOGS_0003.xml" gives "0003", which parses
                            // as 3. A path with no digit gives -1 and is skipped. Text that does
                            // not parse as a 16-bit number throws, and that file is skipped.
                            begin = file.IndexOfAny(delimiters,0);
                            if (begin > 0)
                            {
                                //get the fragment
                                string fragment = file.Remove(0, begin);
                                //get rid of extension
                                fragment = fragment.Replace(".xml", "");
                                try
                                {
                                    value = Convert.ToInt16(fragment);
                                    if (value > max)
                                    {
                                        max = value;
                                    }
                                }
                                catch (Exception e)
                                {
                                    //bad file
                                }
                            }
                        }//forearch

                        // The next number after the highest one found. With 0001 to 0003 present,
                        // the archive becomes PTLOGS_0004.xml.
                        max++;
                        if (max < 10)
                        {
                            // Padded to four digits, so 4 becomes "0004".
                            string filenum = "000" + max.ToString();
                            newPath = fileInfo.DirectoryName + "\\PTLOGS_" + filenum + ".xml";
                        }
                        else
                        {
                            // Once the highest number is 9, no new number is used. The archive
                            // overwrites the candidate with the oldest last-write time, so the
                            // numbered archives stop at 0001 to 0009.
                            DateTime oldest = File.GetLastWriteTime(fileInfo.DirectoryName + "\\PTLOGS_0009.xml");
                            string file = mylogs[0];
                            foreach (string s in mylogs)
                            {
                                DateTime date = File.GetLastWriteTime(s);
                                if (date.CompareTo(oldest) < 0)
                                {
                                    oldest = date;
                                    file = s;
                                }//if
                            }//foreach
                            newPath = file;
                        }//if-else max <10

                        //refresh our queue of old files
                        File.Copy(m_sLogFile, newPath, true);
                        
                        //get rid of old file
                        File.Delete(m_sLogFile);
                    }//if filelenth>1Mb
                }
                catch (Exception e)
                {
                    //doesn't matter, just see if renaming old file 
                }//try-catch
	        }
        }

        /// <summary>
        /// InitLogLevel() is a protected method used to configure the default log settings.
        /// </summary>
        /// 
        private void InitLogLevel()
        {
            //  Set default values for application name and process name
            try {
                // Element 0 of the command-line arguments is the program name. If it cannot be
                // read, "Unknown" is used.
                m_sApplicationName = Environment.GetCommandLineArgs()[0];
            } catch {
                m_sApplicationName = "Unknown";
            }

            Process myself = null;
            try {
                myself = Process.GetCurrentProcess();
            }catch(Exception ex){
                ChpqException.GetMessages(ex);
            }

            try {
                if (myself != null) {
                    m_sProcessName = myself.ProcessName;
                    
                    if ((m_sProcessName != null) && (m_sProcessName != string.Empty)) {
                        m_sProcessName = m_sProcessName.Trim();
                    } else {
                        throw new ChpqException("Could not retrieve the current process name");
                    }
                } else {
                    throw new ChpqException("Could not retrieve the current process.");
                }
            }catch(Exception e){
                // Any failure to get a non-empty process name, including the two explicit throws
                // above, falls back to the application name.
                m_sProcessName = m_sApplicationName;
            }

            //  Now the default logging

            // Start logging at the lowest level
            m_eMinLogLevel = enLogLevel.TraceIn;
            // Log up to critical
            m_eMaxLogLevel = enLogLevel.Critical;

            
            string strMessage = "UNKNOWN ERROR";
            CPTPolicy policy = null ;
            try {
                
                // If the policy cannot be loaded, the exception text is kept for the event-log
                // entry below and the default range stays in force.
                policy = CPTPolicy.GetPolicy(CPTPolicy.enPolicyType.Global);
                
            } catch (Exception e) {
                strMessage = e.Message;
                policy = null;
            }
            

            if (policy != null) {
                object oLogLevel;
                string strUnImportant1, strUnImportant2, strLastSavedCredential, strLastCheckcredentialTime;
                
                // Only a result of 0 counts as success; any other result keeps the default range
                // of TraceIn to Critical.
                int iResult = policy.Get("DebugLogging", out oLogLevel, out strUnImportant1, out strUnImportant2, out strLastSavedCredential, out strLastCheckcredentialTime);
                if (iResult == 0) {
                    // The minimum comes from the first out value, cast to string, and the maximum
                    // from the fourth out string. A name StringToLogLevel does not recognise
                    // becomes NoLogging.
                    m_eMinLogLevel = StringToLogLevel((string)oLogLevel);
                    m_eMaxLogLevel = StringToLogLevel(strLastSavedCredential);
                } else {
                    //it's ok, just default values will be used
                }
            } else {
                LogToEventLog("Could not set global logging policy for AlleLio Security Manager.\n\nException: " + strMessage, EventLogEntryType.Error, 18);
            }
            
        }
        /// <summary>
        /// Sets the static writer for xml logs
        /// </summary>
        private void SetStaticWriter()
        {
            if (m_eLogType==enLogType.XmlFileThreadSafe) {
                //first make sure directory is there
                String sFilePath = Path.GetFullPath(m_sLogFile);
                String newPath = Path.GetDirectoryName(sFilePath);
                if (!Directory.Exists(newPath))
                {
                    Directory.CreateDirectory(newPath);
                }

                bool gotLock = false;
                try
                {
                    // Closing the old writer, backing up the file and creating the new writer all
                    // happen under m_oSyncRoot, so two calls to this method cannot interleave.
                    Monitor.Enter(m_oSyncRoot, ref gotLock);

                    //Dispose of our current writer if we have one
                    CloseStaticWriter();

                    // XmlWriter.Create truncates an existing file, so the old content is copied to
                    // a backup first.
                    if (File.Exists(m_sLogFile))
                    {
                        //move our log to a new file, so we don't overrite good data
                        //but we don't keep a bunch of files around either
                        ManageLogFiles(m_sLogFile);
                    }

                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Indent = true;
                    // Closing the writer also closes the underlying file.
                    settings.CloseOutput = true;
                    settings.ConformanceLevel = ConformanceLevel.Auto;
                    settings.NewLineHandling = NewLineHandling.Entitize;
                    



                    m_xWriter = XmlWriter.Create(m_sLogFile, settings);
                    // The declaration is written as a processing instruction. The LogFile root
                    // element opened below stays open until CloseStaticWriter ends the document,
                    // so this file is a complete document only after the writer is closed.
                    m_xWriter.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"utf-8\"");
                    String sAppName = Path.GetFileName(this.LongPathName(Path.GetFullPath(Environment.GetCommandLineArgs()[0])));
                    String sLogFileName = Path.GetFileName(this.LongPathName(Path.GetFullPath(m_sLogFile)));
                    String sTimeStamp = this.TimeStamp();
                    String sComment = "Log file " + sLogFileName + " created by " + sAppName + " at " + sTimeStamp;
                    m_xWriter.WriteComment(sComment);
                    m_xWriter.WriteStartElement(enNodeLogName.LogFile.ToString());
                    m_bIsOpen = true;
                }
                finally
                {
                    if (gotLock)
                    {
                        Monitor.Exit(m_oSyncRoot);
                    }
                }
                
            }
        }

        /// <summary>
        /// Do any other log management desired, as to keep logs from growing too long. 
        /// This method is called by setStaticWriter()
        /// </summary>
        /// <param name="sLogFile"></param>
        private void ManageLogFiles(string sLogFile)
        {
            //setup a copy file
            String currentDirectory = string.Empty;
            // The backup name inserts a GUID and ".CPTLog.BAK" before the last extension.
            // "logs\app.xml" becomes "logs\app.<guid>.CPTLog.BAK.xml", "logs\a.b.xml" becomes
            // "logs\a.b.<guid>.CPTLog.BAK.xml", and a name with no dot gets ".CPTLog.BAK.xml"
            // appended after the GUID.
            System.Guid guid = System.Guid.NewGuid();
            String newFileName = string.Empty;
            String[] parts = null;
            char[] delimiter=new char[1];
            delimiter[0]='\\';
            //get path info
            parts = sLogFile.Split(delimiter);
            int i = 0;
            for(i=0;i<(parts.Length-1);i++)
            {
                newFileName = newFileName + parts[i] + "\\";
            }
            currentDirectory=newFileName;
            delimiter[0]='.';
            parts = parts[i].Split(delimiter);
            if(parts.Length==1)
            {
                newFileName=newFileName+parts[0]+"."+guid.ToString()+".CPTLog.BAK.xml";
            }
            else
            {
                for(i=0;i<(parts.Length-1);i++)
                {
                    newFileName = newFileName+parts[i]+".";
                }
                newFileName = newFileName + guid.ToString()+".CPTLog.BAK";
                newFileName=newFileName+"."+parts[i];
            }

            //make a new backup copy of log
            try
            {
                // The copy does not overwrite, and the GUID keeps the name unique. A failed copy
                // is ignored, so the writer is still created and the original content is then lost
                // to the truncation in SetStaticWriter.
                File.Copy(sLogFile, newFileName);
            }
            catch { }

            //do sweep to delete old .CPTLog.BAK logs
            //get all our old logs
            DirectoryInfo directory = new DirectoryInfo(currentDirectory);
            if (directory != null)
            {
                // Only backups whose name ends in ".CPTLog.BAK.xml" are swept, which means those
                // made from .xml files or from names with no extension. A backup of "app.log" is
                // named "...CPTLog.BAK.log" and is never removed here.
                FileInfo[] allOldLogs = directory.GetFiles("*.CPTLog.BAK.xml");
                if (allOldLogs != null)
                {
                    // Backups not accessed for seven days are deleted. A failed delete is ignored
                    // and tried again the next time a writer is created.
                    TimeSpan aWeek = new TimeSpan(7, 0, 0, 0);
                    DateTime oneWeekAgo = DateTime.Now.Subtract(aWeek);
                    foreach (FileInfo file in allOldLogs)
                    {
                        if (file.LastAccessTime < oneWeekAgo)
                        {
                            try
                            {
                                File.Delete(file.FullName);
                            }
                            catch { }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Do proper close for xmlwriter 
        /// </summary>
        private void CloseStaticWriter()
        {
            if (m_xWriter != null)
            {
                try
                {
                    try
                    {
                        // WriteEndDocument closes the open root element. A failure is ignored so
                        // that Close in the finally still releases the file and the field is
                        // cleared.
                        m_xWriter.WriteEndDocument();
                    }
                    catch { }
                }
                finally { 
                    m_xWriter.Close();
                    m_xWriter = null;
                } 
            }
        }
        

        //
        //  Accessor properties
        //

        /// <summary>
        /// Method : LogType
        /// 
        /// Read-only property containing the type of logging being performed 
        /// by the log instance.
        /// </summary>
        /// 
        public enLogType LogType
        {
            get { return m_eLogType; }
        }

        /// <summary>
        /// Method : LogFile
        /// 
        /// Read-only property containing the log file being used by the log instance.
        /// </summary>
        /// 
        public string LogFile
        {
            get { return m_sLogFile; }
        }

        /// <summary>
        /// Method : PolicyFile
        /// 
        /// Read-write property containing the policy file being used by the log instance.
        /// </summary>
        /// 
        public string PolicyFile
        {
            get { return m_sPolicyFile; }
            set 
            { 
                if (m_sPolicyFile != value) {
                    m_sPolicyFile = value;
                }
            }
        }

        /// <summary>
        /// Method : Identity
        /// 
        /// Read-write property containing the identity string used by the log instance
        /// to identify log entries. The identity string is typically used to mark the 
        /// class or module generating the log entry.
        /// </summary>
        /// 
        public string Identity
        {
            get { return m_sIdentity; }
            set { m_sIdentity = value; }
        }

        /// <summary>
        /// Method : SubIdentity
        /// 
        /// Read-write property containing the sub-identity string used by the log instance
        /// to identify log entries. The identity string is typically used to mark the 
        /// thread, function or module generating the log entry.
        /// </summary>
        /// 
        public string SubIdentity
        {
            get { return m_sSubIdentity; }
            set { m_sSubIdentity = value; }
        }

        /// <summary>
        /// Property : ApplicationName
        /// 
        /// Property used to set a specific application name for the log. The
        /// property will be ignored for all XmlFile logs, as the value is encoded
        /// in the path name of the log.
        /// </summary>
        /// 
        public string ApplicationName
        {
            get { return m_sApplicationName; }
            set { m_sApplicationName = value; }
        }


        /// <summary>
        /// Property : ProcessName
        /// 
        /// Property used to set a specific process name for the log. The
        /// property will be ignored for all XmlFile logs, as the value is encoded
        /// in the path name of the log.
        /// </summary>
        /// 
        public string ProcessName
        {
            get { return m_sProcessName; }
            set { m_sProcessName = value; }
        }

        /// <summary>
        /// Method : ShowTimeStamp
        /// 
        /// Read-write property containing an indication of whether log entries will
        /// indicate when the entries were made up to millisecond resolution.
        /// </summary>
        /// 
        public bool ShowTimeStamp
        {
            get { return m_bShowTimeStamp; }
            set { m_bShowTimeStamp = value; }
        }

        /// <summary>
        /// Property UserName
        /// 
        /// Read-write property containing the custom user name for the log. The custom 
        /// property is shown instead of the actual user name if the ShowUserName property
        /// is set to True.
        /// </summary>
        /// 
        public string UserName
        {
            get { return m_sUserName; }
            set { m_sUserName = value; }
        }


        /// <summary>
        /// Property : ShowUserName
        /// 
        /// Read-write property that controls whether to show the user name in the log or not.
        /// By default, the property is false. If set to True, the UserName property will be 
        /// consulted to determine what value, if any, to show. If the UserName property is empty,
        /// Setting this property to false will turn off the showing the user name in the log.
        /// </summary>
        /// 
        public bool ShowUserName
        {
            get { return m_bShowUserName; }
            set { m_bShowUserName = value; }
        }


        /// <summary>
        /// Property : ShowApplicationName
        /// 
        /// Read-write property that controls whether to show the application name in the log or not.
        /// By default, the property is false. If set to True, the ApplicationName property will be 
        /// consulted to determine what value, if any, to show. If the ApplicationName property is
        /// empty, the command line for the application will be used as the application name.
        /// Setting this property to false will turn off the showing the application name in the log.
        /// This property controls the appearance of the application name in the log file, but
        /// the ApplicationName property value is always retrieved for use by other/internal methods.
        /// </summary>
        /// 
        public bool ShowApplicationName
        {
            get { return m_bShowApplicationName; }
            set { m_bShowApplicationName = value; }
        }


        /// <summary>
        /// Read-write property indicating whether to show the process name with the 
        /// log entries or not. Any non-empty string is considered to be True.
        /// </summary>
        /// 
        public bool ShowProcessName
        {
            get { return m_bShowProcessName; }
            set { m_bShowProcessName = value; }
        }

        /// <summary>
        /// Read-write property indicating whether to show the log level for the log
        /// entries or not. Any non-empty string is considered to be True.
        ///  This property controls the appearance of the log level value, but
        /// the log level value is always retrieved for use by other/internal methods.
        /// </summary>
        /// 
        public bool ShowLogLevel
        {
            get { return m_bShowLogLevel; }
            set { m_bShowLogLevel = value; }
        }


        /// <summary>
        /// Read-write property indicating whether to show the message for the 
        /// log entries or not. Any non-empty string is considered to be True.
        ///
        /// If false, the ShowMessage property will cause the log entry to be 
        /// just be a timestamp and the identity, with any user information that is
        /// configured to be logged.
        /// </summary>
        /// 
        public bool ShowMessage
        {
            get { return m_bShowMessage; }
            set { m_bShowMessage = value; }
        }


        /// <summary>
        /// Read-write property indicating whether to show the thread ID for the 
        /// log entries or not. Any non-empty string is considered to be True.
        /// </summary>
        /// 
        public bool ShowThreadId
        {
            get { return m_bShowThreadId; }
            set { m_bShowThreadId = value; }
        }


        /// <summary>
        /// Read-write property containing a Boolean value indicating whether log entries
        /// should be saved and flushed after each log entry.
        /// 
        /// NOTE: For log types TextFile or XmlFile, this value MUST be true if you are 
        ///       going to see the log entries in your log file immediately. Otherwise,
        ///       the application must explicitly call Save().
        ///       
        ///       For logging in the Event Log and Event Viewer, no Save() operation is required.
        /// </summary>
        /// 
        public bool AutoSave
        {
            get { return m_bAutoSave; }
            set { m_bAutoSave = value; }
        }


        /// <summary>
        /// Read-write property containing a Boolean value indicating whether log entries
        /// should appended to the end of an existing log or new log files should be by 
        /// clearing out and existing log.
        /// 
        /// NOTE: If the append mode is excecuted on an existing log, it will be as if the
        ///       log does not exist, and a new log will be generated. NO ERROR CONDITION
        ///       will be raised or reported in this condition, as the desired result is
        ///       accomplished.
        /// </summary>
        /// 
        public bool AppendMode
        {
            get { return m_bAppendMode; }
            set { m_bAppendMode = value; }
        }

        public enXmlEscape XmlEscape
        {
            get { return m_eXmlEscape; }
            set { m_eXmlEscape = value; }
        }

        public bool ShowLabels
        {
            get { return m_bShowLabels; }
            set { m_bShowLabels = value; }
        }

        /// <summary>
        /// Method : LastErrorMessage
        /// 
        /// Read-Only property to get the error message text of the
        /// last error which occurred.
        /// </summary>
        /// 
        public string LastErrorMessage
        {
            get { return m_sLastErrorMessage; }
        }

        /// <summary>
        /// Method : SetLogging
        /// 
        /// SetLogging() is called to set the logging configuration desired. This is equivalent
        /// to directly setting the LogType and LogFile properties desired, but all at once.
        ///  If the parameters of this call are invalid, then nothing is changed.
        /// 
        /// If return value is false, then an error has occurred. Look in LastErrorMessage
        /// property for the error message text.
        /// 
        /// Returns True if successful, False otherwise.
        /// </summary>
        /// 
        public bool SetLogging(enLogType eLogType, string sLogFile)
        {
            bool bResult = false;
            bool bReopen = false;
            m_sLastErrorMessage = string.Empty;

            //  Check for the simple situation where we are logging to the Event Viewer when they
            //  are logging to the EventLog. No point in closing and re-opening the log
            if (!IsValidLogType(eLogType)) {
                m_sLastErrorMessage = "Invalid log type";
            } else if ((m_eLogType == enLogType.EventLog) && (eLogType == m_eLogType)) {
                bResult = true;
                // Staying on EventLog needs no close. The comparison only decides whether the
                // assignments below run, and for EventLog they set only the type.
                bReopen = (m_sLogFile.ToLowerInvariant() != sLogFile.Trim().ToLowerInvariant());
            } else if ((m_eLogType == eLogType) && (IsSameFile(m_sLogFile, sLogFile))) {
                bResult = true;
            } else {
                // A different type or file closes the current log first. The new settings are
                // recorded below.
                if (m_bIsOpen) {
                    bResult = Close();
                    bReopen = true;
                } else {
                    bResult = bReopen = true;
                }
            }

            // if needed , set log locations
            if (bResult) {
                if (bReopen) {
                    // File-based types are only recorded here; the first LogMessage opens them.
                    if (eLogType==enLogType.TextFile|| eLogType == enLogType.XmlFile) {
                        if (IsValidFileName(sLogFile)) {
                            m_eLogType = eLogType;
                            m_sLogFile = sLogFile.Trim();
                        } else {
                            m_sLastErrorMessage = "Invalid file name";
                        }
                    } else if (eLogType == enLogType.EventLog) {
                        m_eLogType = eLogType;
                    }
                    
                }
            }

            if (bResult) {
                if (bReopen) {
                    // The thread-safe type is opened at once, so the shared writer exists before
                    // the first entry.
                    if (eLogType == enLogType.XmlFileThreadSafe) {
                        if (IsValidFileName(sLogFile)) {
                            m_eLogType = eLogType;
                            m_sLogFile = sLogFile.Trim();
                            Open();
                        } else {
                            m_sLastErrorMessage = "Invalid file name";
                        }
                    }
                }
            }
            // True with a non-empty LastErrorMessage means the file name was rejected. The
            // previous log may already be closed, and the previous type and file stay recorded.
            return bResult;
        }

        /// <summary>
        /// Method : LogMessageEx
        /// 
        /// The extended LogMessage() is called to log text to the log with a log
        /// level and log identity and sub-identity.
        ///  
        /// If return value is false, then an error has occurred. Look in LastErrorMessage
        /// property for the error message text.
        /// 
        /// Returns True if successful, False otherwise.
        /// </summary>
        /// 
        public bool LogMessageEx(enLogLevel eLogLevel, string sIdentity, string sSubIdentity, string sMessage)
        {
            bool bResult = true;
            try {
                // Null arguments become empty strings, so the identity elements and the escaping
                // step never see null.
                if (sIdentity == null) {
                    sIdentity = string.Empty;
                }
                if (sSubIdentity == null) {
                    sSubIdentity = string.Empty;
                }
                if (sMessage == null) {
                    sMessage = string.Empty;
                }
                // LogMessage takes the identity and sub-identity from the fields. The per-call
                // values are swapped in for the call, and the previous values are restored
                // afterwards.
                string sIdentityTemp = m_sIdentity;
                string sSubIdentityTemp = m_sSubIdentity;
                m_sIdentity = sIdentity;
                m_sSubIdentity = sSubIdentity;
                LogMessage(eLogLevel, sMessage);
                m_sIdentity = sIdentityTemp;
                m_sSubIdentity = sSubIdentityTemp;
            } catch (Exception ex) {
                
                try { 
                    
                    string result = "Log level: " + eLogLevel.ToString() + ".\n" +
                        "Identity: " + sIdentity + ".\n" + "Subidentity: " + sSubIdentity + ".\n" +
                        "Message: " + sMessage + ".\n" +
                        "Exception received trying to log: " + ChpqException.GetMessages(ex);
                    LogToEventLog(result, EventLogEntryType.Error, 18);
                } catch (Exception e) {
                    try {
                        LogToEventLog("Exception attempting to log to the Event Log: " + e.Message, EventLogEntryType.Error, 18);
                    } catch { }
                }
            }
            return bResult;
        }

        /// <summary>
        /// Method : LogMessage
        /// 
        /// LogMessage() is called to log text to the log with a log level.
        ///  
        /// If return value is false, then an error has occurred. Look in LastErrorMessage
        /// property for the error message text.
        /// 
        /// Returns True if successful, False otherwise.
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogMessage(enLogLevel eLogLevel, string sMessage)
        {
            string strThreadId=string.Empty;
            try {
                // The managed thread id in hex: id 26 is shown as "0x1A".
                strThreadId = "0x" + Thread.CurrentThread.ManagedThreadId.ToString("X");
            } catch {
                strThreadId = "Indeterminate Thread ID";
            }


            bool bResult = false;
            try {
                if (PolicyAllowsLogging(eLogLevel)) {

                    DateTime dtNow = DateTime.Now;
                    m_sLastErrorMessage = string.Empty;

                    // The log is opened lazily. An open log is used as is; otherwise Open is
                    // tried, and if it fails the call returns false with Open's message.
                    bResult = ((m_bIsOpen == true) || (Open() == true));
                    if (bResult) {
                        // The time is read once, before any formatting, so the entry records when
                        // logging was requested rather than when it was written.
                        string sTimeStamp = TimeStamp(dtNow);
                        switch (m_eLogType) {
                            case enLogType.TextFile:
                                string sTextMessage = string.Empty;

                                // Fields are joined by ", " only between the fields present,
                                // starting with the timestamp. With the defaults a line reads
                                // "<timestamp>, svc, Warning, disk low". The text format has no
                                // identity, sub-identity or thread id; only the XML formats
                                // include them.
                                if (m_bShowTimeStamp) {
                                    if (sTextMessage.Length > 0) {
                                        sTextMessage = sTextMessage + ", ";
                                    }
                                    sTextMessage = sTextMessage + sTimeStamp;
                                }

                                if (m_bShowProcessName) {
                                    if (sTextMessage.Length > 0) {
                                        sTextMessage = sTextMessage + ", ";
                                    }
                                    if (m_bShowLabels) {
                                        sTextMessage = sTextMessage + "Process: ";
                                    }
                                    sTextMessage = sTextMessage + m_sProcessName;
                                }

                                if (m_bShowApplicationName) {
                                    if (sTextMessage.Length > 0) {
                                        sTextMessage = sTextMessage + ", ";
                                    }
                                    if (m_bShowLabels) {
                                        sTextMessage = sTextMessage + "Application: ";
                                    }
                                    sTextMessage = sTextMessage + m_sApplicationName;
                                }

                                if (m_bShowUserName) {
                                    if (sTextMessage.Length > 0) {
                                        sTextMessage = sTextMessage + ", ";
                                    }
                                    if (m_bShowLabels) {
                                        sTextMessage = sTextMessage + "User: ";
                                    }
                                    sTextMessage = sTextMessage + m_sUserName;
                                }

                                if (m_bShowLogLevel) {
                                    if (sTextMessage.Length > 0) {
                                        sTextMessage = sTextMessage + ", ";
                                    }
                                    if (m_bShowLabels) {
                                        sTextMessage = sTextMessage + "LogLevel: ";
                                    }
                                    sTextMessage = sTextMessage + eLogLevel.ToString();
                                }

                                if (m_bShowMessage) {
                                    if (sTextMessage.Length > 0) {
                                        sTextMessage = sTextMessage + ", ";
                                    }
                                    if (m_bShowLabels) {
                                        sTextMessage = sTextMessage + "Message: ";
                                    }
                                    sTextMessage = sTextMessage + sMessage;
                                }
                                LogErrorsToEventLog(sTextMessage,eLogLevel);

                                bResult = false;
                                try {
                                    // WriteLine only buffers. The text reaches the file when Save
                                    // flushes it or Close runs.
                                    m_twTextFile.WriteLine(sTextMessage);
                                    bResult = true;
                                } catch (Exception e) {
                                    m_sLastErrorMessage = e.Message;
                                    LogErrorsToEventLog(m_sLastErrorMessage,enLogLevel.Error);
                                }
                                break;
                            case enLogType.XmlFileThreadSafe:
                                string sXmlThreadSafeMessage = string.Empty;
                                if (m_bShowTimeStamp) {
                                    sXmlThreadSafeMessage = sXmlThreadSafeMessage +
                                        SimpleXmlElement(enNodeLogName.TimeStamp.ToString(), sTimeStamp); ;
                                }

                                if (m_bShowProcessName) {
                                    sXmlThreadSafeMessage = sXmlThreadSafeMessage +
                                        SimpleXmlElement(enNodeLogName.Process.ToString(), m_sProcessName);
                                }

                                if (m_bShowApplicationName) {
                                    sXmlThreadSafeMessage = sXmlThreadSafeMessage +
                                        SimpleXmlElement(enNodeLogName.ApplicationName.ToString(), m_sApplicationName);
                                }

                                if (m_bShowIdentity) {
                                    sXmlThreadSafeMessage = sXmlThreadSafeMessage +
                                        SimpleXmlElement(enNodeLogName.Identity.ToString(), m_sIdentity);
                                }

                                if (m_bShowSubIdentity) {
                                    sXmlThreadSafeMessage = sXmlThreadSafeMessage +
                                        SimpleXmlElement(enNodeLogName.SubIdentity.ToString(), m_sSubIdentity);
                                }

                                if (m_bShowUserName) {
                                    sXmlThreadSafeMessage = sXmlThreadSafeMessage +
                                        SimpleXmlElement(enNodeLogName.User.ToString(), m_sUserName);
                                }

                                if (m_bShowLogLevel) {
                                    sXmlThreadSafeMessage = sXmlThreadSafeMessage +
                                        SimpleXmlElement(enNodeLogName.LogLevel.ToString(), eLogLevel.ToString());
                                }

                                if (m_bShowMessage) {
                                    // check if the message contains an XML escape character
                                    switch (m_eXmlEscape) {
                                        case enXmlEscape.Ampersand:
                                            // '&' is replaced before '<'. In the other order the
                                            // '&' of each new "&lt;" would be escaped again and
                                            // give "&amp;lt;". Only these two characters are
                                            // escaped, which is enough for element content; '>'
                                            // and quotes are left as they are. For example, "a<b &
                                            // c" becomes "a&lt;b &amp; c".
                                            if (sMessage.Contains("&") || sMessage.Contains("<")) {
                                                sMessage = sMessage.Replace("&", "&amp;");
                                                sMessage = sMessage.Replace("<", "&lt;");
                                            }
                                            break;
                                        case enXmlEscape.CData:
                                            if (sMessage.Contains("&") || sMessage.Contains("<")) {
                                                // In CData mode the message is wrapped instead of
                                                // escaped, so its characters appear verbatim in the
                                                // file.
                                                sMessage = "<![CDATA[" + sMessage + "]]>";
                                            }
                                            break;
                                    }

                                    sXmlThreadSafeMessage = sXmlThreadSafeMessage +
                                        SimpleXmlElement(enNodeLogName.Message.ToString(), sMessage);
                                }

                                if (m_bShowThreadId) {
                                    sXmlThreadSafeMessage = sXmlThreadSafeMessage +
                                        SimpleXmlElement(enNodeLogName.ThreadId.ToString(), strThreadId);
                                }
                                // The fields are wrapped in a LogEntry element whose opening tag
                                // is followed by a newline, so each entry starts on its own line.
                                sXmlThreadSafeMessage = SimpleXmlElement(enNodeLogName.LogEntry.ToString(),
                                    sXmlThreadSafeMessage, true);

                                bResult = false;
                                try {
                                    //Make sure we have an open writer
                                    if (m_xWriter == null)
                                    {
                                        // The writer is static and shared by every instance. It is
                                        // null after Clear, Close, Dispose or a failed create, so
                                        // it is rebuilt here on demand. Rebuilding goes through
                                        // SetStaticWriter, which backs up the existing file and
                                        // starts a new one.
                                        SetStaticWriter();
                                    }

                                    // The plain markup is taken as bytes before encryption, and
                                    // those bytes are what gets encrypted.
                                    byte[] baXMLThreadSafeText = Encoding.UTF8.GetBytes(sXmlThreadSafeMessage);
                                    LogErrorsToEventLog(sXmlThreadSafeMessage, eLogLevel);

                                    if (EncryptLog == enLogEncryptionType.Symmetric) {
                                        if (m_symEncAlg != null) {
                                            // An encrypted entry becomes one Base64 string. Base64
                                            // uses only letters, digits, '+', '/' and '=', so the
                                            // text written into the CDATA section can never
                                            // contain "]]>" or markup characters.
                                            sXmlThreadSafeMessage = EncryptToBase64String(baXMLThreadSafeText, EncryptLog);
                                        }
                                    } else if (EncryptLog == enLogEncryptionType.Asymetric) {
                                        // no asymetric encryption yet, but could go here.
                                    } else {
                                        //just write the text as normal Xml
                                    }

                                    bool gotLock = false;
                                    XmlWriter xw = null;
                                    try
                                    {
                                        // The lock is taken on the writer object itself. xw keeps
                                        // that same reference, so Monitor.Exit releases the object
                                        // that was entered even if m_xWriter is replaced or set to
                                        // null while the entry is being written.
                                        Monitor.Enter(xw=m_xWriter, ref gotLock);

                                        if (EncryptLog == enLogEncryptionType.Symmetric)
                                        {
                                            // Encrypted entries are written as a CDATA section
                                            // inside the open root element. Plain entries go
                                            // through WriteRaw below.
                                            m_xWriter.WriteCData(sXmlThreadSafeMessage);
                                            m_xWriter.Flush();
                                        }
                                        else if (EncryptLog == enLogEncryptionType.Asymetric)
                                        {
                                            // no asymetric encryption yet
                                        }
                                        else
                                        {
                                            // WriteRaw writes the string without any escaping. The
                                            // entry markup is built by hand, so the escaping
                                            // applied to the message above is all that keeps the
                                            // output well-formed.
                                            m_xWriter.WriteRaw(sXmlThreadSafeMessage);
                                            m_xWriter.Flush();
                                        }
                                    }
                                    finally
                                    {
                                        if (gotLock)
                                        {
                                            Monitor.Exit(xw);
                                        }
                                    }
                                    
                                    bResult = true;
                                } catch (Exception e) {
                                    m_sLastErrorMessage = e.Message;
                                    LogErrorsToEventLog(m_sLastErrorMessage,enLogLevel.Error);
                                }
                                break;

                            case enLogType.XmlFile:
                                
                                string sXmlMessage = string.Empty;
                                if (m_bShowTimeStamp) {
                                    sXmlMessage = sXmlMessage +
                                        SimpleXmlElement(enNodeLogName.TimeStamp.ToString(), sTimeStamp); ;
                                }

                                if (m_bShowProcessName) {
                                    sXmlMessage = sXmlMessage +
                                        SimpleXmlElement(enNodeLogName.Process.ToString(), m_sProcessName);
                                }

                                if (m_bShowApplicationName) {
                                    sXmlMessage = sXmlMessage +
                                        SimpleXmlElement(enNodeLogName.ApplicationName.ToString(), m_sApplicationName);
                                }

                                if (m_bShowIdentity) {
                                    sXmlMessage = sXmlMessage +
                                        SimpleXmlElement(enNodeLogName.Identity.ToString(), m_sIdentity);
                                }

                                if (m_bShowSubIdentity) {
                                    sXmlMessage = sXmlMessage +
                                        SimpleXmlElement(enNodeLogName.SubIdentity.ToString(), m_sSubIdentity);
                                }

                                if (m_bShowUserName) {
                                    sXmlMessage = sXmlMessage +
                                        SimpleXmlElement(enNodeLogName.User.ToString(), m_sUserName);
                                }

                                if (m_bShowLogLevel) {
                                    sXmlMessage = sXmlMessage +
                                        SimpleXmlElement(enNodeLogName.LogLevel.ToString(), eLogLevel.ToString());
                                }

                                if (m_bShowMessage) {
                                    // check if the message contains an XML escape character
                                    switch (m_eXmlEscape) {
                                        case enXmlEscape.Ampersand:
                                            // Same escaping as in the thread-safe branch, with '&'
                                            // first for the same reason. The two branches build
                                            // identical entries and must be changed together.
                                            if (sMessage.Contains("&") || sMessage.Contains("<")) {
                                                sMessage = sMessage.Replace("&", "&amp;");
                                                sMessage = sMessage.Replace("<", "&lt;");
                                            }
                                            break;
                                        case enXmlEscape.CData:
                                            if (sMessage.Contains("&") || sMessage.Contains("<")) {
                                                sMessage = "<![CDATA["+sMessage+"]]>";
                                            }
                                            break;
                                    }

                                    sXmlMessage = sXmlMessage +
                                        SimpleXmlElement(enNodeLogName.Message.ToString(), sMessage);
                                }

                                if (m_bShowThreadId) {
                                    sXmlMessage = sXmlMessage +
                                        SimpleXmlElement(enNodeLogName.ThreadId.ToString(), strThreadId);
                                }
                                sXmlMessage = SimpleXmlElement(enNodeLogName.LogEntry.ToString(),
                                    sXmlMessage, true);

                                bResult = false;
                                try {
                                    //  Creating the XmlDocument every time a new entry is written
                                    //  is really slow. The log entry is appended to the file instead.

                                    // The closing XML element is rewritten after each entry, so the file
                                    // is opened in a non-appending mode.
                                    if (!File.Exists(m_sLogFile)) {
                                        if (PolicyAllowsLogging(enLogLevel.Information)) {
                                            LogToEventLog("Log file, " + m_sLogFile + ", does not exist. Creating...", EventLogEntryType.Information, 1744);
                                        }
                                        // The file can vanish between calls. Clearing m_bIsOpen
                                        // forces Open to rebuild the skeleton (declaration,
                                        // comment, empty root), so the seek below has a closing
                                        // tag to land on.
                                        m_bIsOpen = false;
                                        Open();
                                    }

                                    if (m_bAppendMode && (File.Exists(m_sLogFile))) {
                                        // FileShare.None takes the file exclusively for the length
                                        // of one entry. If another process or instance has it
                                        // open, this throws, the catch below records the message,
                                        // and the call returns false.
                                        m_fileStream = new FileStream(m_sLogFile, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
                                        // "LogFile" is 7 characters, so this comes to 12 bytes:
                                        // the 10 bytes of "</LogFile>" plus the CRLF that
                                        // File.WriteAllLines adds after the last line when Open
                                        // creates the file. Writing from Length - 12 overwrites
                                        // that closing tag, and the tag is written again after the
                                        // entry below.
                                        int iCloseLen = enNodeLogName.LogFile.ToString().Length + 5;

                                        // For a new skeleton file of N bytes, the entry starts at
                                        // byte N - 12, exactly where "</LogFile>" began. This
                                        // arithmetic holds only while m_sCloseLogTag, the root
                                        // element written by Open and enNodeLogName.LogFile all
                                        // name the same element.
                                        long lWriteLoc = m_fileStream.Length - iCloseLen;

                                        m_fileStream.Seek(lWriteLoc, SeekOrigin.Begin);
                                        byte[] baXMLText = Encoding.UTF8.GetBytes(sXmlMessage);
                                        LogErrorsToEventLog(sXmlMessage, eLogLevel);

                                        // encrypt log
                                        // -----------
                                        if (EncryptLog == enLogEncryptionType.Symmetric) {
                                            if (m_symEncAlg != null) {
                                                baXMLText = EncryptToCdata(baXMLText, EncryptLog);
                                            }
                                        } else if (EncryptLog == enLogEncryptionType.Asymetric) {
                                            // no asymetric encryption yet, but could go here.
                                        } else {
                                            //just write the text as normal Xml
                                        }

                                        m_fileStream.Write(baXMLText, 0, baXMLText.Length);
                                        m_fileStream.Write(m_baNewLine, 0, m_baNewLine.Length);
                                        // The entry, a CRLF and the closing tag are written in
                                        // that order. After every call the file therefore ends
                                        // with the root end tag and stays a loadable document
                                        // between entries.
                                        m_fileStream.Write(m_baCloseLogTag, 0, m_baCloseLogTag.Length);
                                        m_fileStream.Flush();
                                        m_fileStream.Close();
                                        // The stream was flushed and closed above, so the entry is
                                        // already on disk. Auto-save is switched off for the
                                        // instance, and the Save call at the end of LogMessage is
                                        // skipped for this and every later entry unless AutoSave
                                        // is set again.
                                        m_bAutoSave = false;
                                    }
                                    bResult = true;
                                } catch (Exception e) {
                                    m_sLastErrorMessage = e.Message;
                                    LogErrorsToEventLog(m_sLastErrorMessage,enLogLevel.Error);
                                }
                                break;
                            case enLogType.EventLog:
                                bResult = false;
                                try {
                                    // The source is set to the process name before each write.
                                    // WriteEntry may need to register that source, and a failure
                                    // only sets LastErrorMessage.
                                    m_elEventLog.Source = m_sProcessName;
                                    m_elEventLog.WriteEntry(sMessage, MapLogLevelToEventLogEntryType(eLogLevel));
                                    bResult = true;
                                } catch (Exception e) {
                                    m_sLastErrorMessage = e.Message;
                                }
                                break;
                            default:
                                bResult = false;
                                m_sLastErrorMessage = "Invalid log type";
                                break;
                        }
                    }
                }

                //  If we logged the message, and auto-save is turned on, call save to 
                //  make sure the log file is updated.
                //
                if (bResult) {
                    m_bChanged = true;

                    // With auto-save on, Save's result becomes the return value, so a failed flush
                    // reports false even though the entry was formatted.
                    if (m_bAutoSave) {
                        bResult = Save();
                    }
                }
            } catch (Exception e) {
                bResult = false;
                // A failure anywhere above is reported to the application event log. The event
                // source is created and opened the first time this path runs.
                if (m_elEmergency == null) {
                    CreateEmergencyLogger();
                    OpenEmergencyLogger();
                }
                string sEventLogMessage = "Exception logging a message with CPTLog: " + ChpqException.GetMessages(e);
                sEventLogMessage = sEventLogMessage + "\n\n";
                sEventLogMessage = sEventLogMessage + ChpqException.ProcessException(e);
                LogToEventLog(sEventLogMessage, EventLogEntryType.Warning, 18);
            }
            return bResult;
        }


        private void LogErrorsToEventLog(String sText, enLogLevel eLogLevel)
        {
            // Individual log entries are not forwarded to the event log.
        }

        private byte[][] CutupByteArray(byte[] baText)
        {
            // Divide the data into groups of at most 245 bytes
            int iMaxLen = 245;
            // The data is split into groups of 245 bytes plus one final group holding the
            // remainder, so 500 bytes give 245, 245 and 10. The final group is always added: 490
            // bytes give 245, 245 and an empty array, and empty input gives a single empty array.
            int iNumGroups = baText.Length / iMaxLen;
            int iModLen = baText.Length % iMaxLen;
            iNumGroups++; // Include the mod

            byte[][] rg_ba_result = new byte[iNumGroups][];

            int j = 0;
            for (int i = 0; i < iNumGroups; i++) {
                if ((i + 1) == iNumGroups) {
                    rg_ba_result[i] = new byte[iModLen];
                } else {
                    rg_ba_result[i] = new byte[iMaxLen];
                }
                for (int k = 0; k < rg_ba_result[i].Length; k++) {
                    rg_ba_result[i][k] = baText[j];
                    j++;
                }
            }
            return rg_ba_result;
        }

        private byte[] EncryptToCdata(byte[] baText, enLogEncryptionType eEncryptionType)
        {
            // We need to make sure <> or &lt; stays intact with the encryption        
            String sLogText = EncryptToBase64String(baText, eEncryptionType);
            baText = Encoding.UTF8.GetBytes(sLogText);
            return baText = SimpleCdataBytes(baText);
        }

        private string EncryptToBase64String(byte[] baText, enLogEncryptionType eEncryptionType)
        {   
            if (eEncryptionType == enLogEncryptionType.Symmetric) {
                //Create the log file stream and cyptostream
                MemoryStream msPlain = new MemoryStream(baText);
                MemoryStream msEncrypted = new MemoryStream();
                // A new encryptor is created on each call from the key and IV fields. Each entry
                // is therefore a self-contained ciphertext that can be decrypted without the
                // entries before it.
                CryptoStream csEncrypted = new CryptoStream(msEncrypted, m_symEncAlg.CreateEncryptor(m_rijnKey, m_rijnIV), CryptoStreamMode.Write);

                //to handle large files, we cannot anticipate how much to give our memory stream at start up
                //so we need to iterate till done
                long currRead = 0;
                long totalRead = msPlain.Length;
                int iRead=0;
                byte[] buffer = new byte[100];
                while (currRead < totalRead)
                {
                   // Read returns fewer than 100 bytes only on the last chunk. currRead adds the
                   // actual count, so the loop stops exactly at the input length; 250 bytes are
                   // read as 100, 100 and 50.
                   iRead = msPlain.Read(buffer,0,100);
                   csEncrypted.Write(buffer,0,iRead);
                   currRead+=iRead; 
                }

                // Important:  Make sure all of the encrypted bytes are flushed --
                // this method flushes the final block and adds any padding.
                csEncrypted.FlushFinalBlock();

                //Get byte array  of encrypted blob
                msEncrypted.Seek(0, SeekOrigin.Begin);
                // With PKCS7 padding the ciphertext is a whole number of blocks and always longer
                // than the input. With a 16-byte block, 250 bytes give 256 and 256 bytes give 272.
                baText = new byte[msEncrypted.Length];
                msEncrypted.Read(baText, 0, (int)msEncrypted.Length);

                // The streams are closed only after the read above. Closing the CryptoStream also
                // closes msEncrypted, which could not be read afterwards.
                csEncrypted.Close();
                msPlain.Close();
                msEncrypted.Close();
            } else if (eEncryptionType == enLogEncryptionType.Asymetric) {
                // just being complete here;
            } else {
                // nothing. No Encryption
            }

            // In the symmetric case baText now holds the ciphertext; for other types the input
            // bytes are encoded unchanged. Base64 gives 4 characters for every 3 bytes, rounded
            // up, so 256 bytes give 344 characters.
            String sResultText = Convert.ToBase64String(baText);

            return sResultText;
        }
        private byte[] SimpleCdataBytes(byte[] baText)
        {
            //Preparing encryted text for display in XML encryption, start by adding XML "features"
            //add space for CDATA indicator
            byte[] baResult = new byte[baText.Length + m_baCdataBegin.Length + m_baCdataEnd.Length];
            //now write in the data
            int x = 0; 
            for (x = 0; x < m_baCdataBegin.Length; x++)
            {
                baResult[x] = m_baCdataBegin[x];
            }
            int y = 0; 
            for (y = 0; y < baText.Length; y++ )
            {
                baResult[x] = baText[y];
                x++;
            }
            for (y = 0; y < m_baCdataEnd.Length; y++)
            {
                baResult[x]= m_baCdataEnd[y];
                x++;
            }

            return baResult;
        }

        /// <summary>
        /// Method LogToEventLog()
        /// 
        /// This method is our last resort method for logging critical events. By default, all local machines can write
        /// to the application event log, so administrative rights are not needed, which makes it the method of last
        /// resort.
        /// 
        /// It is also our emergency logger in the event our main logger, an XML file is not operational.
        /// </summary>
        /// 
        public static void LogToEventLog(string sError, EventLogEntryType evType, int iEventId)
        {
            try{ 
                // This method never throws; every failure inside is swallowed. It can therefore be
                // called from catch blocks and from static code.
                if (m_elEmergency == null) {
                    try {
                        OpenEmergencyLogger();
                    } catch { 
                        //nothing we can do if this fails
                        m_elEmergency = null;
                    }
                }

                if (m_elEmergency != null) {
                    m_elEmergency.WriteEntry(sError, evType, iEventId);
                }
            } catch { 
                //last resort, nothing else we can really do if this fails.
            }
            
        }

        public static void CreateEmergencyLogger()
        {
            //check for source creation
            //and do a security check here, so that we don't throw
            // an exception elsewhere
            if (!EventLog.Exists("AlleLio Security Manager"))
            {
                // Create the source, if it does not exist.
                try
                {
                    EventSourceCreationData thesource =
                    new EventSourceCreationData("AlleLio Security Manager", "Application");

                    EventLog.CreateEventSource(thesource);
                }
                catch (Exception e)
                {
                    //don't do anything just in case we don't have access, etc...
                    //we simply won't be able to log eventlogger entries, unless 
                    //another class has created the source before, and the code
                    //here will happily use the source
                }
            }
        }

        /// <summary>
        /// Open a stream to the emergency logger
        /// </summary>
        private static void OpenEmergencyLogger()
        {
            try
            {
                // Opens the Application log on the local machine under a fixed source name. This
                // constructor does not register the source.
                m_elEmergency = new EventLog("Application", System.Environment.MachineName, "AlleLio Security Manager");
            }
            catch (Exception e)
            {
                m_elEmergency = null;
            } //try-catch
        } //OpenEmergencyLogger

        /// <summary>
        /// Method : LogTraceInMessage 
        /// 
        /// Writes a message to a log with a log level of "TraceIn". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogTraceInMessage(string sMessage)
        {
            return LogMessage(enLogLevel.TraceIn, sMessage);
        }

        /// <summary>
        /// Method : LogTraceOutMessage 
        /// 
        /// Writes a message to a log with a log level of "TraceOut". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogTraceOutMessage(string sMessage)
        {
            return LogMessage(enLogLevel.TraceOut, sMessage);
        }

        /// <summary>
        /// Method : LogInformationMessage 
        /// 
        /// Writes a message to a log with a log level of "Information". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogInformationMessage(string sMessage)
        {
            return LogMessage(enLogLevel.Information, sMessage);
        }

        /// <summary>
        /// Method : LogWarningMessage 
        /// 
        /// Writes a message to a log with a log level of "Warning". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogWarningMessage(string sMessage)
        {
            return LogMessage(enLogLevel.Warning, sMessage);
        }

        public bool LogFormatTraceInMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            // string.Format runs outside any error handling. A malformed format string or a
            // missing argument throws FormatException to the caller.
            string sMessage = string.Format(sFormat, list);
            return LogTraceInMessage(sIdentity, sSubIdentity, sMessage);
        }

        public bool LogFormatTraceOutMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            string sMessage = string.Format(sFormat, list);
            return LogTraceOutMessage(sIdentity, sSubIdentity, sMessage);
        }


        /// <summary>
        /// Method : LogTraceInMessage 
        /// 
        /// Writes a message to a log with a log level of "TraceIn". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogTraceInMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            return LogMessageEx(enLogLevel.TraceIn, sIdentity, sSubIdentity, sMessage);
        }

        /// <summary>
        /// Method : LogTraceOutMessage 
        /// 
        /// Writes a message to a log with a log level of "TraceOut". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogTraceOutMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            return LogMessageEx(enLogLevel.TraceOut, sIdentity, sSubIdentity, sMessage);
        }

        public bool LogFormatInformationMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            string sMessage = string.Format(sFormat, list);
            return LogInformationMessage(sIdentity, sSubIdentity, sMessage);
        }

        public bool LogFormatUserMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            string sMessage = string.Format(sFormat, list);
            return LogUserMessage(sIdentity, sSubIdentity, sMessage);
        }

        public bool LogFormatWarningMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            string sMessage = string.Format(sFormat, list);
            return LogWarningMessage(sIdentity, sSubIdentity, sMessage);
        }

        public bool LogFormatErrorMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            string sMessage = string.Format(sFormat, list);
            return LogErrorMessage(sIdentity, sSubIdentity, sMessage);
        }

        public bool LogFormatCriticalMessage(string sIdentity, string sSubIdentity, string sFormat, params object[] list)
        {
            string sMessage = string.Format(sFormat, list);
            return LogCriticalMessage(sIdentity, sSubIdentity, sMessage);
        }


        /// <summary>
        /// Method : LogInformationMessage 
        /// 
        /// Writes a message to a log with a log level of "Information". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogInformationMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            return LogMessageEx(enLogLevel.Information, sIdentity, sSubIdentity, sMessage);
        }

        /// <summary>
        /// Method : LogWarningMessage
        /// 
        /// Writes a message to a log with a log level of "Warning". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogWarningMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            return LogMessageEx(enLogLevel.Warning, sIdentity, sSubIdentity, sMessage);
        }

        /// <summary>
        /// Method : LogErrorMessage 
        /// 
        /// Writes a message to a log with a log level of "Error". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogErrorMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            return LogMessageEx(enLogLevel.Error, sIdentity, sSubIdentity, sMessage);
        }

        /// <summary>
        /// Method : LogCriticalMessage 
        /// 
        /// Writes a message to a log with a log level of "Critical". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogCriticalMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            return LogMessageEx(enLogLevel.Critical, sIdentity, sSubIdentity, sMessage);
        }

        /// <summary>
        /// Method : LogUserMessage 
        /// 
        /// Writes a message to a log with a log level of "User". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogUserMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            return LogMessageEx(enLogLevel.User, sIdentity, sSubIdentity, sMessage);
        }

        /// <summary>
        /// Method : LogErrorMessage 
        /// 
        /// Writes a message to a log with a log level of "Error". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogErrorMessage(string sMessage)
        {
            return LogMessage(enLogLevel.Error, sMessage);
        }


        /// <summary>
        /// Method : LogCDATAMessage 
        /// 
        /// Writes a message to a log with a log level of "Information". Calls LogMessage().
        /// </summary>
        /// 
        [ComVisible(false)]
        public bool LogCDATAMessage(string sIdentity, string sSubIdentity, string sMessage)
        {
            sMessage = "<![CDATA["+sMessage+"]]>";
            return LogMessageEx(enLogLevel.Information, sIdentity, sSubIdentity, sMessage);
        }


        /// <summary>
        /// Method : Clear
        /// 
        /// Clears the file represented by the log without closing, so that the log can 
        /// be erased and remain open for logging information.
        /// </summary>
        /// 
        public bool Clear()
        {
            bool bResult = false;
            m_sLastErrorMessage = string.Empty;

            switch (m_eLogType) {
                case enLogType.TextFile:
                case enLogType.XmlFile:
                case enLogType.XmlFileThreadSafe:
                    //Special call for our pseudo-threadsafe xml logs
                    if (m_eLogType == enLogType.XmlFileThreadSafe)
                    {
                        // The shared writer is closed first because it holds the file open.
                        CloseStaticWriter();
                    }

                    // The log is closed before the delete because an open writer holds the file.
                    // After Clear the log stays closed; the next entry reopens it and recreates
                    // the file.
                    bResult = m_bIsOpen ? Close() : true;
                    
                    //  Zap the file
                    try {
                        if (bResult && (File.Exists(m_sLogFile))) {
                            try {
                                File.Delete(m_sLogFile);
                                bResult = true;
                            } catch (Exception e){
                                m_sLastErrorMessage = e.Message;
                                bResult = false;
                            }         
                        }
                    } catch (Exception e) {
                        m_sLastErrorMessage = e.Message;
                    }
                    break;
                case enLogType.EventLog:
                    bResult = true;
                    break;
                default:
                    m_sLastErrorMessage = "Invalid log type";
                    break;
            }
            return bResult;
        }


        /// <summary>
        /// Method : Save
        /// 
        /// Saves the log information to a log file.
        /// </summary>
        /// 
        public bool Save()
        {
            m_sLastErrorMessage = string.Empty;
            bool bResult = false;
            if (m_bIsOpen) {
                try {
                    switch (m_eLogType) {
                        case enLogType.TextFile:
                            // With auto-save on, every text entry opens, appends, flushes and
                            // closes the file, because Save closes the writer here. m_bChanged is
                            // cleared before Close so that Close does not call Save again.
                            m_twTextFile.Flush();
                            m_bChanged = false;
                            bResult = Close();
                            break;

                        case enLogType.XmlFile:
                            m_xdXmlFile.Save(m_sLogFile);
                            m_bChanged = false;
                            bResult = true;
                            break;

                        case enLogType.XmlFileThreadSafe:
                            // Flush only; the shared writer stays open for later entries.
                            m_xWriter.Flush();
                            bResult=true;
                            break;
                        case enLogType.EventLog:
                            bResult = true;
                            break;
                        default:
                            m_sLastErrorMessage = "Invalid log type";
                            break;
                    }
                } catch (Exception e) {
                    m_sLastErrorMessage = e.Message;
                }
            } else {
                m_sLastErrorMessage = "File not open";
            }
            if (bResult) {
                m_bChanged = false;
            }

            return bResult;
 
        }

        /// <summary>
        ///  LongPathName() takes a known valid path for a file that
        ///  may currently be in its short form, and returns a long
        ///  form path name.
        ///  
        ///  Example: LongPathName("c:\\program files\\myPath.txt")
        ///  and the current file name is indeed "c:\\Progra~1\\myPath.txt",
        ///  in this case, the return value would be
        ///  "c:\\program files\\myPath.txt"
        /// </summary>
        /// <param name="sShortName"></param>
        /// <returns></returns>
        private string LongPathName(string sShortName)
        {
            string l_sResult = sShortName;
            if (File.Exists(sShortName)) {
                // 32768 characters covers the longest extended-length path. The conversion needs
                // an existing file, so any other path is returned unchanged.
                StringBuilder l_sbPath = new StringBuilder(32768);
                uint l_iMaxLen = (uint)l_sbPath.Capacity;
                ChpqPlatformSDKFun.GetLongPathName(sShortName, l_sbPath, l_iMaxLen);
                l_sResult = l_sbPath.ToString();
            }
            return l_sResult;
        }


        /// <summary>
        /// ShortPathName() takes a file path that is in long form, and
        /// returns a short form name.
        /// 
        /// Example: ShortPathName("C:\\Program Files\\MyPath.txt")
        /// In this case the return value would be "C:\\Progra~1\\MyPath.txt"
        /// </summary>
        /// <param name="sLongName"></param>
        /// <returns></returns>
        private string ShortPathName(string sLongName)
        {
            string l_sResult = sLongName;
            if (File.Exists(sLongName))
            {
                // Same buffer size and existence check as LongPathName.
                StringBuilder l_sbPath = new StringBuilder(32768);
                uint l_iMaxLen = (uint)l_sbPath.Capacity;
                ChpqPlatformSDKFun.GetShortPathName(sLongName, l_sbPath, l_iMaxLen);
                l_sResult = l_sbPath.ToString();
            }
            return l_sResult;
        }
        /// <summary>
        /// Method : IsSameFile
        /// 
        /// IsSameFile compares two file name strings. The comparison is on the full long path
        /// of each file and is not case sensitive.
        /// 
        /// Returns true if the full paths of the two strings are identical, false otherwise.
        /// </summary>
        private bool IsSameFile(string sFile1, string sFile2)
        {
            bool bResult = false;
            string sFullPath1 = string.Empty;
            string sFullPath2 = string.Empty;
            if (sFile1 == null) {
                sFile1 = string.Empty;
            }
            if (sFile2 == null) {
                sFile2 = string.Empty;
            }
            // Two empty names never count as the same file, and an empty name never matches a
            // non-empty one.
            if ((sFile1 == string.Empty) && (sFile2 == string.Empty)) {
                bResult = false;
            } else {
                if (sFile1 != string.Empty) {

                    // Relative and absolute forms, and short and long forms, of one path compare
                    // equal, ignoring case. "logs\a.xml" in the current directory matches its full
                    // long path.
                    sFullPath1 = LongPathName(Path.GetFullPath(sFile1.Trim()));
                }
                if (sFile2 != string.Empty) {
                    sFullPath2 = LongPathName(Path.GetFullPath(sFile2.Trim()));
                }
                bResult = (sFullPath1.ToLowerInvariant() == sFullPath2.ToLowerInvariant());
            }
            return bResult;
        }



        /// <summary>
        /// Method : IsValidFileName
        /// 
        /// IsValidFileName() attempts to determine whether the parameter is indeed a valid file
        /// name and path or not. It gets the directory path of the string passed it. If the path fails
        /// to be returned correctly by Path.GetFullPath(), it is an invalid name. There may be some other
        /// errors that can occur, but this has shown to be a decent check of a valid file name and path.
        /// 
        /// If the file name passed is valid, the return value is true. Otherwise, the return value is
        /// FALSE.
        /// </summary>
        private bool IsValidFileName(string sFileName)
        {
            bool bResult = false;
            try {
                // GetFullPath resolves relative names against the current directory, so any
                // relative name it accepts passes. Only names it rejects with an exception fail.
                string sFileNamePath = Path.GetFullPath(sFileName);
                bResult = ((sFileNamePath != null) && (sFileNamePath.Length > 0));
            } catch {
                // error processing
            }
            return bResult;
        }




        /// <summary>
        /// Method : IsValidLogType
        /// 
        /// IsValidLogType() is used to ensure the eLogType passed in is a valid log type.
        /// If the log type passed in is not one of the defined types by the enLogType
        /// enumerated type, then the log type is declared invalid and the return is False.
        /// Otherwise, the return is True.
        /// </summary>
        private bool IsValidLogType(enLogType eLogType)
        {
            bool bResult = true;
            switch (m_eLogType) {
                case enLogType.TextFile:
                    break;
                case enLogType.XmlFile:
                    break;
                case enLogType.EventLog:
                    break;
                case enLogType.XmlFileThreadSafe:
                    break;
                default:
                    bResult = false;
                    break;
            }
            return bResult;
        }
        /// <summary>
        /// Method : Open
        /// 
        /// Open() opens the file represented by the log. A new file is created by this method
        /// if the file does not exist in this method. This method MUST be called BEFORE any
        /// call to LogMessage() is made, via one of the LogXXXXMessage() methods.
        /// 
        /// If return value is false, then an error has occurred. Look in Last Error Message
        /// property for the error message text.
        /// 
        /// Returns True if successful, False otherwise.
        /// </summary>
        /// 
        private bool Open()
        {
            m_sLastErrorMessage = string.Empty;
            bool bResult = false;
            if (!m_bIsOpen) {

                try {
                    switch (m_eLogType) {
                        case enLogType.TextFile:
                            String sLogFilePath = Path.GetDirectoryName(Path.GetFullPath(m_sLogFile));
                            if (!Directory.Exists(sLogFilePath))
                            {
                                Directory.CreateDirectory(sLogFilePath);
                            }

                            // Append keeps the existing text, and Create truncates or creates.
                            // With AppendMode true and the file present the mode is Append. With
                            // the file absent or AppendMode false it is Create.
                            FileMode eTextLogFileMode = (m_bAppendMode ? (File.Exists(m_sLogFile) ? FileMode.Append : FileMode.Create) : FileMode.Create);
                            m_twTextFile = new StreamWriter(new FileStream(m_sLogFile, eTextLogFileMode), Encoding.UTF8);
                            // Forced back to true for the same reason as in the XML case. Save
                            // closes the text file after each flush, and the reopen for the next
                            // entry must not truncate what was just written.
                            m_bAppendMode = true;
                            bResult = true;
                            break;
                        case enLogType.XmlFile:
                            if (!File.Exists(m_sLogFile))
                            {
                                String newPath = Path.GetDirectoryName(Path.GetFullPath(m_sLogFile));
                                if (!Directory.Exists(newPath))
                                {
                                    Directory.CreateDirectory(newPath);
                                }
                            }
                            //Do this, just in case another app deletes the log
                            // while our app is still running.
                            if (!m_bAppendMode || (!File.Exists(m_sLogFile))) {
                                String sAppName = Path.GetFileName(this.LongPathName(Path.GetFullPath(Environment.GetCommandLineArgs()[0])));
                                String sLogFileName = Path.GetFileName(this.LongPathName(Path.GetFullPath(m_sLogFile)));
                                String sTimeStamp = this.TimeStamp();
                                String sComment = "Log file " + sLogFileName + " created by " + sAppName + " at " + sTimeStamp;
                                string[] sArray = new string[4] { "<?xml version=\"1.0\" encoding=\"utf-8\"?>", "<!-- " + sComment + " -->", "<LogFile>", "</LogFile>" };
                                File.WriteAllLines(m_sLogFile, sArray);
                                m_bAppendMode = true;                                
                            }                            
                            bResult = true;
                            break;
                        case enLogType.XmlFileThreadSafe:
                            SetStaticWriter();
                            bResult = true;
                            break;
                        case enLogType.EventLog:
                            m_elEventLog = new EventLog();
                            bResult = true;
                            break;
                        default:
                            m_sLastErrorMessage = "Invalid log type";
                            bResult = false;
                            break;
                    }
                    m_bIsOpen = bResult;
                    if (bResult) {
                        m_bChanged = false;
                    }
                } catch (Exception e) {
                    m_sLastErrorMessage = e.Message;
                }
            }
            return bResult;
        }

        /// <summary>
        /// Method : Close
        /// 
        /// Close() closes the file represented by the log. This method MUST be called before
        /// The log file can be saved, and after any call to LogMessagE().
        /// 
        /// If return value is false, then an error has occurred. Look in Last Error Message
        /// property for the error message text.
        /// 
        /// Returns True if successful, False otherwise.
        /// </summary>
        /// 
        private bool Close()
        {
            m_sLastErrorMessage = string.Empty;
            bool bResult = false;
            try {
                // For TextFile, Save calls Close and Close calls Save. The recursion ends because
                // Save clears m_bChanged before it calls Close.
                if (m_bIsOpen && m_bAutoSave && m_bChanged) {
                    Save();
                }

                switch (m_eLogType) {
                    case enLogType.TextFile:
                        if (m_twTextFile != null) {
                            m_twTextFile.Flush();
                            m_twTextFile.Close();
                        }
                        m_twTextFile = null;
                        bResult = true;
                        break;
                    case enLogType.XmlFile:
                        m_xdXmlFile = null;
                        bResult = true;
                        break;
                    case enLogType.EventLog:
                        m_elEventLog = null;
                        bResult = true;
                        break;

                    case enLogType.XmlFileThreadSafe:
                        CloseStaticWriter();
                        bResult = true;
                        break;
                    default:
                        m_sLastErrorMessage = "Invalid log type";
                        bResult = false;
                        break;
                }
                if (bResult) {
                    m_bIsOpen = false;
                }
            } catch (Exception e) {
                m_sLastErrorMessage = e.Message;
            }
            return bResult;
        }

        /// <summary>
        /// Method : IsValidLogLevel
        /// 
        /// IsValidLogLevel() is used to ensure the eLogLevel passed in is a valid log level.
        /// If the log level passed in is not one of the defined log levels by the enLogLevel
        /// enumerated type, then the log level is declared invalid and the return is False.
        /// Otherwise, the return is True.
        /// </summary>
        /// 
        private bool IsValidLogLevel(enLogLevel eLogLevel)
        {
            // Critical and User are not listed here, so they count as invalid even though
            // LogLevelToUInt ranks them.
            bool bResult = true;
            switch (eLogLevel) {
                case enLogLevel.TraceIn:
                    break;
                case enLogLevel.TraceOut:
                    break;
                case enLogLevel.Information:
                    break;
                case enLogLevel.Warning:
                    break;
                case enLogLevel.Error:
                    break;
                default:
                    bResult = false;
                    break;
            }
            return bResult;
        }

        /// <summary>
        /// Method : LogLevelToUInt
        /// 
        /// LogLevelToUInt() converts the Log Level enumerated type entry to a
        /// unsigned integer value. This allows a CPTLog object to compare the 
        /// log level of a message to be logged with the m_eMinLogLevel and
        /// m_eMaxLogLevel values to determine if the 
        /// message to be logged falls with the correct range of log levels.
        /// </summary>
        /// 
        private uint LogLevelToUInt(enLogLevel eLogLevel)
        {
            uint uiResult = 4;
            switch (eLogLevel) {
                case enLogLevel.TraceIn:
                    uiResult = 0;
                    break;
                case enLogLevel.TraceOut:
                    uiResult = 1;
                    break;
                case enLogLevel.Information:
                    uiResult = 2;
                    break;
                case enLogLevel.Warning:
                    uiResult = 3;
                    break;
                case enLogLevel.Error:
                    uiResult = 4;
                    break;
                case enLogLevel.Critical:
                    // Critical and User rank 100 and 101, well above Error, and any level not
                    // listed ranks 99, between Error and Critical. A range whose maximum is Error
                    // therefore excludes Critical and User.
                    uiResult = 100;
                    break;
                case enLogLevel.User:
                    uiResult = 101;
                    break;
                default:
                    uiResult = 99;
                    break;
            }
            return uiResult;
        }

        /// <summary>
        /// Method : StringToLogLevel
        /// 
        /// StringToLogLevel() converts the string parameter into one of the enLogLevel
        /// values, based on the string itself. This is used primarily when looking up the
        /// log level of the messages being logged as detailed in the log policy being serviced
        /// from the PTPolicy component.
        /// </summary>
        /// 
        private enLogLevel StringToLogLevel(string sLogLevel)
        {
            enLogLevel eResult = enLogLevel.NoLogging;
            // Surrounding spaces and case are ignored, so " Warning " gives Warning. Anything
            // unrecognised gives NoLogging.
            string sLowerLogLevel = sLogLevel.Trim().ToLowerInvariant();
            switch (sLowerLogLevel) {
                case "tracein":
                    eResult = enLogLevel.TraceIn;
                    break;
                case "traceout":
                    eResult = enLogLevel.TraceOut;
                    break;
                case "information":
                    eResult = enLogLevel.Information;
                    break;
                case "warning":
                    eResult = enLogLevel.Warning;
                    break;
                case "error":
                    eResult = enLogLevel.Error;
                    break;
                case "critical":
                    eResult = enLogLevel.Critical;
                    break;
                case "user":
                    eResult = enLogLevel.User;
                    break;
                default:
                    eResult = enLogLevel.NoLogging;
                    break;
            }
            return eResult;
        }

        /// <summary>
        /// Method : PolicyAllowLogging
        /// 
        /// PolicyAllowsLogging() is used to test the log level of the message
        /// to be logged against the min/max log level values  read from the 
        /// XML policy file. If the log level falls within those two values,
        /// the return is True. Otherwise, its False.
        /// </summary>
        /// 
        private bool PolicyAllowsLogging(enLogLevel eLogLevel)
        {
            bool bResult = false;
            uint uiLogLevel = this.LogLevelToUInt(eLogLevel);
            // Both bounds are inclusive and compared by the rank from LogLevelToUInt. With the
            // defaults TraceIn (0) to Critical (100), every level up to Critical passes and User
            // (101) does not. With a policy minimum of Warning (3), Information (2) and both trace
            // levels are dropped.
            bResult = ((uiLogLevel >= LogLevelToUInt(m_eMinLogLevel)) &&
                        (uiLogLevel <= LogLevelToUInt(m_eMaxLogLevel)));
            return bResult;
        }

        /// <summary>
        /// Method : IsAllDigits()
        ///
        /// Tests the string passed to see if it contains all digits.
        /// If it does, and the string length is not zero, then the return value is
        /// True.
        /// 
        /// IsAllDigits("123") == True
        /// IsAllDigits("") == False
        /// IsAllDigits("ABC") == False
        /// IsAllDigits("1A2") == False
        /// 
        /// </summary>
        /// 
        private bool IsAllDigits(string sString)
        {
            bool bHasDigits = false;
            bool bIsAllDigits = true;
            for (int i = 0; (((i < sString.Length) && (bIsAllDigits != false))); i++) {
                bool bIsDigit = Char.IsDigit(sString[i]);
                bHasDigits |= bIsDigit;
                bIsAllDigits &= bIsDigit;
            }
            if (bHasDigits) {
                return bIsAllDigits;
            }
            return false;
        }
        /// <summary>
        /// Method : SimpleXmlElement()
        /// 
        /// Creates a simple XML element in a path named after a node by name sName, with
        /// some text for the content of the node in the parameter sText. This is a utility
        /// class, which also appends a linefeed character to the end of each element.
        /// </summary>
        /// 
        private string SimpleXmlElement(string sName, string sText)
        {
            return SimpleXmlElement(sName, sText, false);
        }

        private string SimpleXmlElement(string sName, string sText, bool bLineBreakAfterOpeningTag)
        {
            // Neither the name nor the text is escaped here. Callers must pass a valid XML element
            // name and text that is already escaped. ("Process", "svc") gives
            // "<Process>svc</Process>\n"; with the flag set, the result is
            // "<LogEntry>\n...</LogEntry>\n".
            return "<" + sName + ">" + ((bLineBreakAfterOpeningTag) ? "\n" : "") + sText + "</" + sName + ">\n";
        }

        /// <summary>
        /// Method : TimeStamp()
        /// 
        /// Utility method to generate a timestamp for the time when the log entry is generated.
        /// </summary>
        private string TimeStamp(DateTime dt)
        {
            // The format is yyyy/MM/dd HH:mm:ss.fff in local time, zero-padded, so 7 ms appears as
            // "007". It is built field by field and does not depend on the current culture's date
            // format.
            String sTimeStamp = dt.Year.ToString("D4") + "/" +
                                        dt.Month.ToString("D2") + "/" +
                                        dt.Day.ToString("D2") + " " +
                                        dt.Hour.ToString("D2") + ":" +
                                        dt.Minute.ToString("D2") + ":" +
                                        dt.Second.ToString("D2") + "." +
                                        dt.Millisecond.ToString("D3");
            return sTimeStamp;
        }


        /// <summary>
        /// Method : TimeStamp()
        /// 
        /// Utility method to generate a timestamp for the time when the this method
        /// is called. This overload simply calls TimeStamp(DateTime.Now)
        /// </summary>
        /// 
        private string TimeStamp()
        {
            return TimeStamp(DateTime.Now);
        }

        /// <summary>
        /// Set logging location
        /// </summary>
        /// <param name="sLogLocation"></param>
        public static void SetLoggingLocation(ref string sLogLocation)
        {
            // The location is resolved once per process and cached. Later calls return the cached
            // value and overwrite whatever the caller passed in.
            if (m_sLogLocation == null) {
                bool bIsSystem = false;

                //check to see if we are running in security system
                //space, which is less restricted than administrator
                try
                {
                    // The system account logs under the all-users profile and other accounts under
                    // their roaming application data. If the check fails, the account is treated
                    // as not system.
                    bIsSystem = CPTWindowsUser.CurrentUser.WindowsIdentityValue.IsSystem;
                }
                catch (Exception e)
                {
                    bIsSystem = false;
                }
                try
                {
                    if (bIsSystem)
                    {
                        sLogLocation = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
                    }
                    else
                    {
                        sLogLocation = System.Environment.GetEnvironmentVariable("APPDATA");
                    }
                    // An unset variable falls back to the all-users profile and then to the drive
                    // root.
                    if (sLogLocation == string.Empty || sLogLocation == null)
                    {
                        sLogLocation = System.Environment.GetEnvironmentVariable("ALLUSERSPROFILE");
                        if (sLogLocation == string.Empty || sLogLocation == null)
                        {
                            sLogLocation = "C:\\";//last resort, choose root

                        }
                    }
                }
                catch (Exception)
                {
                    sLogLocation = "C:\\";//last resort, choose root
                }
                // A fixed subdirectory is appended to whichever base was chosen.
                sLogLocation = sLogLocation + "\\HPQLOG";
                m_sLogLocation = sLogLocation;
            }
            sLogLocation = m_sLogLocation;
        }


        /// <summary>
        /// Method : MapLogLevelToEventLogEntryType
        /// 
        /// MapLogLevelToEventLogEntryType takes the current log level and returns
        /// the corresponding EventLogEntryType.
        /// 
        /// LogLevel is mapped to EventLogEntryType as follows:
        /// 
        /// enLogLevel.TraceIn --> EventLogEntryType.Information
        /// 
        /// enLogLevel.TraceOut --> EventLogEntryType.Information
        /// 
        /// enLogLevel.Information --> EventLogEntryType.Information
        /// 
        /// enLogLevel.Warning --> EventLogEntryType.Warning
        /// 
        /// enLogLevel.Error, enLogLevel.Critical and all others --> EventLogEntryType.Error
        /// </summary>
        private EventLogEntryType MapLogLevelToEventLogEntryType(enLogLevel eLogLevel)
        {
            // Levels without a case, such as User, map to Error.
            EventLogEntryType evResult = EventLogEntryType.Error;
            switch (eLogLevel) {
                case enLogLevel.Error:
                    evResult = EventLogEntryType.Error;
                    break;
                case enLogLevel.Warning:
                    evResult = EventLogEntryType.Warning;
                    break;
                case enLogLevel.TraceIn:
                case enLogLevel.TraceOut:
                case enLogLevel.Information:
                    evResult = EventLogEntryType.Information;
                    break;
                case enLogLevel.Critical:
                    evResult = EventLogEntryType.Error;
                    break;
            }
            return evResult;
        }

        //
        // - - - - - - - - -      D i s p o s a l   o f   t h e   l o g   i n s t a n c e   - - - - - - - - - -
        //


        /// <summary>
        /// Dispose the object at resource destruction
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // No finalization is needed after an explicit dispose
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Our actual disposing of managed methods.
        /// </summary>
        /// <param name="bDisposing"></param>
        private void Dispose(bool bDisposing)
        {
            // Only the thread-safe writer holds a resource here. The writer is static, so
            // disposing any instance of that type closes it for all of them; a later entry reopens
            // it through SetStaticWriter, which backs up and replaces the file.
            if (!m_bDisposed) {

                //
                // - - -  D i s p o s e   o f   m a n a g e d   r e s o u r c e s   - - -
                //

                if (bDisposing && 
                    (m_eLogType == enLogType.XmlFileThreadSafe)) {
                    // Close the log file
                    CloseStaticWriter();
                }
            }

            // Note disposing has been done.
            m_bDisposed = true;
        }


        /// <summary>
        /// Destructor
        /// </summary>
        ~CPTLog()
        {
            // Call our common dispose method
            Dispose(true);
        }
        #endregion
    }
}
