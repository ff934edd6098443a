/*
 * Exposes a set of authentication policy settings as one WMI singleton, with each string property
 * bound through a Map attribute to a named item in a stored policy file. The constructor loads
 * that file into the properties. On the first bind only, it also hooks the get, put, exec and
 * managed-mode events of SiamSingletonService to per-item processors, which act on the latest
 * instance held in _this. The static get, put and exec tasks reload stored state and hand the XML
 * request to the service. For put and exec, DoApply then writes the properties back by rebuilding
 * each stored group's items, saving the XML and reloading from it. Clear, Reload, DoApply and the
 * processors all find settings by reflection, so a new property with a Map attribute is seen
 * everywhere, though DoApply writes it only if its group already exists in the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using System.Reflection;
using Brivovik.Common;
using Brivovik.WMI.Provider.Policies.WgClient;
using NorteNor.Management.Policies.Schemas.v2;
using com.hp.siam;
using com.hp.siam.attributes;
using com.hp.siam.models;

namespace Brivovik.WMI.Provider
{
    /// <summary>
    ///     Implementation of CM_Policies Provider
    /// </summary>
    [SiamProvider(
        ID = "cm-policies-provider",
        CorrelationID = "5C4E0BBA-F722-4C73-B4C4-0236A34A91C3",
        Version = "4.0.0",
        Description = "Brivovik Policies Provider",
        Publisher = "Brivovik Inc",
        SupportsRollback = true)]
    [ManagementQualifier("Description", Value = "Brivovik Policies provider")]
    [ManagementEntity(Name = "CM_Policies", Singleton = true)]
    public sealed class CM_Policies : CM_PolicyProviderBase,
        ICM_SpareKeyPolicy,
        ICM_FingerprintPolicy,
        ICM_SmartcardPolicy,
        ICM_Bluetooth,
        ICM_MultiFactorAuthenticationPolicy
    {
        #region Fields
        /// <summary>
        /// Each constant is the item name that a Map attribute below binds to one property. Reload
        /// matches stored items against it with Equals, so renaming a constant orphans any value
        /// saved under the old name, and the next DoApply drops that item. The exit-managed-mode
        /// handler also passes these names to PolicyStore.ClearLocalPolicies.
        /// </summary>
        internal const string _MFAPreBootLogonEnabled = @"BIOS";
        internal const string _MFAWindowsLogonEnabled = @"OS";
        internal const string _MFAOneStepLogonEnabled = @"AllowOSL";
        internal const string _MFAUserVerificationDisabled = @"CommonSettings\{1D3E456D-09C4-4ABF-85E6-BC4AE5C2D2FE}\DisableApps";
        internal const string _PasswordManagerDisabled = @"CommonSettings\{42F9948B-B690-4325-A073-63A8BF31FF32}\DisableApps";
        /// <summary>
        /// Names containing backslashes, such as this one, are compared as whole strings by Reload;
        /// nothing in this class splits them into parts.
        /// </summary>
        internal const string _SpareKeyEnabled = @"SpareKey\SpareKeyAllowed";
        internal const string _SpareKeyOnWindowsLogonEnabled =
            @"SpareKey\Domains\OS\SpareKeyAllowed";
        internal const string _SpareKeyOnPreBootLogonEnabled =
            @"SpareKey\Domains\BIOS\SpareKeyAllowed";
        internal const string _SpareKeyUSBRequired = @"SpareKey\SpareKeyUSBRequired";
        internal const string _SpareKeyTypes = @"SpareKey\SpareKeyTypesAllowed";
        internal const string _SpareKeyCustomQuestionsEnabled =
            @"SpareKey\SpareKeyCustomUserQuestionsAllowed";
        internal const string _SpareKeyQuestion1Enabled = @"SpareKey\Question1";
        internal const string _SpareKeyQuestion2Enabled = @"SpareKey\Question2";
        internal const string _SpareKeyQuestion3Enabled = @"SpareKey\Question3";
        internal const string _SpareKeyQuestion4Enabled = @"SpareKey\Question4";
        internal const string _SpareKeyQuestion5Enabled = @"SpareKey\Question5";
        internal const string _SpareKeyQuestion6Enabled = @"SpareKey\Question6";
        internal const string _SpareKeyQuestion7Enabled = @"SpareKey\Question7";
        internal const string _SpareKeyQuestion8Enabled = @"SpareKey\Question8";
        internal const string _SpareKeyQuestion9Enabled = @"SpareKey\Question9";
        internal const string _SpareKeyQuestion10Enabled = @"SpareKey\Question10";

        /// <summary>
        /// The custom question texts use MapRegText and hold free text rather than a flag. Their
        /// names end in 101 to 103 while the properties are numbered 1 to 3, and Reload matches
        /// only by these constants.
        /// </summary>
        internal const string _SpareKeyCustomQuestion1 = @"SpareKey\CustomQuestion101";
        internal const string _SpareKeyCustomQuestion2 = @"SpareKey\CustomQuestion102";
        internal const string _SpareKeyCustomQuestion3 = @"SpareKey\CustomQuestion103";

        internal const string _LogEventsLevel = "LogEventsLevel";

        internal const string _FingerprintsFalseAcceptRate = "FalseAcceptRate";
        internal const string _FingerprintsMinFingers = "MinNumberOfFingerprints";
        internal const string _FingerprintsMaxFingers = "MaxNumberOfFingerprints";

        internal const string _PinMinLength = @"CredPIN\PinMinLength";
        internal const string _PinMaxLength = @"CredPIN\PinMaxLength";

        internal const string _SmartcardRemovalBehavior = "SmartcardRemovalBehavior";
        internal const string _SmartcardMSSupportEnabled =
            @"SmartCards\MSSmartcardSupport";
        internal const string _SmartcardLockUponRemoval =
            @"LockUponSmartcardRemoval";

        internal const string _BluetoothSilentAuthentication =
            @"Bluetooth\SilentAuthentication";

        internal const string _CredentialsSelfEnrollment = "CredentialsSelfEnrollment";
        internal const string _CredentialsSelfModification = "CredentialsSelfModification";

        /// <summary>
        ///     OTP Length policy named attribute
        /// </summary>
        internal const string _OTPLength = "OTP\\Digits";
        internal const string _OTPMaxAuthenticationAttempts = "OTP\\LockoutAttempts";
        internal const string _OTPProtectMobileDevice = "OTP\\ProtectMobileDevice";
        /// <summary>
        /// The only method name ProcessExec dispatches. A C# string switch compares ordinally and
        /// case-sensitively, so "delete" gets NotFound.
        /// </summary>
        private const string _Delete = "Delete";
        /// <summary>
        /// The instance that the static tasks and event handlers act on. Each new bind replaces it,
        /// and it stays null until the first constructor reaches its last step, so get, put and
        /// exec need a bound instance first.
        /// </summary>
        private static CM_Policies _this;

        /// <summary>
        /// Static, so the events are subscribed once for the type rather than once per instance.
        /// Without it, every bind would add another set of handlers, and each event would run all
        /// of them.
        /// </summary>
        static bool _handlersAdded;

        /// <summary>
        /// WMI creates the singleton through this bind constructor. Reset fills the properties from
        /// the stored file before the instance is published as _this.
        /// </summary>
        [ManagementBind]
        public CM_Policies()
        {
            using (var trace = ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Info, ""))
            {
                this.Reset();

                // The handlers are added once, on the first bind, and reach the latest instance
                // through _this.
                if (!_handlersAdded)
                {
                    _handlersAdded = true;
                SiamSingletonService.OnGetMethodCalled +=
                    (sender, args) =>
                    {
                        trace.verbose("OnGet");

                        // Each SiamGet is answered on its own by ProcessGet, which catches its own
                        // exceptions. One bad item therefore yields an Unknown response for that
                        // item instead of failing the whole list.
                        args.Response = new SiamGetResponse
                        {
                            responses =
                                args?.Request
                                    .Cast<SiamGet>()
                                    .Select(_this.ProcessGet)
                                    .ToList()
                        };
                    };

                // ProcessPut only sets properties of _this; nothing in this handler writes the
                // policy file.
                SiamSingletonService.OnPutMethodCalled +=
                    (sender, args) =>
                    {
                        trace.verbose("OnPut");
                        args.Response = new SiamPutResponse
                        {
                            responses =
                                args?.Request
                                    .Cast<SiamPut>()
                                    .Select(_this.ProcessPut)
                                    .ToList()
                        };
                    };

                // Exec requests go to ProcessExec, where Delete is the only handled method.
                SiamSingletonService.OnExecMethodCalled +=
                    (sender, args) =>
                    {
                        trace.verbose("OnExec");
                        args.Response = new SiamExecResponse
                        {
                            responses =
                                args.Request
                                    .Cast<SiamExec>()
                                    .Select(_this.ProcessExec)
                                    .ToList()
                        };
                    };

                // Count() forces the lazy Select to run; without enumeration ProcessPut would
                // never be called. The values are only set on _this and no DoApply follows here,
                // so this handler saves nothing.
                SiamSingletonService.OnEnterManagedMode +=
                    (sender, args) =>
                    {
                        trace.verbose("OnEnterManagedMode");
                        // make sure class instance values are loaded
                        args?.Policy
                            .Cast<SiamPut>()
                            .Select(_this.ProcessPut)
                            .Count();
                    };

                // Leaving managed mode clears every mapped property. It then asks PolicyStore to
                // clear the local policies named by each mapped item name, and finally deletes the
                // policy file.
                SiamSingletonService.OnExitManagedMode +=
                    (sender, args) =>
                    {
                        trace.verbose("OnExitManagedMode");
                        _this.Clear();
                        PolicyStore.ClearLocalPolicies(
                            _this.GetPolicyProperties()
                                .Map()
                                .Select(p => p.Map.Name),
                            null);
                        PolicyStore.Delete(_this.PolicyFile);
                    };
                }

                _this = this;
            }
        }
        #endregion
        #region Properties
        /// <summary>
        ///     Gets the policy data file path.
        /// </summary>
        [ManagementProbe]
        [ManagementQualifier("Description", Value = @"Policy data path")]
        public string PolicyFile { get { return PolicyStore.PolicyFilePath(Serialize.PolicyFileName); } }
        #endregion

        #region Static methods
        /// <summary>
        /// Gets the policies in the given format.
        /// </summary>
        /// <param name="xmlDocument">The xml document request.</param>
        /// <param name="xmlResponse">The XML response.</param>
        /// <returns></returns>
        [ManagementTask]
        public static Int32 get(
            string xmlDocument,
            out string xmlResponse)
        {
            // Returns 1 for a null or blank request without calling the service, and xmlResponse
            // stays null. Otherwise the caller gets either getImpl's result or the HResult of any
            // exception, which is logged first.
            using (var trace = ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Info, "get"))
            {
                trace.verbose(xmlDocument ?? @"<null request>");
                xmlResponse = null;
                try
                {
                    if (string.IsNullOrWhiteSpace(xmlDocument))
                    {
                        trace.info(@"Empty request");
                        return 1;
                    }
                    // Reloading the stored file first means a file that cannot be read or parsed
                    // fails the request with that exception's HResult before any item is answered.
                    _this.Reload(PolicyStore.Load(Serialize.PolicyFileName));
                    // ProcessGet reads only instance properties, so the reload above makes answers
                    // reflect the stored file rather than values set earlier without a save.
                    return SiamSingletonService.getImpl(xmlDocument, out xmlResponse);
                }
                catch (Exception e)
                {
                    trace.error(e.Message);
                    return e.HResult;
                }
            }
        }

        /// <summary>
        /// Sets the given policies.
        /// </summary>
        /// <param name="xmlDocument">The xml document request.</param>
        /// <param name="xmlResponse">The XML response.</param>
        /// <returns></returns>
        [ManagementTask]
        public static Int32 put(
            string xmlDocument,
            out string xmlResponse)
        {
            // Same result rules as get: 1 for a blank request, putImpl's result, or an exception's
            // HResult.
            using (var trace = ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Warning, "put"))
            {
                trace.verbose(xmlDocument ?? @"<null request>");
                xmlResponse = null;
                try
                {
                    if (string.IsNullOrWhiteSpace(xmlDocument))
                    {
                        trace.warn(@"Empty request");
                        return 1;
                    }
                    // Reset first drops unsaved values left on the instance, such as those set by
                    // the enter-managed-mode handler. Properties the request does not name keep
                    // the values loaded from the file, so DoApply writes them back unchanged. If
                    // DoApply throws, the catch returns its HResult even though putImpl has
                    // already set xmlResponse.
                    _this.Reset();
                    var result = SiamSingletonService.putImpl(xmlDocument, out xmlResponse);
                    _this.DoApply();
                    return result;
                }
                catch (Exception e)
                {
                    trace.error(e.Message);
                    return e.HResult;
                }
            }
        }

        [ManagementTask]
        public static Int32 exec(
            string xmlDocument,
            out string xmlResponse)
        {
            using (var trace = ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Warning, "exec"))
            {
                trace.verbose(xmlDocument ?? @"<null request>");
                xmlResponse = null;
                try
                {
                    if (string.IsNullOrWhiteSpace(xmlDocument))
                    {
                        trace.warn(@"Empty request");
                        return 1;
                    }
                    // A Delete exec sets properties to null, and DoApply then saves. A null
                    // property is still passed to ToInternal, so whether its item leaves the file
                    // depends on ToInternal returning null for a null value.
                    _this.Reset();
                    var result = SiamSingletonService.execImpl(xmlDocument, out xmlResponse);
                    _this.DoApply();
                    return result;
                }
                catch (Exception e)
                {
                    trace.error(e.Message);
                    return e.HResult;
                }
            }
        }
        #endregion

        #region Configuration methods

        /// <summary>
        /// Every setting is a string whatever its stored kind. The Map attribute's ToInternal and
        /// ToExternal convert between this string and the stored item, so these accessors do no
        /// parsing. The two logon flags use MapBoolean while the other flags use MapRegBool.
        /// </summary>
        [ManagementConfiguration]
        [MapBoolean(_MFAPreBootLogonEnabled)]
        public string MFAPreBootLogonEnabled { get; set; }

        [ManagementConfiguration]
        [MapBoolean(_MFAWindowsLogonEnabled)]
        public string MFAWindowsLogonEnabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_MFAOneStepLogonEnabled)]
        public string MFAOneStepLogonEnabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_MFAUserVerificationDisabled)]
        public string MFAUserVerificationDisabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_PasswordManagerDisabled)]
        public string PasswordManagerDisabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyEnabled)]
        public string SpareKeyEnabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyCustomQuestionsEnabled)]
        public string SpareKeyCustomQuestionsEnabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyOnWindowsLogonEnabled)]
        public string SpareKeyOnWindowsLogonEnabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyOnPreBootLogonEnabled)]
        public string SpareKeyOnPreBootLogonEnabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyUSBRequired)]
        public string SpareKeyUSBRequired { get; set; }

        [ManagementConfiguration]
        [MapRegUInt(_SpareKeyTypes)]
        public string SpareKeyTypes { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyQuestion1Enabled)]
        public string SpareKeyQuestion1Enabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyQuestion2Enabled)]
        public string SpareKeyQuestion2Enabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyQuestion3Enabled)]
        public string SpareKeyQuestion3Enabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyQuestion4Enabled)]
        public string SpareKeyQuestion4Enabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyQuestion5Enabled)]
        public string SpareKeyQuestion5Enabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyQuestion6Enabled)]
        public string SpareKeyQuestion6Enabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyQuestion7Enabled)]
        public string SpareKeyQuestion7Enabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyQuestion8Enabled)]
        public string SpareKeyQuestion8Enabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyQuestion9Enabled)]
        public string SpareKeyQuestion9Enabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SpareKeyQuestion10Enabled)]
        public string SpareKeyQuestion10Enabled { get; set; }

        [ManagementConfiguration]
        [MapRegText(_SpareKeyCustomQuestion1)]
        public string SpareKeyCustomQuestion1 { get; set; }

        [ManagementConfiguration]
        [MapRegText(_SpareKeyCustomQuestion2)]
        public string SpareKeyCustomQuestion2 { get; set; }

        [ManagementConfiguration]
        [MapRegText(_SpareKeyCustomQuestion3)]
        public string SpareKeyCustomQuestion3 { get; set; }

        [ManagementConfiguration]
        [MapRegUInt(_LogEventsLevel)]
        public string LogEventsLevel { get; set; }

        [ManagementConfiguration]
        [MapRegUInt(_FingerprintsFalseAcceptRate)]
        public string FingerprintsFalseAcceptRate { get; set; }

        [ManagementConfiguration]
        [MapRegUInt(_FingerprintsMinFingers)]
        public string FingerprintsMinFingers { get; set; }

        [ManagementConfiguration]
        [MapRegUInt(_FingerprintsMaxFingers)]
        public string FingerprintsMaxFingers { get; set; }

        [ManagementConfiguration]
        [MapRegUInt(_PinMinLength)]
        public string PinMinLength { get; set; }

        [ManagementConfiguration]
        [MapRegUInt(_PinMaxLength)]
        public string PinMaxLength { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SmartcardMSSupportEnabled)]
        public string SmartcardMSSupportEnabled { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_SmartcardLockUponRemoval)]
        public string SmartcardLockUponRemoval { get; set; }

        [ManagementConfiguration]
        [MapRegUInt(_SmartcardRemovalBehavior)]
        public string SmartcardRemovalBehavior { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_BluetoothSilentAuthentication)]
        public string BluetoothSilentAuthentication { get; set; }

        [ManagementConfiguration]
        [MapRegUInt(_OTPLength)]
        public string OTPLength { get; set; }

        [ManagementConfiguration]
        [MapRegUInt(_OTPMaxAuthenticationAttempts)]
        public string OTPMaxAuthenticationAttempts { get; set; }

        [ManagementConfiguration]
        [MapRegBool(_OTPProtectMobileDevice)]
        public string OTPProtectMobileDevice { get; set; }

        /// <summary>
        /// As a ManagementTask, WMI clients can also call it to discard unsaved values and reread
        /// the stored file.
        /// </summary>
        [ManagementTask]
        public void Reset()
        {
            using (var trace = ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Info, "Reset"))
            {
                try
                {
                    // If loading throws, the error is only logged. A file that does not parse
                    // leaves every property null, because Reload clears them first.
                    Reload(PolicyStore.Load(Serialize.PolicyFileName));
                }
                catch (Exception e) { trace.error(e.Message); }
            }
        }

        /// <summary>
        /// The ManagementCommit entry point throws UnauthorizedAccessException when the base
        /// class's IsI1Allowed is false, before anything is written. The static put and exec tasks
        /// call DoApply directly and skip this check.
        /// </summary>
        [ManagementCommit]
        public void Apply()
        {
            using (ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Info, "Apply"))
            {
                if (!IsI1Allowed) throw new UnauthorizedAccessException();
                DoApply();
            }
        }

        /// <summary>
        /// Writes the instance back to the file. Each existing group's Item array is replaced
        /// wholesale by items built from the properties mapped to that group, so items that no
        /// property produces are dropped. Failures are logged and rethrown.
        /// </summary>
        private void DoApply()
        {
            using (var trace = ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Info, "DoApply"))
            {
            try
            {
                // Reads the stored file again to get its group layout. A null result from load
                // stops the apply before anything is saved, and the groups written out are only
                // those already in the file.
                var data = load(Serialize.PolicyFileName);
                if (data == null) throw new InvalidOperationException(@"Policy data could not be loaded");
                if (data != null)
                {
                    // Gathered once and reused both for the value log and for every group below.
                    var properties = GetPolicyProperties().Map();
                    trace.verbose(@"=== Properties ===");
                    foreach (var p in properties)
                    {
                        var val = p.Value.GetValue(this);
                        trace.verbose($"{p.Map.Name} : {val ?? @"<null>"}");
                    }
                    
                    trace.verbose(@"=== Mapped values ===");
                    foreach (var group in data.Groups)
                    {
                        // Map.Group is compared with Equals, so the group name must match exactly.
                        // For example, a stored group with three items and two properties mapped
                        // to it ends up with at most two items, and one fewer if ToInternal
                        // returns null for a value. The logging Select passes each item through
                        // unchanged.
                        group.Item = properties
                            .Where(p => p.Map.Group.Equals(group.Name))
                            .Select(p => p.Map.ToInternal(p.Value.Name, p.Value.GetValue(this) as string))
                            .Where(i => i != null)
                            .Select(i => { trace.verbose($"{group.Name}: {i.Name??i.Id??@"???"} = {i.Data??@"<null>"}"); return i; })
                            .ToArray();
                    }                    
                }
                Validate();
                // save policy
                var pData = Serialize.ToXml(data);
                // The file is saved before the reload below. If the saved XML then fails to parse,
                // the error is rethrown with the file already written.
                PolicyStore.Save(Serialize.PolicyFileName, pData);
                // reload to check it's valid
                Reload(pData);
            }
            catch (Exception ex)
            {
                // throw; keeps the original stack. put and exec turn the exception into an
                // HResult, while Apply lets it propagate to WMI.
                trace.error(ex.Message);
                throw;
            }
            }
        }
        #endregion

        #region Processor Methods

        /// <summary>
        /// Sets every mapped property to null. Reload calls it first so stale values never survive
        /// a reload, and the exit-managed-mode handler calls it before removing stored policies.
        /// </summary>
        internal void Clear()
        {
            using (ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Info, "Clear"))
            {
                foreach (var p in GetPolicyProperties().Map())
                        p.Value.SetValue(this, null);
            }
        }

        /// <summary>
        /// Fills the properties from policy XML after clearing them. Empty input, or XML that
        /// FromXml returns as null or without groups, leaves every property null, and a group with
        /// no Item array is skipped. Items are matched by name across all groups without checking
        /// the group, and unmatched items are ignored. When two items share a name, the later one
        /// wins because it overwrites the property.
        /// </summary>
        internal void Reload(string xmlPolicyData)
        {
            using (var trace = ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Info, "Reload"))
            {
                Clear();
                if (string.IsNullOrWhiteSpace(xmlPolicyData)) 
                {
                    trace.verbose("No data");
                    return;
                }
                var data = Serialize.FromXml(xmlPolicyData);
                if (data == null || data.Groups == null)
                {
                    trace.verbose("No data");
                    return;
                }
                var properties = GetPolicyProperties().Map();
                foreach (var g in data.Groups)
                {
                    if (g.Item == null) continue;
                    foreach (var item in g.Item)
                    {
                        // Map.Name is the item-name constant, not the property name; for example,
                        // an item named SpareKey\Question1 sets SpareKeyQuestion1Enabled.
                        var p = properties.FirstOrDefault(p1 => p1.Map.Name.Equals(item.Name));
                        if (p != null)
                            p.Value.SetValue(this, p.Map.ToExternal(item));
                    }
                }
            }
        }

        private void Validate()
        {
        }

        /// <summary>
        /// Looks up the setting by C# property name with case-sensitive Equals, not by stored item
        /// name, so a request for OTPLength succeeds while one for OTP\Digits gets NotFound. Only
        /// mapped properties are searched, so PolicyFile cannot be read this way. The value is
        /// whatever the last Reload or put left on the instance, and any exception becomes an
        /// Unknown item response.
        /// </summary>
        private SiamGetItemResponse ProcessGet(SiamGet get)
        {
            using (var trace = ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Verbose, "ProcessGet"))
            {
                try
                {
                    var p = GetPolicyProperties().Where(p1 => p1.Name.Equals(get.Name)).Map().FirstOrDefault();
                    if (p != null)
                    {
                        var val = p.Value.GetValue(this);
                        return new SiamGetItemResponse
                        {
                            Name = get.Name,
                            Value = val as string,
                            InterpretAs = p.Map.ExternalType,
                            Code = 0,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.Success]
                        };
                    }
                    else
                    {
                        return get.RespondWith(ItemDispositionCode.NotFound);
                    }
                }
                catch (Exception e)
                {
                    trace.warn(e.Message);
                    return get.RespondWith(ItemDispositionCode.Unknown);
                }
            }
        }

        /// <summary>
        /// Uses the same name lookup as ProcessGet. The value goes through ToInternal and back
        /// through ToExternal, so the property holds the mapping's normalized form rather than the
        /// raw request text. A blank or whitespace value is converted as null. The response does
        /// not echo the stored value, and nothing is saved here.
        /// </summary>
        private SiamPutItemResponse ProcessPut(SiamPut put)
        {
            using (var trace = ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Verbose, "ProcessPut"))
            {
                try
                {
                    var p =
                        GetPolicyProperties()
                            .Where(p1 => p1.Name.Equals(put.Name))
                            .Map()
                            .FirstOrDefault();
                    if (p != null)
                    {
                        // in case of null or empty create an empty Data
                        var pd = p.Map.ToInternal(p.Value.Name, string.IsNullOrWhiteSpace(put.Value) ? null : put.Value);
                        p.Value.SetValue(this, p.Map.ToExternal(pd));
                        return new SiamPutItemResponse
                        {
                            Name = put.Name,
                            InterpretAs = p.Map.ExternalType,
                            Code = 0,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.Success]
                        };
                    }
                    return put.RespondWith(ItemDispositionCode.NotFound);
                }
                catch (Exception e)
                {
                    trace.warn(e.Message);
                    return put.RespondWith(ItemDispositionCode.Unknown);
                }
            }
        }

        private SiamExecResponseMethodItem ProcessExec(SiamExec call)
        {
            using (ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Verbose, "ProcessExec"))
            {
                // Any method name other than Delete gets a NotFound item response rather than an
                // exception.
                switch (call.Method)
                {
                    case _Delete: return ProcessDelete(call);
                    default: return call.RespondWith(ItemDispositionCode.NotFound);
                }
            }
        }

        /// <summary>
        /// Each parameter's Value, not its name, is treated as a property name to reset. Null
        /// Parameters gives Unknown, and an empty list gives Success with no change. NotFound is
        /// returned only when no value matches a mapped property; unmatched values next to matched
        /// ones are ignored. For example, values OTPLength and Missing set OTPLength to null and
        /// return Success. The change lives only on the instance until DoApply runs.
        /// </summary>
        private SiamExecResponseMethodItem ProcessDelete(SiamExec call)
        {
            using (ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Verbose, "ProcessDelete"))
            {
                if (call.Parameters == null) return call.RespondWith(ItemDispositionCode.Unknown);
                if (!call.Parameters.Any()) return call.RespondWith(ItemDispositionCode.Success);
                // Join is lazy, so it is evaluated once by Any and again by the loop. It yields a
                // property once per matching parameter, so a repeated value just sets the same
                // property to null twice.
                var rP = GetPolicyProperties()
                    .Join(
                        call.Parameters,
                        prop => prop.Name,
                        param => param.Value,
                        (prop, param) => prop);

                if (!rP.Any()) return call.RespondWith(ItemDispositionCode.NotFound);
                foreach (var p in rP)
                {
                    p.SetValue(this, null);
                }
                return call.RespondWith(ItemDispositionCode.Success);
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Returns public properties carrying MapAttribute or any attribute type derived from it,
        /// which excludes PolicyFile. The reflection runs again on every call.
        /// </summary>
        private IEnumerable<PropertyInfo> GetPolicyProperties()
        {
            return
                GetType()
                    .GetProperties()
                    .Where(p => Attribute.IsDefined(p, typeof(MapAttribute), true));
        }

        /// <summary>
        /// Reads the named file through PolicyStore and parses it. DoApply uses it only to get the
        /// stored group layout it rebuilds.
        /// </summary>
        private static WgClient_Data load(string name)
        {
            using (var trace = ClassExtensions.scope<CM_Policies>(SiamSingletonService.logger, LogLevel.Info, "load"))
            {
                // Any read or parse failure is logged and turned into null, which stops DoApply
                // before anything is saved.
                try { return Serialize.FromXml(PolicyStore.Load(name)); }
                catch (Exception e)
                {
                    trace.error(e.Message);
                    return null;
                }
            }
        }
        #endregion
    }
}
