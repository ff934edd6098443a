/*
 * Builds, signs and installs factor policies on the local machine, and resets them. ApplyPolicy
 * fills an embedded XML template with the factor lists and compiles it with the PolicyCompiler
 * Policy type. It signs the result with a self-signed certificate, found in or added to the
 * LocalMachine My store, and passes it to the engine through PInvoke calls. It then stores the
 * signed policy, thumbprint, P7B and a version counter in the registry; ResetPolicy deletes those
 * values, so the stored counter sets the next version. Both methods accept a zero handle and then
 * open and finalize their own.
 */
namespace NorteNor
{
  using System.Diagnostics.CodeAnalysis;

  [SuppressMessage("Microsoft.Design", "CA1110:TypesShouldNotExtendCertainBaseTypes", Justification = "DP namespace.")]
  internal static class DP
  {
    public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly);
  }
}

namespace NorteNor.OBVIZA.Management
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Diagnostics.CodeAnalysis;
  using System.Globalization;
  using System.IO;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Security.AccessControl;
  using System.Security.Cryptography;
  using System.Security.Cryptography.Pkcs;
  using System.Security.Cryptography.X509Certificates;
  using System.Security.Principal;
  using System.Text;
  using System.Xml.Linq;
  using RenvaRa;
  using Microsoft.Win32;
  using PolicyCompiler;
  using PInvoke = PInvoke.Mfa;

  [SuppressMessage("Microsoft.Design", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "It's not a namespace.")]
  [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Removed call to commons UI.")]
  public static class MfaPolicy
  {
    public static bool IsSupported()
    {
      return !string.IsNullOrEmpty(PInvoke.EnginePath) && File.Exists(PInvoke.EnginePath);
    }

    public static bool IsSccmManaged()
    {
      // A missing key or value, or a value that is not a string, makes the as cast yield null, so
      // the result is false.
      return !string.IsNullOrWhiteSpace(Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\NorteNor\Policies\Intel\Intel Authenticate", "_LastUpdatedTimestamp", null) as string);
    }

    public static void ApplyPolicy(IntPtr mfaHandle, IDictionary<string, string[][]> policies, bool resetSystem)
    {
      using (DP.Trace.Hdr(string.Format("{0}.{1}", nameof(MfaPolicy), nameof(ApplyPolicy))))
      {
        try
        {
          if (policies == null) throw new ArgumentNullException(nameof(policies));
          if (policies.Count == 0) throw new ArgumentException("Value cannot be an empty collection.", nameof(policies));

          DP.Trace.Message($"mfaHandle: {mfaHandle}");
          DP.Trace.Message($"resetSystem: {resetSystem}");

          int serialVersion;
          // A reset restarts the counter at 1. Otherwise the stored IAV plus one is used, and a
          // missing key or a non-integer value counts as 1; e.g. IAV 4 gives 5, and no key gives
          // 2.
          if (resetSystem)
          {
            serialVersion = 1;
          }
          else
          {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var registryKey = hklm.OpenSubKey(@"SOFTWARE\NorteNor\Policies\Intel\IntelAuthenticate", false))
              serialVersion = ((registryKey?.GetValue("IAV", 1) as int?) ?? 1) + 1;
          }

          DP.Trace.Message("GenerateXmlPolicy");
          var xml = GenerateXmlPolicy(policies, serialVersion);

          DP.Trace.Message("Policy.ImportXml");

          var policyCompilerPolicy = new Policy();
          using (var memory = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            policyCompilerPolicy.ImportXml(memory);

          DP.Trace.Message("Policy.ExportToPol");
          var policy = policyCompilerPolicy.ExportToPol();

          X509Certificate2 certificate;
          using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
          {
            store.Open(OpenFlags.ReadWrite | OpenFlags.OpenExistingOnly);
            DP.Trace.Message("X509Store");

            // The certificate is found only by a fixed serial number, which GenerateCertificate
            // writes into each certificate it creates. If several match, the first is used.
            certificate = store.Certificates.OfType<X509Certificate2>().FirstOrDefault(p => p.SerialNumber == "010000CB7C7C1BCAF6141B");
            if (certificate == null)
            {
              DP.Trace.Message("GenerateCertificate");
              certificate = GenerateCertificate();
              store.Add(certificate);
            }
          }

          try
          {
            // Reading PrivateKey checks that the key can be reached before signing. The one
            // filtered HResult is rethrown as UnauthorizedAccessException with the original
            // exception as inner; other cryptographic errors propagate unchanged.
            var _ = certificate.PrivateKey;
          }
          catch (CryptographicException ex) when (ex.HResult == unchecked((int)0x80090016))
          {
            throw new UnauthorizedAccessException(new UnauthorizedAccessException().Message, ex);
          }

          DP.Trace.Message("SignPolicy.GetSignedPolicy");
          var signedPolicy = SignPolicy.GetSignedPolicy(policy, certificate);

          DP.Trace.Message("SignPolicy.GetP7B");
          var p7b = SignPolicy.GetP7B(certificate, null);

          DP.Trace.Message("GetCertificateThumbprint");
          var thumbprint = GetCertificateThumbprint(p7b);

          var createMFA = false;
          // A zero handle means the caller owns no session. One is opened here and finalized
          // below, but only if it was opened here; a handle passed in by the caller stays open.
          if (mfaHandle == IntPtr.Zero)
          {
            createMFA = true;
            var initParams = new PInvoke.INIT_MFA_PARAMS { clientVersion = 1 };
            DP.Trace.Message("InitializeMfaEx");
            var hr = PInvoke.InitializeMfaEx(ref initParams, out mfaHandle);
            if (hr < 0) throw new COMException(null, hr);
          }

          try
          {
            // On reset, ResetPolicy clears the engine and the stored registry values on this same
            // handle. The administrative credential is then set before SetSignedPolicy runs.
            if (resetSystem)
            {
              DP.Trace.Message("ResetPolicy");
              ResetPolicy(mfaHandle);

              DP.Trace.Message("SetAdministrativeCredential");
              var hr = PInvoke.SetAdministrativeCredential(mfaHandle, p7b, (uint)p7b.Length, thumbprint, (uint)thumbprint.Length);
              if (hr < 0) throw new COMException(null, hr);
            }

            DP.Trace.Message("SetSignedPolicy");
            var hresult = PInvoke.SetSignedPolicy(mfaHandle, signedPolicy, (uint)signedPolicy.Length);
            if (hresult < 0) throw new COMException(null, hresult);
          }
          finally
          {
            if (createMFA && mfaHandle != IntPtr.Zero)
            {
              DP.Trace.Message("FinalizeMfa");
              var hr = PInvoke.FinalizeMfa(mfaHandle);
              if (hr < 0) throw new COMException(null, hr);
            }
          }

          // This is reached only after every engine call succeeded. These four values are the ones
          // ResetPolicy deletes, and IAV is read by the next non-reset call.
          using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
          using (var registryKey = hklm.CreateSubKey(@"SOFTWARE\NorteNor\Policies\Intel\IntelAuthenticate"))
          {
            registryKey.SetValue("IA", signedPolicy, RegistryValueKind.Binary);
            registryKey.SetValue("IATP", thumbprint, RegistryValueKind.Binary);
            registryKey.SetValue("IAPK", p7b, RegistryValueKind.Binary);
            registryKey.SetValue("IAV", serialVersion);
          }
        }
        catch (Exception ex)
        {
          DP.Trace.Error(ex);
          throw;
        }
      }
    }

    public static void ResetPolicy(IntPtr mfaHandle)
    {
      using (DP.Trace.Hdr(string.Format("{0}.{1}", nameof(MfaPolicy), nameof(ResetPolicy))))
      {
        var createMFA = false;
        // Same handle rule as ApplyPolicy: a handle opened here is finalized here, and a handle
        // passed in stays open.
        if (mfaHandle == IntPtr.Zero)
        {
          createMFA = true;
          var initParams = new PInvoke.INIT_MFA_PARAMS { clientVersion = 1 };
          DP.Trace.Message("InitializeMfaEx");
          var hr = PInvoke.InitializeMfaEx(ref initParams, out mfaHandle);
          if (hr < 0) throw new COMException(null, hr);
        }

        try
        {
          DP.Trace.Message("ResetMfa");
          var hresult = PInvoke.ResetMfa(mfaHandle);
          if (hresult < 0) throw new COMException(null, hresult);
        }
        finally
        {
          if (createMFA && mfaHandle != IntPtr.Zero)
          {
            DP.Trace.Message("FinalizeMfa");
            var hr = PInvoke.FinalizeMfa(mfaHandle);
            if (hr < 0) throw new COMException(null, hr);
          }
        }

        DP.Trace.Message("Registry");
        using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
        using (var registryKey = hklm.OpenSubKey(@"SOFTWARE\NorteNor\Policies\Intel\IntelAuthenticate", true))
        {
          // Missing values are ignored, and a missing key skips all four deletions, so a machine
          // that never stored a policy still resets.
          registryKey?.DeleteValue("IA", false);
          registryKey?.DeleteValue("IATP", false);
          registryKey?.DeleteValue("IAPK", false);
          registryKey?.DeleteValue("IAV", false);
        }

        // Errors from ResetSystem are only traced, so the engine reset and registry cleanup above
        // stand even when this step fails.
        try
        {
          DP.Trace.Message("AuthEngine");
          var authEngine = new AuthEngine(); // CLSID 89E0E724-E8DB-4C86-8028-8488C0B431A4
          authEngine.ResetSystem();
        }
        catch (Exception ex)
        {
          DP.Trace.Error(ex);
        }
      }
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Unknown exceptions are possible, so catch'em all.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Would happen only upon changes.")]
    [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands", Justification = "Removed call to commons UI.")]
    private static string GenerateXmlPolicy(IDictionary<string, string[][]> policies, int version)
    {
      string template;
      var assembly = Assembly.GetExecutingAssembly();
      using (var stream = assembly.GetManifestResourceStream($"{assembly.GetName().Name}.MfaPolicyTemplate.xml"))
      using (var reader = new StreamReader(stream))
        template = reader.ReadToEnd();

      DP.Trace.Message($"version: {version}");

      var xdoc = XDocument.Parse(template);
      // Each call stamps the local time in a fixed invariant format, a new random identifier and
      // the given version, so each generated document differs.
      xdoc.Root.SetAttributeValue("PolicyUpdateDate", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture));
      xdoc.Root.SetAttributeValue("PolicyIdentifier", Guid.NewGuid().ToString());
      xdoc.Root.SetAttributeValue("PolicyVersion", version);

      var policyInstances = xdoc.Root.Element("Declarations").Element("PolicyInstances");
      // Both template sections are emptied so that only the entries added below appear.
      policyInstances.RemoveAll();

      var policyDefinitions = xdoc.Root.Element("Definitions").Element("ActionDefinitions");
      policyDefinitions.RemoveAll();

      var index = 0;
      // Entries with an empty outer array are skipped, and index counts only the entries written,
      // so the suffixes stay contiguous. For example, with OSLogin holding two sets and SessLogin
      // none, only OSLogin is written, as suffix 1. The dictionary's enumeration order decides
      // which key gets which suffix.
      foreach (var policy in policies.Where(p => p.Value.Length != 0))
      {
        DP.Trace.Message(policy.Key);
        index++;
        // The ActionDefinition and the PolicyInstance share this Id, which ties the key name to
        // its factor sets.
        policyDefinitions.Add(CreateActionDefinition(string.Format("1.2.840.113741.5.6.7.8.{0}", index), policy.Key));
        policyInstances.Add(CreatePolicyInstance(string.Format("1.2.840.113741.5.6.7.8.{0}", index), policy.Value));
      }

      return xdoc.ToString();
    }

    private static XElement CreateActionDefinition(string id, string name)
    {
      var actionDefinition = new XElement("ActionDefinition");
      actionDefinition.SetAttributeValue("Id", id);
      actionDefinition.SetAttributeValue("Name", name);
      return actionDefinition;
    }

    private static XElement CreatePolicyInstance(string policyId, string[][] policies)
    {
      var factorsSets = new XElement("FactorSets");

      // Each inner array becomes one FactorSet with one FactorInstance per name. For example,
      // [[DP_Password], [DP_SmartCard, Face]] gives two FactorSets holding one and two instances.
      // Each instance gets Condition true and no parameters, and each set gets the same fixed
      // Continuous settings.
      foreach (var policy in policies)
      {
        DP.Trace.Message($"  {string.Join(", ", policy)}");

        var factorInstances = new XElement("FactorInstances");

        foreach (var name in policy)
        {
          var factorInstance = new XElement("FactorInstance");
          factorInstance.SetAttributeValue("DeclarationName", name);
          factorInstance.SetAttributeValue("Condition", true);
          factorInstance.Add(new XElement("ParameterInstances"));
          factorInstances.Add(factorInstance);
        }

        var continuous = new XElement("Continuous");
        continuous.SetAttributeValue("ForceContinuous", false);
        continuous.SetAttributeValue("DisconnectCheck", 0);
        continuous.SetAttributeValue("ReconnectCheck", 0);

        var factorSet = new XElement("FactorSet");
        factorSet.Add(factorInstances);
        factorSet.Add(continuous);

        factorsSets.Add(factorSet);
      }

      var policyInstance = new XElement("PolicyInstance");
      policyInstance.SetAttributeValue("PolicyId", policyId);
      policyInstance.Add(factorsSets);
      return policyInstance;
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Can happen.")]
    [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Can't be null here.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Dirty work.")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Dirty work.")]
    private static X509Certificate2 GenerateCertificate()
    {
      // The key lives in a named machine-level container and is marked archivable, and the access
      // rules give full control to LocalSystem and the built-in Administrators.
      var csp = new CspParameters(24, null, "17BD09B0422E4CB2B0A591DEF670FEEC")
      {
        Flags = CspProviderFlags.UseMachineKeyStore | CspProviderFlags.UseArchivableKey,
        CryptoKeySecurity = new CryptoKeySecurity()
      };

      csp.CryptoKeySecurity.AddAccessRule(new CryptoKeyAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), CryptoKeyRights.FullControl, AccessControlType.Allow));
      csp.CryptoKeySecurity.AddAccessRule(new CryptoKeyAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null), CryptoKeyRights.FullControl, AccessControlType.Allow));

      // This key is both the certificate's public key and its signing key, which makes the
      // certificate self-signed.
      var privateKey = new RSACryptoServiceProvider(2048, csp);

      // The serial must stay equal to the string ApplyPolicy searches for; otherwise the
      // certificate is not found next time and another one is generated. Validity starts one day
      // before the local time and runs to DateTime.MaxValue.
      var builder = new Mono.Security.X509.X509CertificateBuilder(3)
      {
        SerialNumber = new byte[] { 1, 0, 0, 0xCB, 0x7C, 0x7C, 0x1B, 0xCA, 0xF6, 0x14, 0x1B },
        IssuerName = "CN=Example Client Security",
        NotBefore = DateTime.Now.AddDays(-1),
        NotAfter = DateTime.MaxValue,
        SubjectName = "CN=Example Client Security",
        SubjectPublicKey = privateKey,
        Hash = "SHA256",
      };

      var rawCertificate = builder.Sign(privateKey);

      var keyId = new ArrayList();
      keyId.Add(new byte[] { 1, 0, 0, 0 });

      // The certificate and the key bag share this one attribute table, so both carry the same
      // keyId entry.
      var attributes = new Hashtable(1) { { "1.2.840.113549.1.9.21", keyId } };

      var pkcs12 = new Mono.Security.X509.PKCS12();
      pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(rawCertificate), attributes);
      pkcs12.AddPkcs8ShroudedKeyBag(privateKey, attributes);

      return new X509Certificate2(pkcs12.GetBytes(), string.Empty, X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.PersistKeySet)
      {
        PrivateKey = privateKey
      };
    }

    private static byte[] GetCertificateThumbprint(byte[] p7bBytes)
    {
      var thumbprint = new byte[0];

      var signedCms = new SignedCms();
      signedCms.Decode(p7bBytes);

      var certificates = signedCms.Certificates;

      var maxChainLength = 0;
      var count = certificates.Count;

      // Keeps the certificate whose chain is longest, building each chain from the bundle with
      // revocation checks off. The loop stops once a chain spans every certificate, which for a
      // one-certificate bundle happens on the first pass. The result is empty if the bundle holds
      // no certificates.
      foreach (var certificate in certificates)
      {
        var chain = new X509Chain();
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        chain.ChainPolicy.ExtraStore.AddRange(certificates);
        chain.Build(certificate);

        if (chain.ChainElements.Count > maxChainLength)
        {
          // The hex Thumbprint string is read two characters at a time into bytes, e.g. "A1B2"
          // becomes {0xA1, 0xB2}.
          thumbprint = Enumerable.Range(0, certificate.Thumbprint.Length).Where(x => x % 2 == 0).Select(x => Convert.ToByte(certificate.Thumbprint.Substring(x, 2), 16)).ToArray();
          maxChainLength = chain.ChainElements.Count;
          if (maxChainLength == count)
            break;
        }
      }

      return thumbprint;
    }

    /// <summary>
    /// Calls are compiled away outside DEBUG builds; even in DEBUG, a file is written only when
    /// tracing is enabled, into the trace output path.
    /// </summary>
    [Conditional("DEBUG")]
    private static void Dump(byte[] data, string fileName)
    {
      if (DP.Trace.Options.IsEnabled)
        File.WriteAllBytes(Path.Combine(DP.Trace.Options.OutputPath, fileName), data);
    }

    [Conditional("DEBUG")]
    private static void Dump(string data, string fileName)
    {
      if (DP.Trace.Options.IsEnabled)
        File.WriteAllBytes(Path.Combine(DP.Trace.Options.OutputPath, fileName), Encoding.UTF8.GetBytes(data));
    }

    private static class DP
    {
      /// <summary>
      /// This source is named after the manifest module plus .MfaPolicy, and inside MfaPolicy it
      /// hides the namespace-level DP source.
      /// </summary>
      public static readonly DPTraceSource Trace = new DPTraceSource(typeof(DP).Assembly.ManifestModule.Name + ".MfaPolicy");
    }
  }
}
