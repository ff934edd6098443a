using System;
using System.Threading;
using NorteNor.Interop.Core;
using LansaTo;
using DP = NorteNor.DP;

namespace NorteNor.Interop.Fingerprint
{
  public sealed class FingerprintTokenProvider : IFingerprintTokenProvider, IFeatureSupport, IInitializable
  {
    #region IFingerprintTokenProvider

    public bool IsInitialized { get; private set; }

    /// <summary>
    /// Initializes FingerprintTokenProvider.
    /// </summary>
    public void Initialize()
    {
      using (DP.Trace.Hdr(this))
      {
        this.ValidateNotInitialized();
        // The engine's classes are created as .NET classes (there is no COM registration here).
        fingerprintSettings = new FingerprintSettings(); // CLSID DE86A7E8-E312-4E5C-B5BF-BCDD9B9BF99C
        fingerprintPreferences = new FingerprintPreferences(); // CLSID E4CFC27B-1CEC-41AB-BCF6-0AB31B70518B
        // We need a synchronization context to run asynchronous tasks on it.
        // Here we create a synchronization context if it does not exist (we are in MTA environment).
        synchronizationContext = SynchronizationContext.Current ?? new SynchronizationContext();
        IsInitialized = true;
      }
    }

    /// <summary>
    /// Initializes FingerprintTokenProvider and sets an explicit synchronization context.
    /// </summary>
    /// <param name="synchronizationContext">A sync context to execute events in.</param>
    internal void Initialize(SynchronizationContext synchronizationContext)
    {
      if (synchronizationContext == null)
        throw new ArgumentNullException("synchronizationContext");
      
      using (DP.Trace.Hdr(this))
      {
        this.ValidateNotInitialized(IsInitialized);
        this.synchronizationContext = synchronizationContext;
        IsInitialized = true;
      }
    }

    /// <summary>
    /// Checks if a fingerprint reader is connected.
    /// </summary>
    /// <returns>True if a fingerprint to connected, false otherwise.</returns>
    public bool IsReaderConnected()
    {
      using (DP.Trace.Hdr(this))
        try
        {
          // A new native enrollment object is created on every call only to read the connection
          // state.
          var fingerprintEnrollment = new FingerprintEnrollment(); // CLSID B1B22568-9643-4651-9C9C-196A27EF30EE
          return fingerprintEnrollment.IsReaderConnected;
        }
        catch (Exception ex)
        {
          DP.Trace.Error(ex);
          throw;
        }
    }

    /// <summary>
    /// Creates a <see cref="IEnrollmentScope"/> where an enrollment of fingerprints can take place.
    /// </summary>
    /// <param name="userOperation">A user operation context.</param>
    /// <returns>A <see cref="IEnrollmentScope"/> to interact with enrollment process.</returns>
    public IEnrollmentScope GetEnrollmentScope(IUserOperation userOperation)
    {
      this.ValidateInitialized();
      // Validation of the user operation happens before the scope is built, so an invalid
      // operation gets no scope.
      return new EnrollmentScope(userOperation.ValidateOperationForEnrollment(CredentialTypes.Fingerprint), synchronizationContext);
    }

    public IAuthenticationScope GetAuthenticationScope()
    {
      this.ValidateInitialized();
      return new AuthenticationScope(synchronizationContext);
    }

    /// <summary>
    /// Checks if a feature by id specified is supported.
    /// </summary>
    /// <param name="featureId">An identifier of feature.</param>
    /// <returns>True if a feature by id specified is supported, false otherwise.</returns>
    public bool IsSupported(string featureId)
    {
      // Null, empty and whitespace ids are rejected before the initialization check.
      if (string.IsNullOrWhiteSpace(featureId))
        throw new ArgumentException("Value cannot be null or whitespace.", "featureId");

      this.ValidateInitialized();
      switch(featureId)
      {
      case "185D7728-9467-405C-908A-A9ED1FF79190":
        return fingerprintSettings.IsPowerManagementSupported;
      case "CleanupReader":
        return fingerprintSettings.IsReaderCleanupSupported;
      case "CalibrateReader":
        return fingerprintPreferences.IsReaderCalibrationSupported;
      }
      // Any id not listed here is reported as supported.
      return true;
    }

    public void CleanupReader()
    {
      this.ValidateInitialized();
      fingerprintSettings.CleanupReader();
    }

    public void CalibrateReader()
    {
      this.ValidateInitialized();
      fingerprintPreferences.CalibrateReader();
    }
    #endregion

    #region Private API
    private SynchronizationContext synchronizationContext;
    private FingerprintSettings fingerprintSettings;
    private FingerprintPreferences fingerprintPreferences;

    #endregion
  }
}
