/*
 * Exposes a set of authentication policy settings to WMI as string properties on a singleton
 * provider and keeps them in step with a stored XML policy file. Each property carries a mapping
 * attribute that converts between its string form and a policy entry in that file. The static get,
 * put and exec tasks attach the live instance's handlers to SiamSingletonService for the length of
 * one call, pass the XML request to the service, then detach the handlers. For put and exec, the
 * properties are first reseeded from the file and afterwards written back to it by DoApply.
 * Entering managed mode applies put directives to the properties only, while leaving it clears the
 * properties, the file and local policies, then reseeds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management;

// WMI
using System.Management.Instrumentation;

// SIAM
using com.hp.siam;
using com.hp.siam.attributes;
using com.hp.siam.models;

// PolicyWMIProvider
using Brivovik.Common;
using Brivovik.WMI.Provider.Policies.Authentication;

namespace Brivovik.WMI.Provider
{
    using NorteNor.Management.Policies.Schemas.v2;
    using System.Reflection;

    /// <summary>
    /// CM_AuthenticationPolicies
    /// </summary>
    [SiamProvider(CorrelationID = "35AE93C9-D76D-4884-838F-DFB993EB8021", Version = "4.0.0",
        ID = "cm-authentication-policies-provider", Description = "Brivovik Authentication Policies Provider",
        Publisher = "Brivovik Inc", SupportsRollback = true)]
    [ManagementEntity(Name = "CM_AuthenticationPolicies", Singleton = true)]
    [ManagementQualifier("Description", Value = "Brivovik Authentication Policies provider")]
    public class CM_AuthenticationPolicies : CM_PolicyProviderBase, ICM_AuthenticationPolicy
    {
        /// <summary>
        /// Holds the most recently constructed instance without keeping it alive, so Instance turns
        /// null once that object has been collected; each construction overwrites the target.
        /// </summary>
        private static WeakReference _singleton = new WeakReference(null);

        #region Construction / Destruction

        /// <summary>
        /// ctor.
        /// </summary>
        [ManagementBind]
        public CM_AuthenticationPolicies() : base()
        {
            using (SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, String.Format("ctor ({0}) {{{1}}}", GetHashCode().ToString(), CorrelationID)))
            {
                // Seeds the properties from the stored file before the instance becomes reachable
                // through Instance; Reset logs and swallows load errors, so construction does not
                // fail on a missing or bad file.
                Reset();
                // Last constructed wins: the static tasks and every subscribed handler operate on
                // this object from now on.
                _singleton.Target = this;
            }
        }

        /// <summary>
        /// dtor.
        /// </summary>
        ~CM_AuthenticationPolicies()
        {
            using (SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, String.Format("dtor ({0}) {{{1}}}", GetHashCode().ToString(), CorrelationID)))
            {
                // Runs on the finalizer thread; Release only opens and closes a log scope, so
                // nothing else is torn down here.
                Release();
            }
        }

        /// <summary>
        /// Release.
        /// </summary>
        [ManagementRemove]
        public void Release()
        {
            // The log scope is typed to CM_Policies rather than this class, and the body is empty,
            // so removal has no effect beyond the log entry.
            using (SiamSingletonService.logger.scope<CM_Policies>(LogLevel.Life, "Release"))
            {
            }
        }
        #endregion // Construction / Destruction

        #region Publication I

        /// <summary>
        /// These names are the map names given to the property attributes; Reload matches stored
        /// entry names or ids against them, and DoApply matches them against property names of the
        /// serialized policy object.
        /// </summary>
        const string _LogonPolicyAdmin = "LogonPolicyAdmin";
        const string _LogonPolicyUser = "LogonPolicyUser";

        const string _RuntimePolicyAdmin = "RuntimePolicyAdmin";
        const string _RuntimePolicyUser = "RuntimePolicyUser";

        const string _RecoveryPolicy = "RecoveryPolicy";

        /// <summary>
        /// The nagging properties are exposed under shorter CLR names than these map names, so
        /// lookups by CLR name and by map name differ for them.
        /// </summary>
        const string _NaggingPeriodExpiresAdmin = "LogonPolicyAdminNaggingPeriodExpires";
        const string _NaggingPeriodReminderAdmin = "LogonPolicyAdminNaggingPeriodReminder";

        const string _NaggingPeriodExpiresUser = "LogonPolicyUserNaggingPeriodExpires";
        const string _NaggingPeriodReminderUser = "LogonPolicyUserNaggingPeriodReminder";

        /// <summary>
        /// Matched exactly and case-sensitively against the exec method name in ProcessExec.
        /// </summary>
        const string _Delete = "Delete";

        /// <summary>
        /// OnUnmanage deletes the file at this path when managed mode ends.
        /// </summary>
        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Policy data path")]
        public string PolicyFile { get { return PolicyStore.PolicyFilePath(Serialize.PolicyFileName); } }
        #endregion // Publication I

        #region Publication II

        /// <summary>
        /// Request policies.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="xmlResponse"></param>
        /// <returns></returns>
        [ManagementTask]
        public static Int32 get(String xmlDocument, out String xmlResponse)
        {
            using (TraceScope scope = SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "get"))
            {
                // A null request is logged as a placeholder, so the log line never holds a null
                // string.
                scope.verbose(xmlDocument ?? "<null request>");
                // The out value is set before any early return, so empty-request and failure paths
                // leave the caller with null.
                xmlResponse = null;

                // With no live instance nothing is subscribed, and the Reload call below then
                // throws a NullReferenceException that the catch turns into a return code.
                Instance?.Subscribe();
                try
                {
                    // Null or whitespace-only requests return 1 without calling the service; the
                    // finally block still runs.
                    if (String.IsNullOrWhiteSpace(xmlDocument))
                    {
                        scope.warn("Empty request");
                        return 1;
                    }

                    // Reloads the instance from the stored file before answering, so a
                    // malformed file surfaces here as an exception whose HResult becomes the
                    // return code.
                    Instance.Reload(PolicyStore.Load(Serialize.PolicyFileName));

                    // The service's own result code is passed through unchanged when no exception
                    // occurs.
                    Int32 result = SiamSingletonService.getImpl(xmlDocument, out xmlResponse);

                    return result;
                }
                catch (Exception ex)
                {
                    scope.error(ex.Message);
                    // The exception's HResult becomes the return code, which keeps it distinct
                    // from the 1 returned for an empty request.
                    return ex.HResult;
                }
                finally
                {
                    // Subscribe adds delegates with +=, so skipping this on an error path would
                    // leave handlers attached and make the next call run each handler twice.
                    Instance?.Unsubscribe();
                }
            }
        }

        /// <summary>
        /// Dispense policies.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="xmlResponse"></param>
        /// <returns></returns>
        [ManagementTask]
        public static Int32 put(String xmlDocument, out String xmlResponse)
        {
            // Logged at Api level, whereas get logs at Life level.
            using (TraceScope scope = SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Api, "put"))
            {
                scope.verbose(xmlDocument ?? "<null request>");
                xmlResponse = null;

                Instance?.Subscribe();
                try
                {
                    if (String.IsNullOrWhiteSpace(xmlDocument))
                    {
                        scope.warn("Empty request");
                        return 1;
                    }

                    // Reseeds from the file so that properties not named in the request keep their
                    // stored values when DoApply writes every mapped property back.
                    Instance.Reset();

                    Int32 result = SiamSingletonService.putImpl(xmlDocument, out xmlResponse);

                    // Persists the updated properties; DoApply rethrows, so a save failure after a
                    // successful putImpl still yields the exception's HResult instead of result.
                    Instance.DoApply();

                    return result;
                }
                catch (Exception ex)
                {
                    scope.error(ex.Message);
                    return ex.HResult;
                }
                finally
                {
                    Instance?.Unsubscribe();
                }
            }
        }

        /// <summary>
        /// Invoke policy methods.
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="xmlResponse"></param>
        /// <returns></returns>
        [ManagementTask]
        public static Int32 exec(String xmlDocument, out String xmlResponse)
        {
            using (TraceScope scope = SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Api, "exec"))
            {
                scope.verbose(xmlDocument ?? "<null request>");
                xmlResponse = null;

                Instance?.Subscribe();
                try
                {
                    if (String.IsNullOrWhiteSpace(xmlDocument))
                    {
                        scope.warn("Empty request");
                        return 1;
                    }

                    // As with put, the reseed makes exec act on the stored values rather than on
                    // whatever the instance held before.
                    Instance.Reset();

                    Int32 result = SiamSingletonService.execImpl(xmlDocument, out xmlResponse);

                    // Persists exec effects such as Delete nulling properties; without this call
                    // those changes would exist only in memory until the next Reset.
                    Instance.DoApply();

                    return result;
                }
                catch (Exception ex)
                {
                    scope.error(ex.Message);
                    return ex.HResult;
                }
                finally
                {
                    Instance?.Unsubscribe();
                }
            }
        }

        #endregion // Publication II

        #region Policy Data Members

        /// <summary>
        /// LogonPolicyAdmin
        /// </summary>
        [ManagementConfiguration]
        [MapAuthRule(_LogonPolicyAdmin)]
        public string LogonPolicyAdmin { get; set; }

        /// <summary>
        /// LogonPolicyUser
        /// </summary>
        [ManagementConfiguration]
        [MapAuthRule(_LogonPolicyUser)]
        public string LogonPolicyUser { get; set; }

        /// <summary>
        /// RuntimePolicyAdmin
        /// </summary>
        [ManagementConfiguration]
        [MapAuthRule(_RuntimePolicyAdmin)]
        public string RuntimePolicyAdmin { get; set; }

        /// <summary>
        /// RuntimePolicyUser
        /// </summary>
        [ManagementConfiguration]
        [MapAuthRule(_RuntimePolicyUser)]
        public string RuntimePolicyUser { get; set; }

        /// <summary>
        /// RecoveryPolicy
        /// </summary>
        [ManagementConfiguration]
        [MapAuthRule(_RecoveryPolicy)]
        public string RecoveryPolicy { get; set; }

        /// <summary>
        /// NaggingPeriodReminderAdmin
        /// </summary>
        [ManagementConfiguration]
        [MapRegUInt(_NaggingPeriodReminderAdmin)]
        public string NaggingPeriodReminderAdmin { get; set; }

        /// <summary>
        /// NaggingPeriodReminderUser
        /// </summary>
        [ManagementConfiguration]
        [MapRegUInt(_NaggingPeriodReminderUser)]
        public string NaggingPeriodReminderUser { get; set; }

        /// <summary>
        /// NaggingPeriodExpiresAdmin
        /// </summary>
        [ManagementConfiguration]
        [MapRegDate(_NaggingPeriodExpiresAdmin)]
        public string NaggingPeriodExpiresAdmin { get; set; }

        /// <summary>
        /// NaggingPeriodExpiresUser
        /// </summary>
        [ManagementConfiguration]
        [MapRegDate(_NaggingPeriodExpiresUser)]
        public string NaggingPeriodExpiresUser { get; set; }

        #endregion // Policy Data Members

        #region Control Object Methods

        /// <summary>
        /// Reset.
        /// </summary>
        [ManagementTask]
        public void Reset()
        {
            // Load errors are caught here; if loading fails, Reload is not reached and the
            // properties keep their previous values.
            using (TraceScope scope = SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "Reset"))
            {
                // Make sure we re-seed to get any out-of-band changes
                try
                {
                    // Load policy file
                    Reload(PolicyStore.Load(Serialize.PolicyFileName));
                }
                catch (Exception ex)
                {
                    // If PolicyStore.Load succeeds but parsing inside Reload throws, Clear has
                    // already run, so every mapped property is left null.
                    scope.error(ex.Message);
                }
            }
        }

        /// <summary>
        /// Apply.
        /// </summary>
        [ManagementCommit]
        public void Apply()
        {
            using (SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "Apply"))
            {
                // Commits through WMI are refused unless the base class's IsI1Allowed is true.
                if (!IsI1Allowed)
                {
                    throw new UnauthorizedAccessException();
                }

                // Unlike put and exec, this writes the current in-memory values without reseeding
                // from the file first.
                DoApply();
            }
        }
        #endregion // Control Object Methods

        #region Siam Methods

        /// <summary>
        /// Can be null if no live instance exists; the static entry points then fail inside their
        /// try blocks and report a return code.
        /// </summary>
        private static CM_AuthenticationPolicies Instance { get { return _singleton.Target as CM_AuthenticationPolicies; } }

        /// <summary>
        /// The handlers are instance methods of this object, but their bodies act on Instance.
        /// </summary>
        private void Subscribe()
        {
            using (SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "Subscribe"))
            {
                // Each += adds a new delegate even if one is already attached, which is why every
                // Subscribe is paired with an Unsubscribe in a finally block.
                SiamSingletonService.OnGetMethodCalled += OnGet;
                SiamSingletonService.OnPutMethodCalled += OnPut;
                SiamSingletonService.OnExecMethodCalled += OnExec;

                SiamSingletonService.OnEnterManagedMode += OnManage;
                SiamSingletonService.OnExitManagedMode += OnUnmanage;
            }
        }

        private void Unsubscribe()
        {
            using (SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "Unsubscribe"))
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
            using (TraceScope scope = SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "OnGet"))
            {
                // Logs this object's hash next to Instance's so a mismatch between the subscribed
                // object and the live singleton shows up in the trace.
                scope.verbose(String.Format("this: {0}; Instance: {1}", GetHashCode().ToString(), Instance.GetHashCode().ToString()));

                // Each request item is cast to SiamGet and processed in order, producing one
                // response per item in the same order; an item of another type makes Cast throw.
                args.Response = new SiamGetResponse
                {
                    responses = (args == null ? null :
                        args.Request.Cast<SiamGet>()
                                    .Select(Instance.ProcessGet)
                                    .ToList())
                };
            }
        }

        private void OnPut(object sender, SiamPutMethodEventArgs args)
        {
            using (SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "OnPut"))
            {
                // Put items only change in-memory properties here; the surrounding put task
                // persists them afterwards through DoApply.
                args.Response = new SiamPutResponse
                {
                    responses = (args == null ? null :
                        args.Request.Cast<SiamPut>()
                                   .Select(Instance.ProcessPut)
                                   .ToList())
                };
            }
        }

        private void OnExec(object sender, SiamExecMethodEventArgs args)
        {
            using (SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "OnExec"))
            {
                // Each exec item yields one method response, in request order, from ProcessExec.
                args.Response = new SiamExecResponse
                {
                    responses = (args == null ? null :
                        args.Request.Cast<SiamExec>()
                                    .Select(Instance.ProcessExec)
                                    .ToList())
                };
            }
        }

        /// <summary>
        /// Managed-mode directives are applied as puts to the in-memory properties only; nothing
        /// here calls DoApply, so the file is not rewritten.
        /// </summary>
        private void OnManage(object sender, SiamToggleManagedModeArgs args)
        {
            using (SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "OnManage"))
            {
                // A null argument object or a null policy list is logged as having no directives
                // and ignored.
                if (args?.Policy == null)
                {
                    SiamSingletonService.logger.information("No directives");
                    return;
                }

                List<SiamPut> puts = args.Policy.Cast<SiamPut>().ToList();
                SiamSingletonService.logger.verbose(String.Format("{0} 'put' directives found", puts.Count));

                // The per-item responses are only counted for the log; items that fail with
                // NoSuchName or BadValue are not reported further.
                List<SiamPutItemResponse> responses = puts
                                                        .Select(Instance.ProcessPut)
                                                        .ToList();
                SiamSingletonService.logger.verbose(String.Format("{0} 'put' directives processed", responses.Count));
            }
        }

        private void OnUnmanage(object sender, SiamToggleManagedModeArgs args)
        {
            using (SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "OnUnmanage"))
            {
                // Nulls every mapped property before the file is removed, so the instance holds
                // nothing while the file and local policies are cleared.
                Clear();

                // Get rid of the working policy file, but policies selections remain in effect
                PolicyStore.Delete(PolicyFile);

                // WMI ent. class, atomic version
                PolicyStore.ClearLocalPolicies(null, new[] { "Applications\\{5ED04F3F-AC3E-4BE0-A157-782B204E2B8C}" });

                // Make sure we re-seed to capture the any PPM changes
                Reset();
            }
        }
        #endregion // Siam Methods

        #region Policy Support Methods

        /// <summary>
        /// Loads the stored policy object, overwrites the fields that share a map name with the
        /// current property values, rebuilds its entry list from all mapped properties, then saves
        /// and reloads.
        /// </summary>
        private void DoApply()
        {
            using (TraceScope scope = SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "DoApply"))
            {
                try
                {
                    // Pairs each mapped property (Value) with its mapping attribute (Map), which
                    // supplies the map name and the string-to-entry conversions.
                    IEnumerable<MappedProperty> mappedProperties = GetPolicyProperties().Map();

                    // Open policy file
                    var policies = load(Serialize.PolicyFileName);

                    // Update
                    if (policies != null)
                    {
                        // Example: if the serialized object has a property named RecoveryPolicy,
                        // it receives ToInternal of this instance's RecoveryPolicy string;
                        // properties with no matching map name are left as loaded.
                        PropertyInfo[] properties = policies.GetType().GetProperties();
                        foreach (PropertyInfo dataProp in properties)
                        {
                            MappedProperty prop = mappedProperties.FirstOrDefault(p => p.Map.Name.Equals(dataProp.Name));
                            if (prop != null)
                            {
                                string data = prop.Value.GetValue(this) as string;

                                // ToInternal receives the CLR property name and the current
                                // string, which may be null.
                                dataProp.SetValue(policies, prop.Map.ToInternal(prop.Value.Name, data));

                                scope.verbose(prop.Value.Name + " : " + (data ?? "<null>"));
                            }
                        }

                        // The entry list is rebuilt from scratch rather than merged, so entries
                        // held in the file but not produced from a mapped property are dropped, as
                        // are any for which ToInternal returns null.
                        policies.Policy = mappedProperties
                                            .Where(p => p.Value.Name != null)
                                            .Select(p => p.Map.ToInternal(p.Value.Name, p.Value.GetValue(this) as string))
                                            .Where(i => i != null)
                                            .ToArray();
                    }

                    // Validate
                    Validate();

                    // Write
                    string xmlDocument = Serialize.ToXml(policies);
                    // The file is saved before Reload so the properties end up holding the values
                    // as read back through ToExternal, not the raw strings that were set.
                    PolicyStore.Save(Serialize.PolicyFileName, xmlDocument);
                    Reload(xmlDocument);
                }
                catch (Exception ex)
                {
                    scope.error(ex.Message);
                    // Rethrows after logging so put and exec can turn the failure into an HResult
                    // and a WMI commit through Apply fails too.
                    throw;
                }
            }
        }

        /// <summary>
        /// Clears only the properties found by GetPolicyProperties; PolicyFile and other unmapped
        /// members are untouched.
        /// </summary>
        internal void Clear()
        {
            using (SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "Clear"))
            {
                foreach (MappedProperty prop in GetPolicyProperties().Map())
                {
                    prop.Value.SetValue(this, null);
                }
            }
        }

        /// <summary>
        /// Clear runs first so properties with no entry in the new data end up null instead of
        /// keeping earlier values.
        /// </summary>
        internal void Reload(String xmlPolicyData)
        {
            using (TraceScope scope = SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "Reload"))
            {
                Clear();

                // Empty or whitespace data leaves every mapped property null.
                if (String.IsNullOrWhiteSpace(xmlPolicyData))
                {
                    scope.verbose("No data");
                    return;
                }

                AuthenticationPolicies policies = Serialize.FromXml(xmlPolicyData);
                IEnumerable<MappedProperty> mappedProperties = GetPolicyProperties().Map();

                foreach (PolicyType policy in policies.Policies)
                {
                    // N.B. Policy maps match name, fallback id - integration testing only, use name.
                    MappedProperty prop = mappedProperties.FirstOrDefault(
                        p => p.Map.Name.Equals(policy.Name) || p.Map.Name.Equals(policy.Id));
                    // Entries matching no map name or id are ignored; if several maps matched,
                    // FirstOrDefault takes the first in reflection order.
                    if (prop != null)
                    {
                        // ToExternal turns the stored entry back into the property's string form.
                        prop.Value.SetValue(this, prop.Map.ToExternal(policy));
                    }
                }
            }
        }

        private void Validate()
        {
        }

        /// <summary>
        /// Create a get response structure.
        /// </summary>
        /// <param name="get"></param>
        /// <returns></returns>
        private SiamGetItemResponse ProcessGet(SiamGet get)
        {
            // Matches on the CLR property name, exact and case-sensitive; a get for
            // NaggingPeriodReminderAdmin succeeds, while one for
            // LogonPolicyAdminNaggingPeriodReminder returns NoSuchName.
            using (TraceScope scope = SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "ProcessGet"))
            {
                try
                {
                    MappedProperty mapped = GetPolicyProperties()
                                        .Where(p => p.Name.Equals(get.Name))
                                        .Map()
                                        .FirstOrDefault();

                    if (mapped != null)
                    {
                        // Value is null when the property is unset, yet the response still reports
                        // Ok.
                        return new SiamGetItemResponse()
                        {
                            Name = get.Name,
                            Value = mapped.Value.GetValue(this) as string,
                            InterpretAs = mapped.Map.ExternalType,
                            Code = (int)ItemDispositionCode.Ok,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.Ok]
                        };
                    }

                    return get.RespondWith(ItemDispositionCode.NoSuchName);
                }
                catch (Exception ex)
                {
                    scope.warn(ex.Message);
                    // Any exception while matching or reading is reported to the caller as
                    // BadValue rather than thrown.
                    return get.RespondWith(ItemDispositionCode.BadValue);
                }
            }
        }

        /// <summary>
        /// Create a put response structure.
        /// </summary>
        /// <param name="put"></param>
        /// <returns></returns>
        private SiamPutItemResponse ProcessPut(SiamPut put)
        {
            // Looks the property up by CLR name, as ProcessGet does.
            using (TraceScope scope = SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "ProcessPut"))
            {
                try
                {
                    MappedProperty mapped = GetPolicyProperties()
                                        .Where(p => p.Name.Equals(put.Name))
                                        .Map()
                                        .FirstOrDefault();

                    if (mapped != null)
                    {
                        // Whitespace or empty values become null, and the value goes through
                        // ToInternal and then ToExternal, so the property stores the normalized
                        // string form.
                        PolicyType policy = mapped.Map.ToInternal(
                            mapped.Value.Name,
                            !String.IsNullOrWhiteSpace(put.Value) ? put.Value : null
                            );

                        // Assignment happens only after both conversions succeed, so a value that
                        // makes either conversion throw leaves the property unchanged and yields
                        // BadValue below.
                        mapped.Value.SetValue(this, mapped.Map.ToExternal(policy));

                        return new SiamPutItemResponse()
                        {
                            Name = put.Name,
                            InterpretAs = mapped.Map.ExternalType,
                            Code = (int)ItemDispositionCode.Ok,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.Ok]
                        };
                    }

                    return put.RespondWith(ItemDispositionCode.NoSuchName);
                }
                catch (Exception ex)
                {
                    scope.warn(ex.Message);
                    return put.RespondWith(ItemDispositionCode.BadValue);
                }
            }
        }

        private SiamExecResponseMethodItem ProcessExec(SiamExec call)
        {
            using (SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "ProcessExec"))
            {
                // The method name is compared exactly; any name other than Delete returns
                // NoSuchName.
                switch (call.Method)
                {
                    case _Delete:
                        return OnDelete(call);
                    default:
                        return call.RespondWith(ItemDispositionCode.NoSuchName);
                }
            }
        }

        /// <summary>
        /// Nulls the properties whose names appear as parameter values; the change stays in memory
        /// until exec runs DoApply.
        /// </summary>
        private SiamExecResponseMethodItem OnDelete(SiamExec call)
        {
            using (SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "OnDelete"))
            {
                // A missing parameter list is BadValue, while an empty one is a successful no-op.
                if (call.Parameters == null)
                {
                    return call.RespondWith(ItemDispositionCode.BadValue);
                }

                if (!call.Parameters.Any())
                {
                    return call.RespondWith(ItemDispositionCode.Ok);
                }

                // Joins on the parameter's Value, not its key; a parameter whose value is
                // RecoveryPolicy clears that property. The query is deferred and is enumerated
                // twice, by Any and by foreach.
                IEnumerable<PropertyInfo> properties = (from prop in GetPolicyProperties()
                                                        join param in call.Parameters
                                                            on prop.Name equals param.Value
                                                        select prop);
                // NoSuchName is returned only when no parameter matches; if at least one matches,
                // unmatched parameters are ignored and the result is Ok.
                if (!properties.Any())
                {
                    return call.RespondWith(ItemDispositionCode.NoSuchName);
                }

                foreach (PropertyInfo prop in properties)
                {
                    // Duplicate parameter values produce duplicate join rows, which only set the
                    // same property to null again.
                    prop.SetValue(this, null);
                }

                return call.RespondWith(ItemDispositionCode.Ok);
            }
        }
        #endregion // Policy Support Methods

        #region Support

        private IEnumerable<PropertyInfo> GetPolicyProperties()
        {
            // Collects public instance properties, including those of derived types, that carry
            // MapAttribute or an attribute deriving from it; every mapping step in this class
            // depends on this set.
            return this.GetType()
                    .GetProperties()
                    .Where(p => Attribute.IsDefined(p, typeof(MapAttribute)));
        }

        /// <summary>
        /// Returns null instead of throwing when the file cannot be read or parsed, and DoApply
        /// then skips updating the policy object.
        /// </summary>
        private static AuthenticationPolicies load(string name)
        {
            using (TraceScope scope = SiamSingletonService.logger.scope<CM_AuthenticationPolicies>(LogLevel.Life, "load"))
            {
                try
                {
                    return Serialize.FromXml(PolicyStore.Load(name));
                }
                catch (Exception ex)
                {
                    scope.error(ex.Message);
                    return null;
                }
            }
        }
        #endregion // Support
    }
}
