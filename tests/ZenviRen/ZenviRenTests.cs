using System;
using System.IO;
using System.Security;
using System.Security.Principal;
using System.Threading;
using System.Xml;
using AlleLio.GalraRo;
using AlleLio.GalraRo.Xml;
using AlleLio.PTLog;
using ZenviRen;
using ZenviRen.GalraRo.NET.BIOS;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests
{
    public class ZenviRenTests
    {
        private const string Ns = "schemas-hp-com.ProtectTools.PluginTemplate";

        [Fact]
        public void HostServicesRefusesMessageThatBreaksItsSchema()
        {
            var host = new CHostServices();
            string message = "<HS_GetHostStatusOutput xmlns=\"" + Ns + "\"><Status><Name>HostRunning</Name><Value>0</Value><Type>int16</Type></Status></HS_GetHostStatusOutput>";
            host.Set(enHS_SET_CMD.eSET_VALIDATE_XML_DATA, message, out object output, out int result, out string error, null, out object reserved);
            Assert.Equal((int)HpqMSRCode.E_SUCCESS, result);
            var document = new XmlDocument();
            document.LoadXml(message);
            Assert.True(host.SetB(enHS_SET_CMD.eSET_VALIDATE_XML_DATA, document));

            host.Set(enHS_SET_CMD.eSET_VALIDATE_XML_DATA, message.Replace("<Type>int16</Type>", ""), out output, out result, out error, null, out reserved);
            Assert.Equal(-1, result);
            Assert.StartsWith("Validation error", error);
        }

        [Fact]
        public void CommaVersionTakesAZeroPart()
        {
            Assert.Equal("6,0,0,10", new CCommaVersionType("6,0,0,10").ToString());
            Assert.Throws<ChpqXmlException>(() => new CCommaVersionType("6.0.0.10"));
        }

        [Fact]
        public void HostStatusListsVersionAndRunningHosts()
        {
            new CHostServices().Get(enHS_GET_CMD.eGET_HOST_STATUS, null, out object output, out int result, out string error, null, out object reserved);

            Assert.Equal((int)HpqMSRCode.E_SUCCESS, result);
            var doc = new XmlDocument();
            doc.LoadXml((string)output);
            var ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("pt", Ns);
            Assert.Equal("null", doc.SelectSingleNode("//pt:Status[pt:Name='HostVersion']/pt:Value", ns).InnerText);
            Assert.Equal("0", doc.SelectSingleNode("//pt:Status[pt:Name='HostRunning']/pt:Value", ns).InnerText);
            Assert.Equal(4, doc.DocumentElement.ChildNodes.Count);
        }

        [Fact]
        public void EditionQueryAnswersEvaluationCopyWithoutThePlatformBios()
        {
            new CHostServices().Get(enHS_GET_CMD.eGET_EVAL_COPY_PREFIX, " - ", out object output, out int result, out string error, null, out object reserved);

            Assert.Equal((int)Hpq_Err_Code.Evaluation_Copy, result);
            Assert.Equal("Evaluation Copy - ", output);
        }

        [Fact]
        public void HostPolicyQueryAnswersThePolicyValue()
        {
            new CHostServices().Get(enHS_GET_CMD.eGET_HOST_POLICY, "ValidateXML", out object output, out int result, out string error, null, out object reserved);

            Assert.Equal(0, result);
            Assert.Equal(true, output);
        }

        [Fact]
        public void EncryptedBytesDecryptToTheClearBytes()
        {
            byte[] clear = { 1, 2, 3, 4, 5 };
            byte[] data = (byte[])clear.Clone();

            CHPQEncrypt.EncryptBytes(ref data);
            Assert.NotEqual(clear, data);
            byte[] back = null;
            CHPQEncrypt.DecryptBytes(data, ref back);
            Assert.Equal(clear, back);
        }

        [Fact]
        public void LogWritesTextAndXmlFilesFromThePolicyLevelUp()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            CPTLog log = CPTLog.GetLog(enLogType.TextFile, Path.Combine(dir, "log.txt"));
            log.LogMessage(enLogLevel.Information, "below the policy level");
            log.LogMessage(enLogLevel.Error, "at the policy level");
            log.Save();
            string text = File.ReadAllText(Path.Combine(dir, "log.txt"));
            Assert.Contains("at the policy level", text);
            Assert.DoesNotContain("below the policy level", text);

            // XML entries are written encrypted, one CDATA section per entry.
            log = CPTLog.GetLog(enLogType.XmlFile, Path.Combine(dir, "log.xml"));
            log.LogMessage(enLogLevel.Information, "below the policy level");
            log.LogMessage(enLogLevel.Error, "at the policy level");
            var xml = new XmlDocument();
            xml.Load(Path.Combine(dir, "log.xml"));
            Assert.Equal("LogFile", xml.DocumentElement.Name);
            Assert.Single(xml.DocumentElement.ChildNodes);
        }

        [Fact]
        public void ComLogKeepsTheCallersLevel()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            CPTLog log = CPTLog.GetLog(enLogType.TextFile, file);
            new AlleLio.CPTLogEx().LogMessageEx(enLogLevelEx.Critical, "COM", "host", "from a COM host");
            log.Save();

            Assert.Contains("Critical", File.ReadAllText(file));
        }

        [Fact]
        public void LogSwitchesFromTheThreadSafeXmlFileAndToTheEventLog()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            CPTLog log = CPTLog.GetLog(enLogType.XmlFileThreadSafe, Path.Combine(dir, "safe.xml"));
            log = CPTLog.GetLog(enLogType.TextFile, Path.Combine(dir, "log.txt"));
            Assert.Equal(enLogType.TextFile, log.LogType);

            Assert.True(log.SetLogging(enLogType.EventLog, ""));
            Assert.Equal(enLogType.EventLog, log.LogType);
            CPTLog.GetLog(enLogType.TextFile, Path.Combine(dir, "log.txt"));
        }

        [Fact]
        public void UserObjectNeedsAnAuthenticatedPrincipal()
        {
            Exception refused = null, direct = null;
            var anonymous = new Thread(() =>
            {
                Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(""), null);
                try { new CPTUser(); } catch (Exception e) { refused = e; }
            });
            anonymous.Start();
            anonymous.Join();
            Assert.IsType<SecurityException>(refused);

            // Built directly, as a parsed user list does, by a process running under an account.
            var account = new Thread(() =>
            {
                try { new CPTUser().Dispose(); } catch (Exception e) { direct = e; }
            });
            account.Start();
            account.Join();
            Assert.Null(direct);
        }

        [Fact]
        public void SupportedKeyboardsListValidatesAndHoldsUsLayout()
        {
            var keyboards = new CPTSupportedKeyboards();

            Assert.True(keyboards.Validate());
            var layouts = keyboards.Document.SelectNodes("//pt:KeyboardLayout/pt:Name", keyboards.NSMgr);
            Assert.Equal(59, layouts.Count);
            Assert.Equal("00000409", layouts[6].InnerText);
        }

        [Fact]
        public void TokenIsAddedUnderTheGivenUser()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<UserPolicy xmlns=\"" + Ns + "\"><User><Tokens><Token><Name>Password</Name><State>Configured</State></Token></Tokens></User><User><Tokens/></User></UserPolicy>");
            var xml = new CXmlBase(doc);
            var tokens = xml.Document.SelectNodes("//pt:Tokens", xml.NSMgr);

            xml.AddToken(tokens[1], "Password", enTokenStateValue.NotConfigured);

            Assert.Equal("Configured", tokens[0].SelectSingleNode("pt:Token/pt:State", xml.NSMgr).InnerText);
            Assert.Equal("NotConfigured", tokens[1].SelectSingleNode("pt:Token/pt:State", xml.NSMgr).InnerText);
        }

        [Fact]
        public void BiosAdminPasswordMustMeetEachRequiredRule()
        {
            var policy = new CBIOSAdminPasswordPolicy { NumberRequired = enPolicyThreeState.Yes };

            Assert.Equal(36, policy.CheckPasswordPolicy(Secure("short1")));
            Assert.Equal(38, policy.CheckPasswordPolicy(Secure("longpassword")));
            Assert.Equal(0, policy.CheckPasswordPolicy(Secure("longpassw0rd")));
        }

        [Fact]
        public void SignatureHoldsForTheSignedFileAndNotOnceItChanges()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "signed content");
            using (new HpSign(file))
            {
                Assert.True(CValidator.IsValidSignature(file, file + ".hpsign"));
                File.AppendAllText(file, "!");
                Assert.False(CValidator.IsValidSignature(file, file + ".hpsign"));
                File.WriteAllText(file, "signed content");
            }
            // The same signature from a signer no longer trusted.
            Assert.False(CValidator.IsValidSignature(file, file + ".hpsign"));
        }
    }
}
