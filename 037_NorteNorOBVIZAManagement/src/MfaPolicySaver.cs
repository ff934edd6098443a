/*
 * Collects factor policies by key, turns each list of credential-type values into lists of factor
 * names, and passes the collected set to MfaPolicy when Save is called. Callers set options and
 * policies first, then call Save. Save applies the policies, or resets the system when none were
 * collected and a reset was requested, and then clears both. The nested OutOfProcBridge creates an
 * elevated MfaPolicySaver and forwards every IPolicySaver call to it, so this state lives in the
 * elevated instance.
 */
namespace NorteNor.OBVIZA.Management
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Linq;
  using System.Runtime.InteropServices;
  using NorteNor.Interop;
  using LansaTo;
  using RenvaRa;

  [ComVisible(true)]
  [Guid("3F788973-B0D4-4238-A5F2-9EA419C5386D")]
  [ClassInterface(ClassInterfaceType.None)]
  [ComDefaultInterface(typeof(IPolicySaver))]
  public class MfaPolicySaver : IPolicySaver
  {
    /// <summary>
    /// Used for OSLogin when SetPolicy gets a null value. Each inner array holds one factor name,
    /// and unlike defaultPolicy the list ends with DP_SpareKey, the name ToFactor gives to Kba.
    /// </summary>
    private static readonly string[][] defaultLogonPolicy =
    {
      new[] { "DP_Password" },
      new[] { "SecureFP" },
      new[] { "DP_Fingerprint" },
      new[] { "DP_SmartCard" },
      new[] { "Face" },
      new[] { "DP_ContactlessCard" },
      new[] { "PtdFactor_Decl" },
      new[] { "DP_ProximityCard" },
      new[] { "SecureBT" },
      new[] { "DP_VirtualCard" },
      new[] { "DP_SpareKey" }
    };

    private static readonly string[][] defaultPolicy =
    {
      new[] { "DP_Password" },
      new[] { "SecureFP" },
      new[] { "DP_Fingerprint" },
      new[] { "DP_SmartCard" },
      new[] { "Face" },
      new[] { "DP_ContactlessCard" },
      new[] { "PtdFactor_Decl" },
      new[] { "DP_ProximityCard" },
      new[] { "SecureBT" },
      new[] { "DP_VirtualCard" },
    };

    private static readonly AuthEngine authEngine = new AuthEngine(); // CLSID 89E0E724-E8DB-4C86-8028-8488C0B431A4
    /// <summary>
    /// Maps a policy key to its factor lists; a later SetPolicy for the same key replaces the
    /// earlier entry, and Save empties the map.
    /// </summary>
    private readonly Dictionary<string, string[][]> policies = new Dictionary<string, string[][]>();

    /// <summary>
    /// Save clears this afterwards, so SetSavingOptions must be called again before each Save that
    /// needs it.
    /// </summary>
    private bool resetSystem;
    /// <summary>
    /// Save does not clear this, and it is read inside SetPolicy, so it must be set before the
    /// OSLogin SetPolicy call it should affect.
    /// </summary>
    private bool allowRecoveryQuestions;

    public void SetPolicy(string policyKey, ulong[] value)
    {
      // Each pair of alias keys is folded into OSLogin or SessLogin, so either spelling stores
      // under one entry; any other key is used unchanged.
      switch (policyKey)
      {
        case "56E81269-9504-412E-ABE5-71A1CA576EE4":
        case "C091A9B6-8BAA-4379-85E5-C5AD112BF085":
          policyKey = "OSLogin";
          break;
        case "559FCB1B-5483-42BF-9B70-2664C3AAA858":
        case "2AFAD9D6-6879-46EF-96C6-1F3FDA898564":
          policyKey = "SessLogin";
          break;
      }

      if (policyKey == "OSLogin")
      {
        // Union drops duplicates, so Kba is appended only when absent; e.g. {1, 4, 1} becomes {1,
        // 4, Kba}. A null value stays null and falls through to the default list.
        if (allowRecoveryQuestions)
        {
          // Adds KBA policy to the end.
          value = value?.Union(new[] { (ulong)CredentialTypes.Kba }).ToArray();
        }
        policies[policyKey] = value != null ? ToFactorPolicy(value) : defaultLogonPolicy;
        return;
      }

      policies[policyKey] = value != null ? ToFactorPolicy(value) : defaultPolicy;
    }

    public void SetNaggingPeriod(string policyKey, object enforcementDate)
    {
      throw new NotSupportedException();
    }

    public void SetNaggingPeriodReminder(string policyKey, object naggingPeriodReminder)
    {
      throw new NotSupportedException();
    }

    public void SetAllowRecoveryQuestions(bool value)
    {
      allowRecoveryQuestions = value;
    }

    public void SetSavingOptions(bool resetSystem)
    {
      this.resetSystem = resetSystem;
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "COM")]
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "mfaHandle can't be null here")]
    public void Save()
    {
      try
      {
        // When this handle is zero, ApplyPolicy and ResetPolicy open and finalize a handle of
        // their own.
        var mfaHandle = new IntPtr((long)authEngine.RawMfaHandle);

        // With no policies collected, Save can only reset, and only after SetSavingOptions(true);
        // otherwise it throws before calling MfaPolicy.
        if (policies.Count == 0)
        {
          if (!resetSystem)
            throw new InvalidOperationException($"Set '{nameof(resetSystem)}' to 'true' using '{nameof(SetSavingOptions)}'.");

          MfaPolicy.ResetPolicy(mfaHandle);
        }
        else
        {
          MfaPolicy.ApplyPolicy(mfaHandle, policies, resetSystem);
        }
      }
      finally
      {
        // This also runs after a failure, so a failed Save discards the collected policies and the
        // reset flag, and they must be set again before a retry.
        policies.Clear();
        resetSystem = false;
      }
    }

    public void Delete(string policyKey)
    {
      // This stores the default lists for the key rather than removing the key, so the key is
      // still sent on the next Save.
      SetPolicy(policyKey, null);
    }

    private static string[][] ToFactorPolicy(ulong[] policy)
    {
      // Each ulong yields one inner array: it is cast to CredentialTypes, expanded by its ToArray
      // extension, and each element is mapped by ToFactor, so two input values give two inner
      // arrays.
      return policy.Select(p => ((CredentialTypes)p).ToArray().Select(ToFactor).ToArray()).ToArray();
    }

    [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "COM")]
    private static string ToFactor(CredentialTypes credentialType)
    {
      switch (credentialType)
      {
        case CredentialTypes.Password:
          return "DP_Password";
        case CredentialTypes.Fingerprint:
        {
          // The fingerprint name depends on IsIAAvailable at call time, so the same input can map
          // to different names on different machines.
          var useIA = new FingerprintEnrollmentLite().IsIAAvailable; // CLSID 80C502F2-3F7C-4DC7-B940-0FE600BF3EDF
          return useIA ? "SecureFP" : "DP_Fingerprint";
        }
        case CredentialTypes.SmartCard:
          return "DP_SmartCard";
        case CredentialTypes.Face:
          return "Face";
        case CredentialTypes.ContactlessCard:
          return "DP_ContactlessCard";
        case CredentialTypes.PTD:
          return "PtdFactor_Decl";
        case CredentialTypes.ProximityCard:
          return "DP_ProximityCard";
        case CredentialTypes.Bluetooth:
          return "SecureBT";
        case CredentialTypes.VirtualCard:
          return "DP_VirtualCard";
        case CredentialTypes.Kba:
          return "DP_SpareKey";
        default:
          throw new ArgumentOutOfRangeException(nameof(credentialType), credentialType, null);
      }
    }

    [ComRegisterFunction]
    public static void Register(Type t)
    {
      ElevationMonikerRegistration.RegisterForElevationOutOfProc(t);
    }

    [ComUnregisterFunction]
    public static void Unregister(Type t)
    {
      ElevationMonikerRegistration.UnregisterForElevation(t);
    }

    [ComVisible(true)]
    [Guid("E9E3A424-7051-47D3-B32B-BE4C96EF80F9")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComDefaultInterface(typeof(IPolicySaver))]
    public class OutOfProcBridge : ElevationMonikerBase, IPolicySaver, IDisposable
    {
      /// <summary>
      /// Created in the constructor. Every forwarding method goes through its Instance, and Dispose
      /// releases it and sets it to null.
      /// </summary>
      private IElevated<IPolicySaver> policySaver;

      public OutOfProcBridge()
      {
        using (DP.Trace.Hdr(this, ".ctor"))
        {
          try
          {
            policySaver = new ElevationMoniker<IPolicySaver, MfaPolicySaver>().Create();
          }
          catch (Exception ex)
          {
            DP.Trace.Error(ex);
            throw;
          }
        }
      }

      public void Dispose()
      {
        using (DP.Trace.Hdr(this, "Dispose"))
        {
          policySaver?.Dispose();
          policySaver = null;
        }
      }

      public void SetPolicy(string policyKey, ulong[] logonPolicy)
      {
        policySaver.Instance.SetPolicy(policyKey, logonPolicy);
      }

      public void SetNaggingPeriod(string policyKey, object enforcementDate)
      {
        policySaver.Instance.SetNaggingPeriod(policyKey, enforcementDate);
      }

      public void SetNaggingPeriodReminder(string policyKey, object naggingPeriodReminder)
      {
        policySaver.Instance.SetNaggingPeriodReminder(policyKey, naggingPeriodReminder);
      }

      public void SetAllowRecoveryQuestions(bool value)
      {
        policySaver.Instance.SetAllowRecoveryQuestions(value);
      }

      public void Save()
      {
        policySaver.Instance.Save();
      }

      public void Delete(string policyKey)
      {
        policySaver.Instance.Delete(policyKey);
      }

      public void SetSavingOptions(bool resetSystem)
      {
        policySaver.Instance.SetSavingOptions(resetSystem);
      }
    }
  }
}
