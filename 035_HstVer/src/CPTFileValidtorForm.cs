/*
 * Checks a list of installed files against expected MD5 hashes and detached signature files, then
 * shows one result row per file in a grid. The list comes from an embedded XML resource or a
 * chosen XML file; its Softpaq element is copied into fields and labels, removed, and the
 * remaining FileList/FileInfo entries are walked. For each entry CheckFile hashes the file, looks
 * for a sibling ".hpsign" file, verifies it through a method loaded by reflection from
 * ZenviRen.dll, and appends a FileInfo element to xDocOutput. The output is saved to the TEMP
 * folder, read back into a DataSet, bound to the grid, and the temp file is deleted. The Validate
 * button separately reports whether the single file in the text box has a valid signature.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Xml;
using System.Reflection;

namespace HstVer
{
    public partial class CPTFileValidtorForm : Form
    {
        /// <summary>
        /// Validation runs during construction, before the form is shown; m_sSelectedFile has not
        /// been assigned yet, so the embedded file list is the one checked here.
        /// </summary>
        public CPTFileValidtorForm()
        {
            InitializeComponent();
            ProcessValidate();
        }

        /// <summary>
        /// Holds the tables read back from the saved output XML; PopulateGrid clears and refills it
        /// and binds its FileInfo table to the grid.
        /// </summary>
        DataSet m_dsResults = new DataSet("DataSet");

        /// <summary>
        /// Substituted for the "%programfiles%" token in TargetDir values; String.Replace matches
        /// that token case-sensitively.
        /// </summary>
        string m_sProgramFiles = Environment.GetEnvironmentVariable("ProgramFiles");
        string m_sSelectedFile;
        string m_sSoftPaqNumber;
        string m_sSoftPaqName;
        string m_sSoftPaqVersion;
        /// <summary>
        /// Starts as the TEMP directory plus a trailing backslash; ValidateAllFiles appends
        /// sSaveFileName, and PopulateGrid reads the file at the resulting path, so the two must
        /// run in that order.
        /// </summary>
        string sTempSave = Environment.GetEnvironmentVariable("TEMP") + "\\";

        /// <summary>
        /// xDocIn is changed in place when its Softpaq element is removed; xDocOutput is replaced
        /// by a fresh stub on each validation run and collects one FileInfo element per checked
        /// entry.
        /// </summary>
        XmlDocument xDocIn = new XmlDocument();
        XmlDocument xDocOutput = new XmlDocument();
        string sSaveFileName = "fileoutput.xml";


        /// <summary>
        /// ToString() on a member gives the exact child element name queried, so member spelling,
        /// including the lowercase md5, must match the input XML. Only TargetDir, File and md5 are
        /// queried.
        /// </summary>
        private enum Nodes
        {
            Index,
            TargetDir,
            File,
            StatusOnTarget,
            Version,
            Size,
            Date,
            Time,
            md5
        }

        private void Form1_Load(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stores the chosen path in m_sSelectedFile and in the text box, whose contents
        /// btnValidate_Click checks. Cancelling the dialog leaves both unchanged.
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Executable Files (*.dll;*.exe)|*.dll;*.exe|XML files (*.xml)|*.xml|All files (*.*)|*.*";
            ofd.SupportMultiDottedExtensions = true;
            ofd.Multiselect = false;
            ofd.ShowHelp = false;
            ofd.Title = "Locate input XML file";
            ofd.InitialDirectory = ".";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                // If the dialog returns an empty name, the error is shown and any previously
                // chosen path is still written back to the text box.
                if(ofd.FileName != "")
                    m_sSelectedFile = ofd.FileName;
                else
                {
                    MessageBox.Show("You must select an XML input file!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);                    
                }
                if (m_sSelectedFile != null)
                {
                    tbInputFile.Text = m_sSelectedFile;
                }
            }
        }


        private void btnValidate_Click(object sender, EventArgs e)
        {
            // The verification method is looked up on every click; if it cannot be found it is
            // null, IsFilePTSigned then returns false, and the message says the file is not
            // signed.
            MethodInfo IsValidSignature = IsValidPTSignatureMethod();
                        
            string sFilename = tbInputFile.Text;
            bool bIsPTSigned = IsFilePTSigned(sFilename, IsValidSignature);
            
            if(bIsPTSigned)
                MessageBox.Show("File is PT Signed");
            else
                MessageBox.Show("File is NOT PT Signed");

        }

        /// <summary>
        /// With no file selected, the XML embedded in the project resources is parsed; otherwise
        /// the selected path is loaded from disk. Any exception from loading or from
        /// ValidateAllFiles is shown in a message box.
        /// </summary>
        private void ProcessValidate()
        {
            if (m_sSelectedFile == null)
            {
                try
                {
                xDocIn.LoadXml(global::HstVer.Properties.Resources.filelist);
                ValidateAllFiles(xDocIn);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Exception 1 in ProcessValidate", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                try
                {
                    // A null resolver keeps Load from fetching external entities or a DTD
                    // referenced by the file.
                    xDocIn.XmlResolver = null;
                    xDocIn.Load(m_sSelectedFile);
                    ValidateAllFiles(xDocIn);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Exception 2 in ProcessValidate", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Call order matters: RemoveSoftPaqInfo runs before CreateOuputStub because it fills the
        /// Softpaq fields the stub copies into its header.
        /// </summary>
        private void ValidateAllFiles(XmlDocument xDocIn)
        {
            if (xDocIn != null)
            {
                lblValidating.Text = "Validating...";
                string sPathAndQuery = "//FileList";
                // Null comes back when the input has no FileList or no Softpaq child; the
                // SelectSingleNode call below then throws, and ProcessValidate catches and shows
                // it.
                XmlDocument xDocTemp = RemoveSoftPaqInfo(xDocIn);

                xDocOutput = CreateOuputStub();
                
                XmlNode node1 = xDocTemp.SelectSingleNode(sPathAndQuery);
                if (node1 != null)
                {
                    XmlNodeList nodes = node1.SelectNodes("FileInfo");
                    if (nodes != null)
                    {
                        String sTargetDir = null;
                        String sFile = null;
                        String sMd5 = null;                        
                        // An entry is checked only when it has TargetDir, File and md5 children;
                        // an entry missing any of them gets no output row. Example: TargetDir
                        // "%programfiles%\App " with File "a.dll" becomes the Program Files path +
                        // "\App\a.dll" after the replace and trim.
                        foreach (XmlNode node in nodes)
                        {
                            XmlNode xnTemp = node.SelectSingleNode(Nodes.TargetDir.ToString());
                            if (xnTemp != null)
                            {
                                sTargetDir = xnTemp.InnerText;
                                sTargetDir = sTargetDir.Replace("%programfiles%", m_sProgramFiles);
                                sTargetDir = sTargetDir.Trim();
                                xnTemp = node.SelectSingleNode(Nodes.File.ToString());

                                if (xnTemp != null)
                                {
                                    sFile = sTargetDir + "\\" + xnTemp.InnerText;

                                    xnTemp = node.SelectSingleNode(Nodes.md5.ToString());
                                    if (xnTemp != null)
                                    {
                                        sMd5 = xnTemp.InnerText;
                                        CheckFile(sFile, sMd5);
                                    }
                                }
                            }
                        }
                    }
                }
                lblValidating.Text = "Ready";

                // Save to a temp place so we can read using XmlReader
                // to populate datagrid
                // If we try to read the XmlNode outpu, it won't allow 
                // me to make the dataset binding complete.
                sTempSave = sTempSave + sSaveFileName;
                // Save, read-back and delete happen in that order because PopulateGrid reads the
                // temp path, not the in-memory document; if Save or the read throws, the delete is
                // skipped.
                try
                {
                    xDocOutput.Save(sTempSave);                
                    PopulateGrid(xDocOutput);
                    File.Delete(sTempSave);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Exception in ValidateAllFiles", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Lets the user write xDocOutput to a chosen path, starting in the HOMEDRIVE folder with
        /// fileoutput.xml as the default name.
        /// </summary>
        private void AskToSaveResults()
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = sSaveFileName;
            sfd.InitialDirectory = Environment.GetEnvironmentVariable("HOMEDRIVE");
            sfd.OverwritePrompt = true;
            sfd.SupportMultiDottedExtensions = true;
            sfd.Title = "Save validation results...";
            sfd.RestoreDirectory = true;
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                xDocOutput.Save(sfd.FileName);
            }
        }

        /// <summary>
        /// Loads the DataSet from the file at sTempSave, so the output must already be saved there;
        /// ReadXml infers a table for each element with child elements, and the FileInfo table,
        /// with File, Status and SignFile columns, is the one bound.
        /// </summary>
        private void PopulateGrid(XmlDocument xDocOutput)
        {
            m_dsResults.Clear();
            m_dsResults.ReadXml(sTempSave);
            dgvResults.DataSource = m_dsResults.Tables["FileInfo"];
        }

        /// <summary>
        /// Each call adds one FileInfo output element holding two independent results: SignFile for
        /// the detached signature and Status for the hash. Status stays "OK" unless the file is
        /// missing, a byte differs or hashing throws.
        /// </summary>
        [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
        private void CheckFile(string sTargetFile, string sMd5)
        {
            MethodInfo IsValidSignature = IsValidPTSignatureMethod();
            
            string sStatus = "OK";
            string sSignFile = null;

            // if hpsign file passed, don't look for verify data
            if(sTargetFile.ToLower().EndsWith(".hpsign"))
            {
                // A listed ".hpsign" file gets no signature check; the extension test is
                // case-insensitive because of ToLower.
                sSignFile = "N/A";
            }
            else
            {
                // The existence test here separates "PT Sign Not found" from a verification
                // result; IsFilePTSigned returns false on any verification error, so such errors
                // show as "PT Sign Failed".
                string sHPSignFile = sTargetFile + ".hpsign";
                if(File.Exists(sHPSignFile))
                {
                    bool IsValidPTSign = IsFilePTSigned(sTargetFile, IsValidSignature);
                    if(IsValidPTSign)
                        sSignFile = "PT Signed";
                    else
                        sSignFile = "PT Sign Failed";
                }
                else
                {
                    sSignFile = "PT Sign Not found";
                }
            }

            if (File.Exists(sTargetFile))            
            {
                try
                {
                    MD5 md5 = System.Security.Cryptography.MD5.Create();
                    FileStream fileStream = new FileStream(sTargetFile, FileMode.Open, FileAccess.Read);
                    byte[] hash = md5.ComputeHash(fileStream);

                    // The expected hash is hex text with any "0x" removed; each pair of characters
                    // becomes one byte. Example: "0x1A2B" becomes "1A2B", giving bytes 0x1A (26)
                    // and 0x2B (43). With an odd length the last character is ignored, and a
                    // non-hex pair throws, giving "Md5 check error".
                    sMd5 = sMd5.Replace("0x", "");

                    byte[] expectedHash = new byte[sMd5.Length / 2];

                    for (int i = 0; i < (sMd5.Length / 2); i++)
                    {
                        String sub = "0x" + sMd5.Substring(i * 2, 2);
                        expectedHash[i] = Convert.ToByte(sub, 16);
                    }

                    // Only as many bytes as the expected hash holds are compared; more than 16
                    // expected bytes index past the 16-byte MD5 result, which throws and sets "Md5
                    // check error".
                    for (int i = 0; i < expectedHash.Length; i++)
                    {
                        if (expectedHash[i] != hash[i])
                        {
                            sStatus = "Md5 mismatch";
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    sStatus = "Md5 check error";
                    MessageBox.Show(ex.Message, "Exception in CheckFile", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                // A missing target still gets a row, and its SignFile value was already set above.
                sStatus = "File Doesn't exist";
            }


            // Add the results to the output file


            // <FileInfo>

            XmlNode xnOutput = xDocOutput.CreateNode(XmlNodeType.Element, "FileInfo", "");
            // <File>
            XmlNode xnTempTwo = xDocOutput.CreateNode(XmlNodeType.Element, "File", "");
            // The row records the full resolved path, not the File value from the input; appending
            // it under DocumentElement needs the stub to have loaded, since a document with no
            // root has a null DocumentElement.
            xnTempTwo.InnerText = sTargetFile;
            xnTempTwo = xnOutput.AppendChild(xnTempTwo);
            // <Status>
            xnTempTwo = xDocOutput.CreateNode(XmlNodeType.Element, "Status", "");
            xnTempTwo.InnerText = sStatus;
            xnTempTwo = xnOutput.AppendChild(xnTempTwo);
            // <SignFile>
            xnTempTwo = xDocOutput.CreateNode(XmlNodeType.Element, "SignFile", "");
            xnTempTwo.InnerText = sSignFile;
            xnTempTwo = xnOutput.AppendChild(xnTempTwo);
            
            // </FileInfo>
            xDocOutput.DocumentElement.AppendChild(xnOutput);
        }

        private static bool IsFilePTSigned(String sTargetFile, MethodInfo IsValidSignature)
        {
            bool retVal = false;
            string sigFile = sTargetFile + ".hpsign";
            if (System.IO.File.Exists(sigFile))
            {
                try
                {
                    if (IsValidSignature != null)
                    {
                        object[] parameter = new object[2];
                        parameter[0] = sTargetFile;
                        parameter[1] = sigFile;

                        object result = null;
                        result = IsValidSignature.Invoke(null, parameter);

                        if (result != null)
                            retVal = (bool)result;                       
                        else
                            throw new Exception("Null result returned " + 
                            " when calling IsValidSignature via reflection");
                    }
                }
                catch (Exception)
                {
                }
            }
            return retVal;
        }

        /// <summary>
        /// Loads ZenviRen.dll from the application base directory and looks on type
        /// AlleLio.GalraRo.CValidator for a method named IsValidSignature taking two strings,
        /// public or not. Any failure to load the assembly or its types yields null rather than an
        /// exception. IsFilePTSigned invokes with a null target, so only a static method succeeds
        /// there.
        /// </summary>
        private static MethodInfo IsValidPTSignatureMethod()
        {
            MethodInfo retVal = null;
            try
            {
                Assembly assembly = Assembly.LoadFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZenviRen.dll"));
                Type[] types = assembly.GetTypes();
                Type myType = assembly.GetType("AlleLio.GalraRo.CValidator", false);
                BindingFlags bindingFlags = 
                    BindingFlags.DeclaredOnly | 
                    BindingFlags.Instance | 
                    BindingFlags.Static | 
                    BindingFlags.Public | 
                    BindingFlags.NonPublic;
                if (myType != null)
                {
                    Type[] parameterTypes = {
                    typeof(String),
                    typeof(String)
                    };

                    retVal = myType.GetMethod("IsValidSignature",
                    bindingFlags,
                    null,
                    parameterTypes,
                    null);
                 }

            }
            catch (Exception)
            {
                retVal = null;
            }
            return retVal;
        }

        /// <summary>
        /// Values are escaped before they are inserted. Any load error is shown and a document
        /// without a root is returned.
        /// </summary>
        private XmlDocument CreateOuputStub()
        {
            XmlDocument xOutBase = new XmlDocument();
            try
            {
                // The Softpaq values come from fields GetSoftPaqData sets; SecurityElement.Escape
                // returns null for null input, so an unset field yields an empty element.
                string sOutBase = "<?xml version=\"1.0\" standalone=\"yes\"?>";
                sOutBase = sOutBase + "<FileList>";
                sOutBase = sOutBase + "<Softpaq>";
                sOutBase = sOutBase + "<Number>" + System.Security.SecurityElement.Escape(m_sSoftPaqNumber) + "</Number>";
                sOutBase = sOutBase + "<Name>" + System.Security.SecurityElement.Escape(m_sSoftPaqName) + "</Name>";
                sOutBase = sOutBase + "<Version>" + System.Security.SecurityElement.Escape(m_sSoftPaqVersion) + "</Version>";
                sOutBase = sOutBase + "</Softpaq>";
                sOutBase = sOutBase + "</FileList>";
                xOutBase.LoadXml(sOutBase);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Exception in CreateOuputStub", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return xOutBase;
        }

        /// <summary>
        /// Reads the Softpaq element from the first FileList and detaches it from the passed
        /// document itself, then returns that same document. Null comes back when the input is null
        /// or lacks FileList or Softpaq.
        /// </summary>
        private XmlDocument RemoveSoftPaqInfo(XmlDocument xDocIn)
        {
            XmlDocument xDocRetVal = null;
            if (xDocIn != null)
            {
                string sQuery = "//FileList";
                XmlNode xnTemp = xDocIn.SelectSingleNode(sQuery);
                if (xnTemp != null)
                {
                    sQuery = "Softpaq";
                    XmlNode xnSoftpaq = xnTemp.SelectSingleNode(sQuery);
                    if (xnSoftpaq != null)
                    {
                        GetSoftPaqData(xnSoftpaq);
                        xnTemp = xnTemp.RemoveChild(xnSoftpaq);
                        xDocRetVal = xDocIn;
                    }
                }

            }
            return xDocRetVal;
        }

        /// <summary>
        /// Only elements that are present update the fields and labels; a missing one keeps any
        /// value from an earlier run.
        /// </summary>
        private void GetSoftPaqData(XmlNode xnSoftPaq)
        {
            string sQuery = "Number";
            XmlNode xnTemp = xnSoftPaq.SelectSingleNode(sQuery);
            if (xnTemp != null)
            {
                m_sSoftPaqNumber = xnTemp.InnerText;
                lblSoftPaqNumber.Text = m_sSoftPaqNumber;
            }
            sQuery = "Name";
            xnTemp = xnSoftPaq.SelectSingleNode(sQuery);
            if (xnTemp != null)
            {
                m_sSoftPaqName = xnTemp.InnerText;
                lblSoftPaqName.Text = m_sSoftPaqName;
            }
            sQuery = "Version";
            xnTemp = xnSoftPaq.SelectSingleNode(sQuery);
            if (xnTemp != null)
            {
                m_sSoftPaqVersion = xnTemp.InnerText;
                lblSoftPaqVersion.Text = m_sSoftPaqVersion;
            }
        }

        /// <summary>
        /// Keeps m_sSelectedFile in step with a typed path when focus leaves the box, including
        /// setting it to an empty string.
        /// </summary>
        private void tbInputFile_Leave(object sender, EventArgs e)
        {
            m_sSelectedFile = tbInputFile.Text;
        }



    }
}
