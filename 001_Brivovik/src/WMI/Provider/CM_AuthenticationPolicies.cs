/*
 * Exposes authentication policy settings to WMI as a singleton whose string properties mirror
 * entries in a stored policy XML file. Properties that carry a map attribute form the managed set:
 * Reload fills them from the file, and DoApply writes them back, saves the file and reloads it.
 * The static get, put and exec tasks reset the latest bound instance from the file and hand the
 * request to SiamSingletonService; put and exec then persist the result with DoApply. The
 * constructor subscribes to the service's events, which send each request item to ProcessGet,
 * ProcessPut or ProcessExec and apply or clear policy on entering or leaving managed mode. The
 * static fields _this and _handlersAdded are shared by all instances, so an instance must be bound
 * before any task or event runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management.Instrumentation;
using System.Reflection;
using System.Security.AccessControl;
using Brivovik.Common;
using Brivovik.WMI.Provider.Policies.Authentication;
using com.hp.siam;
using com.hp.siam.attributes;
using com.hp.siam.models;
using NorteNor.Management.Policies.Schemas.v2;

namespace Brivovik.WMI.Provider
{
    [SiamProvider(CorrelationID = "35AE93C9-D76D-4884-838F-DFB993EB8021",  // Don't change 
            ID = "cm-authentication-policies-provider",                    // Must be unique across SIAM
            Description = "Brivovik Authentication Policies Provider",
            Publisher = "Brivovik Inc",
            Version = "4.0.0",
            SupportsRollback = true)]
    [ManagementEntity(Name = "CM_AuthenticationPolicies", Singleton = true)]
    [ManagementQualifier("Description", Value = "Brivovik Authentication Policies provider")]
    public class CM_AuthenticationPolicies 
        : CM_PolicyProviderBase
        , ICM_AuthenticationPolicy
    {
        /// <summary>
        /// The instance that the event handlers and the static tasks act on, replaced by each bind.
        /// It is assigned only after the handlers are registered, so it is null until the first
        /// constructor finishes. A task that runs before then hits a NullReferenceException, which
        /// its catch turns into that exception's HResult.
        /// </summary>
        static CM_AuthenticationPolicies _this;

        /// <summary>
        /// Static, so the subscription happens once across all instances rather than once per bind.
        /// Without it, each bind would add another set of handlers, and every request item would be
        /// processed once per set.
        /// </summary>
        static bool _handlersAdded;

        #region File Names

        /// <summary>
        /// Keys handed to the map attributes on the properties below. Reload and DoApply compare
        /// each mapping's Name with the stored policy entries and data members, so these keys must
        /// agree with the policy file.
        /// </summary>
        private const string _LogonPolicyAdmin = "LogonPolicyAdmin";
        private const string _LogonPolicyUser = "LogonPolicyUser";
        private const string _RuntimePolicyAdmin = "RuntimePolicyAdmin";
        private const string _RuntimePolicyUser = "RuntimePolicyUser";
        private const string _RecoveryPolicy = "RecoveryPolicy";

        private const string _NaggingPeriodExpiresAdmin = "LogonPolicyAdminNaggingPeriodExpires";
        private const string _NaggingPeriodReminderAdmin = "LogonPolicyAdminNaggingPeriodReminder";

        private const string _NaggingPeriodExpiresUser = "LogonPolicyUserNaggingPeriodExpires";
        private const string _NaggingPeriodReminderUser = "LogonPolicyUserNaggingPeriodReminder";

        #endregion

        #region Method Names

        /// <summary>
        /// The only method name that ProcessExec handles; the switch compares it case-sensitively.
        /// </summary>
        private const string _Delete = "Delete";

        #endregion

        [ManagementBind]
        public CM_AuthenticationPolicies()
        {
            // Passing methodName "" gives the tag "CM_AuthenticationPolicies." instead of the
            // member name the compiler would supply for a constructor. Reset runs on every bind,
            // so each new instance starts from the stored file.
            using (var trace = logger.scope<CM_AuthenticationPolicies>(methodName: ""))
            {
                Reset();

                // These handlers are added once, on the first bind, and reach the latest instance
                // through _this.
                if (!_handlersAdded)
                {
                    _handlersAdded = true;
                SiamSingletonService.OnGetMethodCalled += (sender, args) =>
                {
                    // trace belongs to the first bind's scope, which has already ended by now.
                    // TraceScope keeps only its tag and level, so these lines still log under that
                    // tag.
                    trace.verbose("OnGet");

                    // Each request item is cast to SiamGet and answered in request order. The cast
                    // throws InvalidCastException for an item of another type, and ToList runs all
                    // the lookups before the response is set.
                    args.Response = new SiamGetResponse
                    {
                        responses = args.Request
                            .Cast<SiamGet>()
                            .Select(_this.ProcessGet)
                            .ToList()
                    };
                };

                SiamSingletonService.OnPutMethodCalled += (sender, args) =>
                {
                    trace.verbose("OnPut");
                    // Puts in this handler only change _this's properties in memory; nothing here
                    // writes the file.
                    args.Response = new SiamPutResponse
                    {
                        responses = args?.Request.Cast<SiamPut>().Select(_this.ProcessPut).ToList()
                    };
                };

                SiamSingletonService.OnExecMethodCalled += (sender, args) =>
                {
                    trace.verbose("OnExec");
                    // Like the put handler, this only changes properties in memory.
                    args.Response = new SiamExecResponse
                    {
                        responses = args?.Request.Cast<SiamExec>().Select(_this.ProcessExec).ToList()
                    };
                };

                SiamSingletonService.OnEnterManagedMode += (sender, args) =>
                {
                    trace.verbose("OnEnterManagedMode");

                    if (args != null)
                    {
                        // Count() forces the lazy Select to run; without it no put would ever
                        // execute. DoApply then writes the values to disk.
                        args.Policy.Cast<SiamPut>().Select(_this.ProcessPut).Count();
                        _this.DoApply();
                    }
                };

                SiamSingletonService.OnExitManagedMode += (sender, args) =>
                {
                    trace.verbose("OnExitManagedMode");

                    // The properties are nulled first, then the policy file is deleted and the
                    // local policies under the Applications key given here are cleared. Reset runs
                    // last, so it reloads whatever the store returns once the file is gone.
                    _this.Clear();

                    PolicyStore.Delete( _this.PolicyFile );

                    PolicyStore.ClearLocalPolicies( null, "Applications\\{5ED04F3F-AC3E-4BE0-A157-782B204E2B8C}" );

                    _this.Reset();
                };
                }

                _this = this;
            }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Policy data path")]
        public string PolicyFile
        {
            get
            {
                // Read-only for WMI. This is the path PolicyStore builds from
                // Serialize.PolicyFileName, the same name every load and save in this class uses.
                return PolicyStore.PolicyFilePath( Serialize.PolicyFileName );
            }
        }

        /// <summary>
        /// Returns a SiamResult code on success, or the exception's HResult on failure. The new
        /// modifier hides the base class's static get.
        /// </summary>
        [ManagementTask]
        public new static int get(string xmlDocument, out string xmlResponse)
        {
            using (var trace = logger.scope<CM_AuthenticationPolicies>(methodName: "get"))
            {
                trace.verbose(xmlDocument ?? "<null request>");
                xmlResponse = null;

                // A null, empty or whitespace request is rejected before any state is touched.
                if (string.IsNullOrWhiteSpace(xmlDocument))
                {
                    trace.warn("Empty request");
                    return (int) SiamResult.InvalidParameters;
                }

                try
                {
                    // The stored data is reloaded; a corrupt file throws here and fails the
                    // request before the SIAM lookup.
                    _this.Reload( PolicyStore.Load( Serialize.PolicyFileName ) );
                    return SiamSingletonService.getImpl(xmlDocument, out xmlResponse);
                }
                catch (Exception ex)
                {
                    trace.error(ex.Message);
                    return ex.HResult;
                }
            }
        }
        [ManagementTask]
        public new static int put(string xmlDocument, out string xmlResponse)
        {
            using (var trace = logger.scope<CM_AuthenticationPolicies>(LogLevel.info, methodName: "put"))
            {
                trace.verbose(xmlDocument ?? "<null request>");
                xmlResponse = null;

                if (string.IsNullOrWhiteSpace(xmlDocument))
                {
                    trace.warn("Empty request");
                    return (int)SiamResult.InvalidParameters;
                }

                try
                {
                    // 
                    // this call to Reset is necessary to flush out or update any foreign properties  
                    // (ie-related policy data modified externally, such as in the registry)
                    //
                    // NOTE : properties in the current policy tree that do not appear in the incoming 
                    //        policy data will be cleared
                    //

                    _this.Reset();

                    // resultdex is putImpl's code and is returned only when DoApply succeeds. If
                    // DoApply throws, the method returns that exception's HResult while
                    // xmlResponse keeps whatever putImpl produced, so a caller can see item
                    // successes alongside a failed save.
                    var resultdex = SiamSingletonService.putImpl(xmlDocument, out xmlResponse);

                    _this.DoApply(); // writes policy data to disk

                    return resultdex;
                }
                catch (Exception ex)
                {
                    trace.error(ex.Message);
                    return ex.HResult;
                }
            }
        }
        [ManagementTask]
        public new static int exec(string xmlDocument, out string xmlResponse)
        {
            using (var trace = logger.scope<CM_AuthenticationPolicies>(LogLevel.info, methodName: "exec"))
            {
                trace.verbose(xmlDocument ?? "<null request>");
                xmlResponse = null;

                if (string.IsNullOrWhiteSpace(xmlDocument))
                {
                    trace.warn("Empty request");
                    return (int)SiamResult.InvalidParameters;
                }

                try
                {
                    // 
                    // this call to Reset is necessary to flush out or update any foreign properties  
                    // (ie-related policy data modified externally, such as in the registry)
                    //

                    _this.Reset();

                    // Follows the same sequence as put: reset, process, then persist. A Delete
                    // only nulls properties, and DoApply below is what carries those nulls into
                    // the file.
                    var resultdex = SiamSingletonService.execImpl(xmlDocument, out xmlResponse);

                    _this.DoApply();

                    return resultdex;
                }
                catch (Exception ex)
                {
                    trace.error(ex.Message);
                    return ex.HResult;
                }
            }
        }
        
        /// <summary>
        /// Each value is held as a string. Its map attribute's ToInternal and ToExternal convert
        /// between this text and the stored policy form.
        /// </summary>
        [ManagementConfiguration, MapAuthRule(_LogonPolicyAdmin)] // actual rule value 
        public string LogonPolicyAdmin { get; set; }

        [ManagementConfiguration, MapAuthRule(_LogonPolicyUser)] // actual rule value 
        public string LogonPolicyUser { get; set; }

        [ManagementConfiguration, MapAuthRule(_RuntimePolicyAdmin)] // actual rule values 
        public string RuntimePolicyAdmin { get; set; }

        [ManagementConfiguration, MapAuthRule(_RuntimePolicyUser)] // actual rule values 
        public string RuntimePolicyUser { get; set; }

        [ManagementConfiguration, MapAuthRule(_RecoveryPolicy)] // actual rule value 
        public string RecoveryPolicy { get; set; }

        /// <summary>
        /// These use MapRegUInt, and the expiry properties below use MapRegDate, rather than
        /// MapAuthRule, so their text goes through those mappings' conversions.
        /// </summary>
        [ManagementConfiguration, MapRegUInt(_NaggingPeriodReminderAdmin)]
        public string NaggingPeriodReminderAdmin { get; set; }

        [ManagementConfiguration, MapRegUInt(_NaggingPeriodReminderUser)]
        public string NaggingPeriodReminderUser { get; set; }

        [ManagementConfiguration, MapRegDate(_NaggingPeriodExpiresAdmin)]
        public string NaggingPeriodExpiresAdmin { get; set; }

        [ManagementConfiguration, MapRegDate(_NaggingPeriodExpiresUser)]
        public string NaggingPeriodExpiresUser { get; set; }

        /// <summary>
        /// Clears current estate and reloads data from policy file
        /// </summary>
        [ManagementTask]
        public void Reset()
        {
            // Also exposed as a WMI task. put, exec and the managed-mode exit handler call it
            // directly, so their processing starts from the stored file.
            using (var trace = logger.scope<CM_AuthenticationPolicies>(methodName: "Reset"))
            {
                try
                {
                    // A load or parse failure is only logged; a file that does not parse leaves
                    // every property null, because Reload clears them first.
                    this.Reload( PolicyStore.Load( Serialize.PolicyFileName ) );
                }
                catch (Exception ex)
                {
                    trace.error(ex.Message);
                }
            }
        }

        [ManagementCommit]
        public void Apply()
        {
            using (var trace = logger.scope<CM_AuthenticationPolicies>(methodName: "Apply"))
            {
                // IsI1Allowed comes from the base class. put, exec and OnEnterManagedMode call
                // DoApply directly and so do not go through this check.
                if (!IsI1Allowed)
                {
                    throw new UnauthorizedAccessException();
                }

                DoApply();
            }
        }

        /// <summary>
        /// Persists the in-memory properties. It sets matching data members of the loaded
        /// AuthenticationPolicies, rebuilds the Policy array from every mapped property, saves the
        /// result, and re-reads the saved XML so the properties hold what the mappings accepted.
        /// Any failure is logged and rethrown to the caller.
        /// </summary>
        private void DoApply( )
        {
            using (var trace = logger.scope<CM_AuthenticationPolicies>( methodName: "DoApply" ))
            {
                try
                {
                    // create a collection of data members to process
                    var estate = GetPolicyProperties( ).Map( );
                    
                    // load the data so we can tinker with it
                    var policies = load( Serialize.PolicyFileName );
                    // When the file cannot be loaded, policies is null and Serialize.ToXml is
                    // given null; Save refuses it, so the file is kept and the failure rethrown.
                    if (policies != null)
                    {
                        // extract each property, formalize a policy type and get 'er done
                        var props = policies.GetType( ).GetProperties( );
                        // After this loop the Policy array is replaced wholesale from the mapped
                        // properties, so any stored entry that no mapped property produces is
                        // dropped on save.
                        foreach (var dataProp in props)
                        {
                            // A data member is set only when some mapping's Name equals the
                            // member's name exactly. Members without such a mapping keep the
                            // values loaded from the file.
                            var estateProp = estate.FirstOrDefault( p => p.Map.Name.Equals( dataProp.Name ) );
                            if (estateProp != null)
                            {
                                // as string yields null for a non-string property. Every mapped
                                // property here is a string, so the value passes through, and it
                                // is null when unset.
                                var value = estateProp.Value.GetValue( this ) as string;
                                dataProp.SetValue( policies, estateProp.Map.ToInternal( estateProp.Value.Name, value ) );

                                trace.verbose( estateProp.Value.Name + " : " + ( value??"<null>" ) );
                            }
                        }

                        //
                        // NOTE: Some policies (ie-AuthenticationPolicyIDCheck) require masks and configurations. 
                        //       In those cases, one of potentially many estate attributes represents the result of 
                        //       evaluating all attributes. In these cases, Map.ToInternal may return a default empty 
                        //       policy type and thus must be filtered before applying to the policy data.
                        //


                        policies.Policy = estate
                            .Where( p => p.Value.Name != null )
                            .Select( p => p.Map.ToInternal( p.Value.Name, p.Value.GetValue( this ) as string ) )
                            .Where( i => i != null )
                            .ToArray( );
                    }

                    Validate( );

                    // The modified object is serialized and saved, and the saved text is then
                    // passed to Reload. Reload clears every property first and refills it from
                    // this XML, so the properties end up matching the file.
                    var xml = Serialize.ToXml(policies);
                    PolicyStore.Save(Serialize.PolicyFileName, xml);
                    Reload(xml);
                }
                catch (Exception ex)
                {
                    trace.error(ex.Message);
                    throw;
                }
            }
        }

        internal void Clear()
        {
            using (var trace = logger.scope<CM_AuthenticationPolicies>())
            {
                // Nulls every mapped property; unmapped members are left untouched.
                foreach (var policy in GetPolicyProperties().Map())
                {
                    policy.Value.SetValue(this, null);
                }
            }
        }

        /// <summary>
        /// Loads object properties from policy data
        /// </summary>
        internal void Reload(string xmlPolicyData)
        {
            using (var trace = logger.scope<CM_AuthenticationPolicies>(methodName: "Reload"))
            {
                Clear();

                //
                // NOTE: Mapped properties that are not contained in policy data will be null 
                //

                if (string.IsNullOrWhiteSpace(xmlPolicyData))
                {
                    trace.verbose("No data");
                    return;
                }

                // A parse failure propagates to the caller here, and get turns it into a failed
                // request.
                var authenticationPolicies = Serialize.FromXml(xmlPolicyData);
                var properties = GetPolicyProperties().Map();
                
                foreach (var policy in authenticationPolicies.Policies)
                {
                    // A policy matches a mapping by Name or by Id, and policies that match no
                    // mapping are ignored. When two stored policies match the same mapping, the
                    // later one's value is kept, because each match overwrites the property.
                    var target = properties.FirstOrDefault(p => p.Map.Name.Equals(policy.Name)||p.Map.Name.Equals(policy.Id));
                    if (target != null)
                    {
                        target.Value.SetValue(this, target.Map.ToExternal(policy));
                    }
                }
            }
        }

        private void Validate()
        {
        }

        /// <summary>
        /// Strongly typed processing of i1,i2 accessors(AKA GET)
        /// </summary>
        /// <param name="get"></param>
        /// <returns></returns>
        private SiamGetItemResponse ProcessGet(SiamGet get)
        {
            using (var trace = logger.scope<CM_AuthenticationPolicies>(LogLevel.debug, methodName: "ProcessGet"))
            {
                try
                {
                    // The lookup uses the C# property name, compared exactly: a get named
                    // "LogonPolicyAdmin" reads the LogonPolicyAdmin property. The mapping only
                    // supplies the type reported in InterpretAs, and an unset property returns a
                    // null Value.
                    var found = GetPolicyProperties()
                        .Where( p =>p.Name.Equals(get.Name) )
                        .Map( )
                        .FirstOrDefault( );

                    if (found != null)
                    {
                        return new SiamGetItemResponse
                        {
                            Name = get.Name,
                            Value = found.Value.GetValue(this) as string,
                            InterpretAs = found.Map.ExternalType,
                            Code = (int)ItemDispositionCode.Success,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.Success]
                        };
                    }

                    // A name that is not a mapped property answers UnSupported. Any exception
                    // while reading answers InvalidFormat for that item instead of failing the
                    // whole request.
                    return get.RespondWith(ItemDispositionCode.UnSupported);
                }
                catch (Exception ex)
                {
                    trace.warn(ex.Message);
                    return get.RespondWith(ItemDispositionCode.InvalidFormat);
                }
            }
        }
        /// <summary>
        /// Strongly typed processing of i1 modification(AKA PUT)
        /// </summary>
        /// <param name="put"></param>
        /// <returns></returns>
        private SiamPutItemResponse ProcessPut(SiamPut put)
        {
            using (var trace = logger.scope<CM_AuthenticationPolicies>(LogLevel.debug, methodName: "ProcessPut"))
            {
                try
                {
                    var found = GetPolicyProperties()
                        .Where( p =>p.Name.Equals(put.Name) )
                        .Map( )
                        .FirstOrDefault( );

                    if (found != null)
                    {
                        // A whitespace value becomes null before conversion. Passing the value
                        // through ToInternal and back through ToExternal stores the mapping's
                        // normalised text rather than the raw input. If either conversion throws,
                        // the property is left unchanged and the item answers InvalidFormat.
                        var policy = found.Map.ToInternal( found.Value.Name,
                                                           !string.IsNullOrWhiteSpace( put.Value ) ? put.Value : null);

                        found.Value.SetValue(this, found.Map.ToExternal(policy) );
                        
                        return new SiamPutItemResponse
                        {
                            Name = put.Name,
                            InterpretAs = found.Map.ExternalType,
                            Code = (int) ItemDispositionCode.Success,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.Success]
                        };
                    }

                    return put.RespondWith(ItemDispositionCode.UnSupported);
                }
                catch (Exception ex)
                {
                    trace.warn(ex.Message);
                    return put.RespondWith(ItemDispositionCode.InvalidFormat);
                }
            }
        }
        /// <summary>
        /// Process method calls
        /// </summary>
        /// <param name="call"></param>
        /// <returns></returns>
        private SiamExecResponseMethodItem ProcessExec( SiamExec call)
        {
            using (var trace = logger.scope<CM_AuthenticationPolicies>(LogLevel.debug, methodName: "ProcessExec"))
            {
                // Only Delete is handled; any other method answers UnSupported.
                switch (call.Method)
                {
                    case _Delete: 
                        return OnDelete(call);
                }

                return call.RespondWith(ItemDispositionCode.UnSupported);
            }
        }
        /// <summary>
        /// Return properties to pre-installed state
        /// </summary>
        /// <param name="call"></param>
        /// <returns></returns>
        private SiamExecResponseMethodItem OnDelete(SiamExec call)
        {
            using (var trace = logger.scope<CM_AuthenticationPolicies>())
            {
                // Null parameters count as a malformed call, whereas an empty list is a successful
                // call that changes nothing.
                if (call.Parameters == null)
                {
                    return call.RespondWith(ItemDispositionCode.InvalidFormat);
                }

                if (!call.Parameters.Any())
                {
                    return call.RespondWith(ItemDispositionCode.Success);
                }

                // Parameters are matched on their Value, not their name, against mapped property
                // names. Example: the values "LogonPolicyUser" and "Foo" select only
                // LogonPolicyUser, "Foo" is ignored, and the call still succeeds. The call answers
                // UnSupported only when no value matches.
                var props = GetPolicyProperties()
                    .Join(call.Parameters, prop => prop.Name, param => param.Value, (prop, param) => prop)
                    .ToArray( );

                if (!props.Any( ))
                {
                    return call.RespondWith(ItemDispositionCode.UnSupported);
                }

                // The nulling happens in memory only; the exec task's DoApply is what persists it.
                foreach (var property in props)
                {
                    property.SetValue(this, null);
                }

                return call.RespondWith(ItemDispositionCode.Success);
            }
        }

        /// <summary>
        /// Getter for all properties that represented managed attributes
        /// </summary>
        /// <returns></returns>
        private IEnumerable<PropertyInfo> GetPolicyProperties()
        {
            // Returns public instance properties that carry a MapAttribute or an attribute derived
            // from it, inherited ones included. This set is what Clear, Reload, DoApply and the
            // item handlers treat as managed.
            return GetType().GetProperties().Where(p=>Attribute.IsDefined(p, typeof(MapAttribute), true));
        }


        ///////////////////////////////////////////////////////////////////////////////
        /// Helper(s)
        ///////////////////////////////////////////////////////////////////////////////
        private static AuthenticationPolicies load(string name)
        {
            // Any load or parse failure is logged and returns null, so DoApply skips updating the
            // policy object instead of failing at this point.
            using (var trace = logger.scope<CM_AuthenticationPolicies>())
            {
                try
                {
                    var result = Serialize.FromXml(PolicyStore.Load(name));
                    return result;
                }
                catch (Exception ex)
                {
                    trace.error(ex.Message);
                    return null;
                }
            }
        }
    }
}
