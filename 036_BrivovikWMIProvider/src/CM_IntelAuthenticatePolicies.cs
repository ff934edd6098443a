/*
 * Exposes Intel Authenticate settings as a singleton WMI provider. It holds three configuration
 * strings (IA, IAPK, IATP) and has probe properties that query a fresh IntelMfaApi on every read.
 * The static get, put and exec entry points each fetch the live instance through a weak reference.
 * They attach its handlers to the SiamSingletonService events only for the length of one call,
 * hand the XML to the service, and detach the handlers in a finally block. Put clears the stored
 * settings, lets the handlers write each directive into the properties found by reflection, then
 * pushes the result to the API through DoApply.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Instrumentation;
using System.Reflection;
using Brivovik.Common;
using Brivovik.WMI.Provider.Policies.Intel;
using com.hp.siam;
using com.hp.siam.attributes;
using com.hp.siam.models;
using static com.hp.siam.SiamSingletonService;

namespace Brivovik.WMI.Provider
{
    /// <summary>
    /// Brivovik policy provider for Intel Authenticate
    /// </summary>
    [SiamProvider(CorrelationID = "80235529-3ADC-47C2-A30F-C56DEFF47B5A", Version = "4.0.0", ID = "cm-intel-authenticate-policies-provider", Description = "Brivovik policy provider for Intel Authenticate", Publisher = "Brivovik Inc", SupportsRollback = true)]
    [ManagementEntity(Name = "CM_IntelAuthenticatePolicies", Singleton = true)]
    [ManagementQualifier("Description", Value = "Brivovik policy provider for Intel Authenticate")]
    public class CM_IntelAuthenticatePolicies : CM_PolicyProviderBase, ICM_IntelAuthPolicy
    {
        /// <summary>
        /// This text is both the log scope name for ResetMfa and the only exec method name
        /// ProcessExec accepts, so changing it changes which exec requests are recognized.
        /// </summary>
        private const string _Reset = "ResetMfa";
        /// <summary>
        /// Holds the most recently constructed instance without keeping it alive; when it has been
        /// collected, Instance builds a new one, whose constructor registers itself here again.
        /// </summary>
        private static WeakReference _singleton = new WeakReference(null);

        /// <summary>
        /// Provider constructor
        /// </summary>
        [ManagementBind]
        public CM_IntelAuthenticatePolicies()
        {
            using (logger.scope<CM_IntelAuthenticatePolicies>(com.hp.siam.LogLevel.verbose, "ctor"))
            {
                // Registers this object so that the static get, put and exec calls reuse it; the
                // Reset that follows makes every new instance start with all three settings null.
                _singleton.Target = this;
                this.Reset();
            }
        }

        /// <summary>
        /// Called when the provider is released by the CIM/WMI framework - typcially after completing a request or when the "stale object process" runs
        /// <remarks>
        /// Policies does not expose "stale objects" in the WMI namespace, therefore this should effectively
        /// be a no-op.
        /// </remarks>
        /// </summary>
        [ManagementRemove]
        public void Release()
        {
            using (logger.scope<CM_Policies>())
            {
                // The Policies provider does not maintain a context that needs to be released.
            }
        }

        #region Properties

        /// <inheritdoc />
        [ManagementConfiguration]
        [MapText]
        public string IA
        {
            // Signed policy text; DoApply passes it to SetSignedPolicy only when it is not blank.
            get;
            set;
        }

        /// <inheritdoc />
        [ManagementConfiguration]
        [MapText]
        public string IAPK
        {
            // Certificate half of the administrative credential; DoApply uses it only together
            // with a non-blank IATP.
            get;
            set;
        }

        /// <inheritdoc />
        [ManagementConfiguration]
        [MapText]
        public string IATP
        {
            // Thumbprint half of the administrative credential; it is ignored unless IAPK is also
            // non-blank.
            get;
            set;
        }

        /// <inheritdoc />
        [ManagementProbe]
        [MapText]
        public string IAState
        {
            get
            {
                using (var api = new IntelMfaApi())
                {
                    // Each read creates and disposes its own API object; the state is only ever
                    // NotInstalled (API invalid) or Active, whether or not a policy is installed.
                    var state = api.IsInvalid ? IntelAuthenticateStateEnum.NotInstalled : IntelAuthenticateStateEnum.Active;
                    return state.ToString();
                }
            }
        }

        /// <inheritdoc />
        [ManagementProbe]
        [MapText]
        public string Supported
        {
            get
            {
                using (var api = new IntelMfaApi())
                {
                    // Uses the same IsInvalid test as IAState, so the two always agree: Supported
                    // pairs with Active, and NotSupported pairs with NotInstalled.
                    var supported = api.IsInvalid ? IntelAuthenticateSupportEnum.NotSupported : IntelAuthenticateSupportEnum.Supported;
                    return supported.ToString();
                }
            }
        }

        /// <inheritdoc />
        [ManagementProbe]
        [MapBool]
        public string IsValidPolicyInstalled
        {
            get
            {
                using (var api = new IntelMfaApi())
                {
                    // The boolean is returned through bool.ToString, giving "True" or "False".
                    return api.IsPolicyInstalled().ToString();
                }
            }
        }
        #endregion

        /// <inheritdoc />
        [ManagementTask]
        public void ResetMfa()
        {
            using (logger.scope<CM_IntelAuthenticatePolicies>(com.hp.siam.LogLevel.information, _Reset))
            {
                using (var api = new IntelMfaApi())
                {
                    // Clears the cached settings before resetting the API, so a later DoApply on
                    // this instance does not resend the old policy or credential.
                    Reset();
                    api.Reset();
                }
            }
        }

        /// <inheritdoc />
        [ManagementTask]
        public void Reset()
        {
            using (logger.scope<CM_IntelAuthenticatePolicies>())
            {
                // With all three null, DoApply skips both the credential step and the policy step.
                this.IA = null;
                this.IAPK = null;
                this.IATP = null;
            }
        }

        /// <inheritdoc />
        [ManagementCommit]
        public void Apply()
        {
            using (logger.scope<CM_IntelAuthenticatePolicies>())
            {
                // The base class's IsI1Allowed gate applies only on this commit path; static put
                // and OnManage call DoApply directly.
                if (!this.IsI1Allowed)
                {
                    throw new UnauthorizedAccessException();
                }

                this.DoApply();
            }
        }

        /// <inheritdoc />
        [ManagementTask]
        static public int get(string xmlDocument, out string xmlResponse)
        {
            using (var __ = logger.scope<CM_IntelAuthenticatePolicies>())
            {
                // Logs the raw request at verbose level, substituting a marker when it is null.
                __.verbose(xmlDocument ?? "<null request>");
                xmlResponse = null;
                // Handlers stay attached only while the service processes this request; the
                // finally block detaches them even on failure, so repeated calls do not pile up
                // handlers on the static events.
                Instance.Subscribe();
                try
                {
                    return SiamSingletonService.getImpl(xmlDocument, out xmlResponse);
                }
                catch (Exception ex)
                {
                    __.error(ex.Message);
                    // Failures go back to the WMI caller as the exception's HResult rather than as
                    // an exception.
                    return ex.HResult;
                }
                finally
                {
                    Instance.Unsubscribe();
                }
            }
        }

        /// <inheritdoc />
        [ManagementTask]
        static public int put(string xmlDocument, out string xmlResponse)
        {
            using (var __ = logger.scope<CM_IntelAuthenticatePolicies>(com.hp.siam.LogLevel.information))
            {
                __.verbose(xmlDocument ?? "<null request>");
                xmlResponse = null;
                Instance.Subscribe();
                try
                {
                    // A blank request returns UnsupportedPolicyName as an int before Reset runs,
                    // so the stored settings are left untouched.
                    if (string.IsNullOrWhiteSpace(xmlDocument))
                    {
                        __.warn("Empty request");
                        return (int)ItemDispositionCode.UnsupportedPolicyName;
                    }

                    // Clearing first means only values named in this request reach DoApply. For
                    // example, a put that names only IA leaves IAPK and IATP null, so only the
                    // policy is sent and the credential step is skipped.
                    Instance.Reset();

                    var result = SiamSingletonService.putImpl(xmlDocument, out xmlResponse);

                    // DoApply runs whatever the per-item results were. If it throws, for example
                    // NotSupportedException when the API is invalid, the catch returns that
                    // HResult instead of putImpl's result.
                    Instance.DoApply();

                    return result;
                }
                catch (Exception ex)
                {
                    __.error(ex.Message);
                    return ex.HResult;
                }
                finally
                {
                    Instance.Unsubscribe();
                }
            }
        }

        /// <inheritdoc />
        [ManagementTask]
        static public int exec(string xmlDocument, out string xmlResponse)
        {
            using (var __ = logger.scope<CM_IntelAuthenticatePolicies>(com.hp.siam.LogLevel.information))
            {
                __.verbose(xmlDocument ?? "<null request>");
                xmlResponse = null;
                Instance.Subscribe();
                try
                {
                    if (string.IsNullOrWhiteSpace(xmlDocument))
                    {
                        __.warn("Empty request");
                        return (int)ItemDispositionCode.UnsupportedPolicyName;
                    }
                    // Unlike put, exec neither resets nor applies settings; its only effect comes
                    // from the methods ProcessExec recognizes.
                    return SiamSingletonService.execImpl(xmlDocument, out xmlResponse);
                }
                catch (Exception ex)
                {
                    __.error(ex.Message);
                    return ex.HResult;
                }
                finally
                {
                    Instance.Unsubscribe();
                }
            }
        }

        #region Policy Processing

        /// <summary>
        /// Falls back to a new instance when the weak reference is empty or has been collected.
        /// </summary>
        static private CM_IntelAuthenticatePolicies Instance => _singleton.Target as CM_IntelAuthenticatePolicies ?? new CM_IntelAuthenticatePolicies();

        private void Subscribe()
        {
            using (logger.scope<CM_IntelAuthenticatePolicies>())
            {
                // Subscribe attaches five handlers and Unsubscribe removes the same five, so the
                // two must stay in step whenever a handler is added.
                SiamSingletonService.OnGetMethodCalled += OnGet;
                SiamSingletonService.OnPutMethodCalled += OnPut;
                SiamSingletonService.OnExecMethodCalled += OnExec;
                SiamSingletonService.OnEnterManagedMode += OnManage;
                SiamSingletonService.OnExitManagedMode += OnUnmanage;
            }
        }

        private void Unsubscribe()
        {
            using (logger.scope<CM_IntelAuthenticatePolicies>())
            {
                SiamSingletonService.OnGetMethodCalled -= OnGet;
                SiamSingletonService.OnPutMethodCalled -= OnPut;
                SiamSingletonService.OnExecMethodCalled -= OnExec;
                SiamSingletonService.OnEnterManagedMode -= OnManage;
                SiamSingletonService.OnExitManagedMode -= OnUnmanage;
            }
        }

        private void OnGet(object sender, SiamGetMethodEventArgs args)
        {
            using (logger.scope<CM_IntelAuthenticatePolicies>())
            {
                // Each requested item becomes one response item, in request order; ProcessGet
                // catches its own errors, so one failing item gets an error code without failing
                // the whole batch.
                args.Response = new SiamGetResponse() { responses = args?.Request.Cast<SiamGet>().Select(Instance.ProcessGet).ToList() };
            }
        }

        private void OnPut(object sender, SiamPutMethodEventArgs args)
        {
            using (logger.scope<CM_IntelAuthenticatePolicies>())
            {
                // ProcessPut writes each item's value into its property straight away; nothing
                // reaches the API until DoApply runs later.
                args.Response = new SiamPutResponse() { responses = args?.Request.Cast<SiamPut>().Select(Instance.ProcessPut).ToList() };
            }
        }

        private void OnExec(object sender, SiamExecMethodEventArgs args)
        {
            using (logger.scope<CM_IntelAuthenticatePolicies>())
            {
                // Each exec item is answered independently; a method other than ResetMfa gets
                // UnsupportedPolicyName.
                args.Response = new SiamExecResponse() { responses = args?.Request.Cast<SiamExec>().Select(Instance.ProcessExec).ToList() };
            }
        }

        private void OnManage(object sender, SiamToggleManagedModeArgs args)
        {
            using (logger.scope<CM_IntelAuthenticatePolicies>())
            {
                // Entering managed mode with no policy attached only logs and applies nothing.
                if (args?.Policy == null)
                {
                    SiamSingletonService.logger.information("No directives");
                }
                else
                {
                    // No Reset runs here, so settings not named in the policy keep their current
                    // values, unlike in static put.
                    var puts = args.Policy.Cast<SiamPut>().ToList();
                    logger.verbose($"{puts.Count} 'put' directives found");
                    var results = puts.Select(Instance.ProcessPut).ToList();
                    logger.verbose($"{results.Count} 'put' directives processed");
                    // DoApply runs if at least one directive was processed, even if every item
                    // failed with its own code; any exception from DoApply leaves this handler
                    // unhandled.
                    if (results.Count > 0)
                    {
                        this.DoApply();
                    }
                }
            }
        }

        private void OnUnmanage(object sender, SiamToggleManagedModeArgs args)
        {
            // Leaving managed mode clears the three settings and resets the API through ResetMfa.
            using (logger.scope<CM_IntelAuthenticatePolicies>())
            {
                // Restore 'Unmanaged' state
                this.ResetMfa();
            }
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Commit configuration
        /// </summary>
        private void DoApply()
        {
            using (var __ = logger.scope<CM_IntelAuthenticatePolicies>())
            {
                using (var api = new IntelMfaApi())
                {
                    // Fails before sending anything when the API is invalid; static put turns this
                    // into that exception's HResult.
                    if (api.IsInvalid)
                    {
                        throw new NotSupportedException("Intel MFA is not installed");
                    }
                    try
                    {
                        // The credential is set only when both the certificate and the thumbprint
                        // are non-blank, so a put that supplies just one of them has no effect on
                        // it. The credential is sent before the policy in the same commit.
                        if (string.IsNullOrWhiteSpace(this.IAPK) == false && string.IsNullOrWhiteSpace(this.IATP) == false)
                        {
                            __.verbose($"Certificate = {this.IAPK ?? "<null>"}");
                            __.verbose($"Thumbprint = {this.IATP ?? "<null>"}");
                            api.SetAdministrativeCredential(this.IAPK, this.IATP);
                        }

                        if (string.IsNullOrWhiteSpace(this.IA) == false)
                        {
                            __.verbose($"IA = {this.IA ?? "<null>"}");
                            api.SetSignedPolicy(this.IA);
                        }
                    }
                    catch (Exception ex)
                    {
                        __.error(ex.Message);
                        // The exception is rethrown after logging, keeping its original stack and
                        // type so callers can map it to their own result code.
                        throw;
                    }
                }
            }
        }

        private SiamGetItemResponse ProcessGet(SiamGet get)
        {
            using (var __ = logger.scope<CM_IntelAuthenticatePolicies>())
            {
                try
                {
                    // Without settableOnly, get can also read the probe properties, each of which
                    // opens the API. Names match case-sensitively, so a request for "ia" gets
                    // UnsupportedPolicyName instead of the IA value.
                    var property = GetPolicyProperties().Where(p => p.Name.Equals(get.Name)).Map().FirstOrDefault();
                    if (property != null)
                    {
                        // Construct properly packaged response
                        return new SiamGetItemResponse()
                        {
                            Name = get.Name,
                            Value = property.Value.GetValue(this) as string,
                            InterpretAs = property.Map.ExternalType,
                            Code = (uint)com.hp.siam.ItemDispositionCode.None,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.None]
                        };
                    }
                    else
                    {
                        return get.RespondWith(ItemDispositionCode.UnsupportedPolicyName);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including one thrown by a probe getter, is logged as a warning
                    // and reported as FailedForUnknownReason for this item only.
                    __.warn(ex.Message);
                    return get.RespondWith(ItemDispositionCode.FailedForUnknownReason);
                }
            }
        }

        private SiamPutItemResponse ProcessPut(SiamPut put)
        {
            using (var __ = logger.scope<CM_IntelAuthenticatePolicies>())
            {
                try
                {
                    // settableOnly limits put to ManagementConfiguration properties, so a put
                    // naming IAState is answered with UnsupportedPolicyName. A blank value becomes
                    // null before conversion, and the property stores the converted external form
                    // rather than the raw text.
                    var property = GetPolicyProperties(true).Where(p => p.Name.Equals(put.Name)).Map().FirstOrDefault();
                    if (property != null)
                    {
                        // Store internal representation
                        var intern = property.Map.ToInternal(!string.IsNullOrWhiteSpace(put.Value) ? put.Value : null);
                        // Store external representation (for any ManagementConfigurationAttribute that is a string type)
                        property.Value.SetValue(this, property.Map.ToExternal(intern));

                        // The put response carries no Value, only the name, type and success code.
                        return new SiamPutItemResponse()
                        {
                            Name = put.Name,
                            InterpretAs = property.Map.ExternalType,
                            Code = (uint)com.hp.siam.ItemDispositionCode.None,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.None]
                        };
                    }

                    return put.RespondWith(ItemDispositionCode.UnsupportedPolicyName);
                }
                catch (Exception ex)
                {
                    __.error(ex.Message);
                    // A TimeoutException maps to CannotChangePolicyTime; every other exception
                    // maps to CannotChangePolicy.
                    return put.RespondWith(ex is TimeoutException ? ItemDispositionCode.CannotChangePolicyTime : ItemDispositionCode.CannotChangePolicy);
                }
            }
        }

        private SiamExecResponseMethodItem ProcessExec(SiamExec call)
        {
            using (var __ = logger.scope<CM_IntelAuthenticatePolicies>())
            {
                try
                {
                    // The method name is compared case-sensitively with the ResetMfa constant.
                    switch (call.Method)
                    {
                        case _Reset:
                            {
                                // Clears the stored settings and resets the API; an exception here
                                // is caught below and reported as FailedForUnknownReason.
                                this.ResetMfa();
                                return new SiamExecResponseMethodItem()
                                {
                                    Method = call.Method,
                                    Code = (uint)com.hp.siam.ItemDispositionCode.None,
                                    Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.None]
                                };
                            }
                        default:
                            return call.RespondWith(ItemDispositionCode.UnsupportedPolicyName);
                    }
                }
                catch (Exception ex)
                {
                    __.warn(ex.Message);
                    return call.RespondWith(ItemDispositionCode.FailedForUnknownReason);
                }
            }
        }

        private IEnumerable<PropertyInfo> GetPolicyProperties(bool settableOnly = false)
        {
            // Selects public properties carrying MapAttribute or an attribute derived from it;
            // when settableOnly is true, each must also carry ManagementConfigurationAttribute.
            return this.GetType().GetProperties().Where(p => Attribute.IsDefined(p, typeof(MapAttribute)) && (!settableOnly || Attribute.IsDefined(p, typeof(ManagementConfigurationAttribute))));
        }
        #endregion
    }
}
