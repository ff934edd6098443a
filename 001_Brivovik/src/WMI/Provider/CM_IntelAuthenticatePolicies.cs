/*
 * Exposes a singleton WMI policy provider that holds three text settings (IA, IAPK, IATP) and
 * pushes them to the local Intel MFA service through IntelMfaApi. Requests come in through the
 * static get/put/exec tasks, which delegate to SiamSingletonService, or through the base-class
 * events, which the constructor wires once and which map each request item onto ProcessGet,
 * ProcessPut or ProcessExec. All of these work on the static _this, which is the most recently
 * bound instance. A write clears the fields, stores the new values and then runs DoApply, which
 * hands credentials and policy to the MFA API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using System.Management.Instrumentation;

using com.hp.siam;
using com.hp.siam.attributes;
using com.hp.siam.models;

using Brivovik.Common;

using Brivovik.WMI.Provider.Policies.Intel;

namespace Brivovik.WMI.Provider
{
    [SiamProvider("cm-intel-authenticate-policies-provider",
          Version = "4.0.0", ID = "cm-intel-authenticate-policies-provider",
          Description = "Brivovik policy provider for Intel Authenticate",
          Publisher = "Brivovik Inc", SupportsRollback = true, CorrelationID = "80235529-3ADC-47C2-A30F-C56DEFF47B5A")]
    [ManagementEntity(Name = "CM_IntelAuthenticatePolicies", Singleton = true)]
    [ManagementQualifier("Description", Value = "Brivovik policy provider for Intel Authenticate")]
    public class CM_IntelAuthenticatePolicies : CM_PolicyProviderBase, ICM_IntelAuthPolicy
    {
        /// <summary>
        /// Most recently constructed instance, set at the end of each bind; the static tasks and
        /// the once-only event handlers reach instance state only through it.
        /// </summary>
        private static CM_IntelAuthenticatePolicies _this;

        /// <summary>
        /// Keeps the events from being subscribed again on later binds, which would otherwise make
        /// each request item be processed once per bound instance.
        /// </summary>
        static bool _handlersAdded;

        /// <summary>
        /// Exec method name that ProcessExec accepts, also used as the trace scope name in
        /// ResetMfa.
        /// </summary>
        private const string _Reset = "ResetMfa";

        [ManagementBind]
        public CM_IntelAuthenticatePolicies()
        {
            using (TraceScope trace = logger.scope(LogLevel.TraceInfo, ""))
            {
                // A new instance starts with all three configuration fields cleared.
                Reset();

                // The handlers are added once, on the first bind, and reach the latest instance
                // through _this.
                if (!_handlersAdded)
                {
                    _handlersAdded = true;
                // ToList evaluates the lazy Select right away, so every item is processed against
                // _this before the response is assigned.
                OnGetMethodCalled += (sender, args) =>
                {
                    trace.verbose("OnGet");
                    args.Response = new SiamGetResponse() { responses = args.Request.Cast<SiamGet>().Select<SiamGet, SiamGetItemResponse>(_this.ProcessGet).ToList<SiamGetItemResponse>() };
                };

                OnPutMethodCalled += (sender, args) =>
                {
                    trace.verbose("OnPut");
                    args.Response = new SiamPutResponse() { responses = args.Request.Cast<SiamPut>().Select<SiamPut, SiamPutItemResponse>(_this.ProcessPut).ToList<SiamPutItemResponse>() };
                };

                OnExecMethodCalled += (sender, args) =>
                {
                    trace.verbose("OnExec");
                    args.Response = new SiamExecResponse() { responses = args.Request.Cast<SiamExec>().Select<SiamExec, SiamExecResponseMethodItem>(_this.ProcessExec).ToList<SiamExecResponseMethodItem>() };
                };

                OnEnterManagedMode += (sender, args) =>
                {
                    trace.verbose("OnEnterManagedMode");
                    // Count forces ProcessPut to run for every policy item. The test is true for
                    // any non-empty policy whatever each item's code, so two items with one bad
                    // name still give a count of 2 and DoApply runs.
                    if (args != null && args.Policy.Cast<SiamPut>().Select<SiamPut, SiamPutItemResponse>(_this.ProcessPut).Count<SiamPutItemResponse>() > 0)
                        _this.DoApply();
                };

                OnExitManagedMode += (sender, args) =>
                {
                    trace.verbose("OnExitManagedMode");
                    // Leaving managed mode clears the local fields and resets the MFA service
                    // itself.
                    _this.ResetMfa();
                };
                }

                _this = this;
            }
        }

        /// <summary>
        /// Writable through ProcessPut; DoApply passes it to SetSignedPolicy when it is not blank.
        /// </summary>
        [ManagementConfiguration]
        [MapText]
        public string IA { get; set; }

        /// <summary>
        /// Passed to SetAdministrativeCredential together with IATP, and only when both are
        /// non-blank.
        /// </summary>
        [ManagementConfiguration]
        [MapText]
        public string IAPK { get; set; }

        [ManagementConfiguration]
        [MapText]
        public string IATP { get; set; }

        /// <summary>
        /// Probes have no setter and no ManagementConfiguration, so ProcessGet can read them but
        /// ProcessPut rejects them with INVALID_NAME.
        /// </summary>
        [ManagementProbe]
        [MapText]
        public string IAState
        {
            get
            {
                using (var ia = new IntelMfaApi())
                {
                    // Derived only from whether the API handle is valid, not from any installed
                    // policy. Each read opens and disposes its own IntelMfaApi.
                    var state = (ia.IsInvalid) ? IntelAuthenticateStateEnum.neverachieved : IntelAuthenticateStateEnum.achieved;
                    return state.ToString();
                }
            }
        }

        [ManagementProbe]
        [MapText]
        public string Supported
        {
            get
            {
                using (var ia = new IntelMfaApi())
                {
                    var support = (ia.IsInvalid) ? IntelAuthenticateSupportEnum.notsupported : IntelAuthenticateSupportEnum.supported;
                    return support.ToString();
                }
            }
        }

        [ManagementProbe]
        [MapBool]
        public string IsValidPolicyInstalled
        {
            get
            {
                using (var ia = new IntelMfaApi())
                {
                    // bool.ToString yields "True" or "False", which the MapBool mapping reports.
                    var installed = ia.IsPolicyInstalled();
                    return installed.ToString();
                }
            }
        }

        [ManagementTask]
        public void ResetMfa()
        {
            using (logger.scope(LogLevel.TraceDebug, _Reset))
            {
                // The API is opened before the fields are cleared, so if opening it throws, the
                // fields are left unchanged.
                using (var ia = new IntelMfaApi())
                {
                    Reset();
                    ia.Reset();
                }
            }
        }

        [ManagementTask]
        public void Reset()
        {
            using (logger.scope(LogLevel.TraceInfo))
            {
                IA = null;
                IAPK = null;
                IATP = null;
            }
        }

        [ManagementCommit]
        public void Apply()
        {
            using (logger.scope(LogLevel.TraceInfo))
            {
                // Commit is refused before any API call unless the inherited IsI1Allowed check
                // passes.
                if (!IsI1Allowed)
                    throw new UnauthorizedAccessException();

                DoApply();
            }
        }

        [ManagementTask]
        public static Int32 get(string xmlDocument, out string xmlResponse)
        {
            using (var trace = logger.scope(LogLevel.TraceInfo))
            {
                trace.verbose(xmlDocument ?? "<null request>");
                // The out parameter is set up front so it is assigned even when the call throws;
                // failures come back as the exception's HResult rather than being thrown. Unlike
                // put and exec, get does not reject a blank document.
                xmlResponse = null;
                try
                {
                    return SiamSingletonService.getImpl(xmlDocument, out xmlResponse);
                }
                catch (Exception e)
                {
                    trace.error(e.Message);
                    return e.HResult;
                }
            }
        }

        [ManagementTask]
        public static Int32 put(string xmlDocument, out string xmlResponse)
        {
            using (var trace = logger.scope(LogLevel.TraceDebug))
            {
                trace.verbose(xmlDocument ?? "<null request>");
                xmlResponse = null;
                try
                {
                    // A blank request returns 1 without touching provider state.
                    if (string.IsNullOrWhiteSpace(xmlDocument))
                    {
                        trace.warn("Empty request");
                        return 1;
                    }

                    // Clearing first means DoApply cannot act on values left over from an earlier
                    // request, only on fields set during putImpl. DoApply runs even when putImpl
                    // returns a non-zero code.
                    _this.Reset();
                    var rc = SiamSingletonService.putImpl(xmlDocument, out xmlResponse);
                    _this.DoApply();

                    return rc;
                }
                catch (Exception e)
                {
                    trace.error(e.Message);
                    return e.HResult;
                }
            }
        }

        [ManagementTask]
        public static Int32 exec(string xmlDocument, out string xmlResponse)
        {
            using (var trace = logger.scope(LogLevel.TraceDebug))
            {
                trace.verbose(xmlDocument ?? "<null request>");
                xmlResponse = null;
                try
                {
                    if (string.IsNullOrWhiteSpace(xmlDocument))
                    {
                        trace.warn("Empty request");
                        return 1;
                    }

                    return SiamSingletonService.execImpl(xmlDocument, out xmlResponse);
                }
                catch (Exception e)
                {
                    trace.error(e.Message);
                    return e.HResult;
                }
            }
        }

        /// <summary>
        /// Throws NotSupportedException when the MFA API handle is invalid. The credential is set
        /// before the policy; with IAPK set but IATP blank, the credential step is skipped and a
        /// non-blank IA is still applied.
        /// </summary>
        private void DoApply()
        {
            using (var trace = logger.scope(LogLevel.TraceInfo))
            {
                using (var ia = new IntelMfaApi())
                {
                    if (ia.IsInvalid)
                    {
                        throw new NotSupportedException("Intel MFA is not installed");
                    }

                    try
                    {
                        if (!string.IsNullOrWhiteSpace(IAPK) && !string.IsNullOrWhiteSpace(IATP))
                        {
                            trace.verbose("Certificate = {0}", IAPK ?? "<null>");
                            trace.verbose("Thumbprint = {0}", IATP ?? "<null>");
                            ia.SetAdministrativeCredential(IAPK, IATP);
                        }

                        if (!string.IsNullOrWhiteSpace(IA))
                        {
                            trace.verbose("IA = {0}", IA ?? "<null>");
                            ia.SetSignedPolicy(IA);
                        }
                    }
                    catch (Exception e)
                    {
                        trace.error(e.Message);
                        // The bare throw keeps the original stack trace after logging.
                        throw;
                    }
                }
            }
        }

        //
        // Set/Get properties
        //

        private SiamGetItemResponse ProcessGet(SiamGet get)
        {
            using (var trace = logger.scopeVerbose())
            {
                try
                {
                    // Names are matched exactly and case-sensitively across all mapped properties,
                    // probes included. prop.Value is the PropertyInfo used for reflection, and
                    // prop.Map supplies the external type.
                    var prop = GetPolicyProperties()
                        .Where(p => p.Name.Equals(get.Name))
                        .Map()
                        .FirstOrDefault();

                    if (prop != null)
                        return new SiamGetItemResponse()
                        {
                            Name = get.Name,
                            Value = prop.Value.GetValue(this) as string,
                            InterpretAs = prop.Map.ExternalType,
                            Code = (Int32)ItemDispositionCode.SUCCESS,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.SUCCESS]
                        };
                    else
                        return get.RespondWith(ItemDispositionCode.INVALID_NAME);
                }
                catch (Exception e)
                {
                    trace.warn(e.Message);
                    return get.RespondWith(ItemDispositionCode.OTHER_UNSPECIFIED_ERROR);
                };
            }
        }

        private SiamPutItemResponse ProcessPut(SiamPut put)
        {
            using (var trace = logger.scopeVerbose())
            {
                try
                {
                    // Only configuration properties qualify here, so a put aimed at a probe such
                    // as IAState counts as an unknown name.
                    var prop = GetPolicyProperties(true)
                        .Where(p => p.Name.Equals(put.Name))
                        .Map()
                        .FirstOrDefault();

                    if (prop != null)
                    {
                        // A blank or whitespace value is treated as null before conversion. The
                        // stored value is the round-tripped external form rather than the raw
                        // text, so a value that fails conversion throws and is reported as
                        // INVALID_VALUE.
                        var internalValue = prop.Map.ToInternal(string.IsNullOrWhiteSpace(put.Value) ? null : put.Value);
                        prop.Value.SetValue(this, prop.Map.ToExternal(internalValue));

                        return new SiamPutItemResponse()
                        {
                            Name = put.Name,
                            InterpretAs = prop.Map.ExternalType,
                            Code = (Int32)ItemDispositionCode.SUCCESS,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.SUCCESS]
                        };
                    }
                    else
                        return put.RespondWith(ItemDispositionCode.INVALID_NAME);
                }
                catch (Exception e)
                {
                    trace.error(e.Message);

                    // A timeout is reported as BIOSERVER_BUSY so the caller can tell it apart from
                    // a bad value.
                    return put.RespondWith((e is TimeoutException) ?
                        ItemDispositionCode.BIOSERVER_BUSY : ItemDispositionCode.INVALID_VALUE);
                }
            }
        }

        private SiamExecResponseMethodItem ProcessExec(SiamExec call)
        {
            using (var trace = logger.scopeVerbose())
            {
                try
                {
                    // Only the exact name "ResetMfa" is handled; every other method name gets
                    // INVALID_NAME.
                    switch (call.Method)
                    {
                        case _Reset:
                            ResetMfa();

                            return new SiamExecResponseMethodItem()
                            {
                                Method = call.Method,
                                Code = (Int32)ItemDispositionCode.SUCCESS,
                                Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.SUCCESS]
                            };

                        default:
                            return call.RespondWith(ItemDispositionCode.INVALID_NAME);
                    }
                }
                catch (Exception e)
                {
                    trace.warn(e.Message);
                    return call.RespondWith(ItemDispositionCode.OTHER_UNSPECIFIED_ERROR);
                };
            }
        }

        //
        // Support
        //

        private IEnumerable<PropertyInfo> GetPolicyProperties(bool settableOnly = false)
        {
            // GetProperties returns the public properties of the runtime type. A property counts
            // only if it carries MapAttribute or a subclass of it, and with settableOnly it must
            // also be marked ManagementConfiguration, which here means IA, IAPK and IATP.
            return GetType().GetProperties().Where(
                p => Attribute.IsDefined(p, typeof(MapAttribute), true) &&
                    (!settableOnly || Attribute.IsDefined(p, typeof(ManagementConfigurationAttribute), true)));
        }
    }
}
