/*
 * Exposes a fixed set of policy settings as a singleton WMI entity and SIAM provider, each setting
 * a string property tied by a mapping attribute to a group and name in a stored policy file. The
 * static get, put and exec tasks find the live instance through a weak reference and attach its
 * handlers to SiamSingletonService events for the length of one call. Each request item is then
 * routed to ProcessGet, ProcessPut or ProcessExec. Reads reload the properties from the file
 * first. Writes reload, let the directives change the properties in memory, then DoApply merges
 * the properties back into the file and reloads from what was saved. Entering managed mode applies
 * put directives, and leaving it clears the properties, the local policies and the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management.Instrumentation;
using com.hp.siam;
using com.hp.siam.attributes;
using com.hp.siam.models;
using Brivovik.Common;
using Brivovik.WMI.Provider.Policies.WgClient;

namespace Brivovik.WMI.Provider
{
	/// <summary>
	/// WMI sees one instance of this entity; the static tasks do not get it from WMI binding but
	/// read it through _singleton, which the constructor fills.
	/// </summary>
	[System.Management.Instrumentation.ManagementEntity(Name = "CM_Policies", Singleton = true)]
	[System.Management.Instrumentation.ManagementQualifier("Description", Value = "Brivovik Policies provider")]
	[SiamProvider(
		CorrelationID = "5C4E0BBA-F722-4C73-B4C4-0236A34A91C3",
		Version = "4.0.0",
		ID = "cm-policies-provider",
		Description = "Brivovik Policies Provider",
		Publisher = "Brivovik Inc",
		SupportsRollback = true)]
	public sealed class CM_Policies : CM_PolicyProviderBase, ICM_SpareKeyPolicy, ICM_FingerprintPolicy, ICM_SmartcardPolicy, ICM_Bluetooth, ICM_MultiFactorAuthenticationPolicy, ICM_PasswordBypass
	{
		#region static fields
		/// <summary>
		/// The only method name ProcessExec handles; any other exec method is answered with
		/// PropertyNotFound.
		/// </summary>
		private const string _Delete = "Delete";
		#endregion

		#region ctor/dtor
		[ManagementBind]
		public CM_Policies()
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace, $"ctor ({GetHashCode().ToString()}) {{{CorrelationID}}}"))
			{
				// Makes this the instance the static tasks use; a later construction replaces it,
				// and the weak reference alone does not keep it alive.
				_singleton.Target = this;
				// Fills the properties from the stored policy file; Reset only logs a load
				// failure, so construction does not fail on a bad file.
				this.Reset();
			}
		}

		~CM_Policies()
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace, $"dtor ({GetHashCode().ToString()}) {{{CorrelationID}}}"))
			{
				// Release only opens and closes a trace scope, so finalization changes no state.
				this.Release();
			}
		}

		[ManagementRemove]
		public void Release()
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
			}
		}
		#endregion

		#region SIAM shadows: properties
		[ManagementProbe]
		[ManagementQualifier("Description", Value = "Policy data path")]
		public string PolicyFile { get { return PolicyStore.PolicyFilePath(Serialize.PolicyFileName); } }
		#endregion

		#region SIAM shadows: methods
		[ManagementTask]
		public static int get(String xmlDocument, out String xmlResponse)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				// A null request is logged as a placeholder text rather than passed to the logger
				// as null.
				scope.verbose(xmlDocument ?? "<null request>");
				xmlResponse = null;
				// Instance is null when no instance has been built or it has been collected; the
				// Subscribe call below then throws inside the try and its HResult is returned.
				var instance = Instance;
				try
				{
					// Handlers are attached only for this call and detached in finally, so service
					// events raised outside a request are not handled by this class.
					instance.Subscribe();
					if (string.IsNullOrWhiteSpace(xmlDocument))
					{
						scope.info("Empty request");
						// An empty or whitespace-only request returns 1 and leaves xmlResponse
						// null, without touching the file.
						return 1;
					}
					// Reloads the instance from the stored file before answering. A malformed
					// policy file therefore throws here and its HResult is returned before the
					// request is handled.
					instance.Reload(PolicyStore.Load(Serialize.PolicyFileName));
					// The reply is built by OnGet if the service raises OnGetMethodCalled while
					// handling the request.
					return SiamSingletonService.getImpl(xmlDocument, out xmlResponse);
				}
				catch (Exception e)
				{
					scope.error(e.Message);
					// Any failure, including one from the reload above, is reported as the
					// exception's HResult instead of a service status.
					return e.HResult;
				}
				finally
				{
					instance?.Unsubscribe();
				}
			}
		}

		[ManagementTask]
		public static int put(String xmlDocument, out String xmlResponse)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Progress))
			{
				scope.verbose(xmlDocument ?? "<null request>");
				xmlResponse = null;
				var instance = Instance;
				try
				{
					instance.Subscribe();
					if (string.IsNullOrWhiteSpace(xmlDocument))
					{
						scope.warn("Empty request");
						return 1;
					}
					// Starts from the stored file, so directives apply on top of the saved state
					// instead of on values left in memory from an earlier call.
					Instance.Reset();
					var status = SiamSingletonService.putImpl(xmlDocument, out xmlResponse);
					// Writes the properties changed by the directives to the file; if this throws,
					// the HResult is returned and status is lost.
					Instance.DoApply();
					return status;
				}
				catch (Exception e)
				{
					scope.error(e.Message);
					return e.HResult;
				}
				finally
				{
					instance?.Unsubscribe();
				}
			}
		}

		[ManagementTask]
		public static int exec(String xmlDocument, out String xmlResponse)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Progress))
			{
				scope.verbose(xmlDocument ?? "<null request>");
				xmlResponse = null;
				var instance = Instance;
				try
				{
					instance.Subscribe();
					if (string.IsNullOrWhiteSpace(xmlDocument))
					{
						scope.warn("Empty request");
						return 1;
					}
					// Same order as put: reload, let the service run the directives, then save.
					Instance.Reset();
					var status = SiamSingletonService.execImpl(xmlDocument, out xmlResponse);
					Instance.DoApply();
					return status;
				}
				catch (Exception e)
				{
					scope.error(e.Message);
					return e.HResult;
				}
				finally
				{
					instance?.Unsubscribe();
				}
			}
		}
		#endregion

		#region CM shadows: ICM_MultiFactorAuthenticationPolicy
		internal const string _MFAPreBootLogonEnabled = "BIOS";
		/// <summary>
		/// Each setting is held as a string whatever its stored type; GetPolicyProperties finds it
		/// by its mapping attribute, and get, put and Delete address it by the property name, not
		/// by this constant.
		/// </summary>
		[ManagementConfiguration]
		[MapBoolean(_MFAPreBootLogonEnabled)]
		public string MFAPreBootLogonEnabled { get; set; }

		internal const string _MFAWindowsLogonEnabled = "OS";
		[ManagementConfiguration]
		[MapBoolean(_MFAWindowsLogonEnabled)]
		public string MFAWindowsLogonEnabled { get; set; }

		internal const string _MFAOneStepLogonEnabled = "AllowOSL";
		[ManagementConfiguration]
		[MapRegBool(_MFAOneStepLogonEnabled)]
		public string MFAOneStepLogonEnabled { get; set; }

		internal const string _MFAUserVerificationDisabled = @"CommonSettings\{1D3E456D-09C4-4ABF-85E6-BC4AE5C2D2FE}\DisableApps";
		[ManagementConfiguration]
		[MapRegBool(_MFAUserVerificationDisabled)]
		public string MFAUserVerificationDisabled { get; set; }

		internal const string _PasswordManagerDisabled = @"CommonSettings\{42F9948B-B690-4325-A073-63A8BF31FF32}\DisableApps";
		[ManagementConfiguration]
		[MapRegBool(_PasswordManagerDisabled)]
		public string PasswordManagerDisabled { get; set; }
		#endregion

		#region CM shadows: ICM_SpareKeyPolicy
		internal const string _SpareKeyEnabled = @"SpareKey\SpareKeyAllowed";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyEnabled)]
		public string SpareKeyEnabled { get; set; }

		internal const string _SpareKeyOnWindowsLogonEnabled = @"SpareKey\Domains\OS\SpareKeyAllowed";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyOnWindowsLogonEnabled)]
		public string SpareKeyOnWindowsLogonEnabled { get; set; }

		internal const string _SpareKeyOnPreBootLogonEnabled = @"SpareKey\Domains\BIOS\SpareKeyAllowed";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyOnPreBootLogonEnabled)]
		public string SpareKeyOnPreBootLogonEnabled { get; set; }

		internal const string _SpareKeyUSBRequired = @"SpareKey\SpareKeyUSBRequired";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyUSBRequired)]
		public string SpareKeyUSBRequired { get; set; }

		internal const string _SpareKeyTypes = @"SpareKey\SpareKeyTypesAllowed";
		[ManagementConfiguration]
		[MapRegUInt(_SpareKeyTypes)]
		public string SpareKeyTypes { get; set; }

		internal const string _SpareKeyCustomQuestionsEnabled = @"SpareKey\SpareKeyCustomUserQuestionsAllowed";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyCustomQuestionsEnabled)]
		public string SpareKeyCustomQuestionsEnabled { get; set; }

		internal const string _SpareKeyQuestion1Enabled = @"SpareKey\Question1";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyQuestion1Enabled)]
		public string SpareKeyQuestion1Enabled { get; set; }

		internal const string _SpareKeyQuestion2Enabled = @"SpareKey\Question2";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyQuestion2Enabled)]
		public string SpareKeyQuestion2Enabled { get; set; }

		internal const string _SpareKeyQuestion3Enabled = @"SpareKey\Question3";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyQuestion3Enabled)]
		public string SpareKeyQuestion3Enabled { get; set; }

		internal const string _SpareKeyQuestion4Enabled = @"SpareKey\Question4";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyQuestion4Enabled)]
		public string SpareKeyQuestion4Enabled { get; set; }

		internal const string _SpareKeyQuestion5Enabled = @"SpareKey\Question5";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyQuestion5Enabled)]
		public string SpareKeyQuestion5Enabled { get; set; }

		internal const string _SpareKeyQuestion6Enabled = @"SpareKey\Question6";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyQuestion6Enabled)]
		public string SpareKeyQuestion6Enabled { get; set; }

		internal const string _SpareKeyQuestion7Enabled = @"SpareKey\Question7";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyQuestion7Enabled)]
		public string SpareKeyQuestion7Enabled { get; set; }

		internal const string _SpareKeyQuestion8Enabled = @"SpareKey\Question8";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyQuestion8Enabled)]
		public string SpareKeyQuestion8Enabled { get; set; }

		internal const string _SpareKeyQuestion9Enabled = @"SpareKey\Question9";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyQuestion9Enabled)]
		public string SpareKeyQuestion9Enabled { get; set; }

		internal const string _SpareKeyQuestion10Enabled = @"SpareKey\Question10";
		[ManagementConfiguration]
		[MapRegBool(_SpareKeyQuestion10Enabled)]
		public string SpareKeyQuestion10Enabled { get; set; }

		internal const string _SpareKeyCustomQuestion1 = @"SpareKey\CustomQuestion101";
		[ManagementConfiguration]
		[MapRegText(_SpareKeyCustomQuestion1)]
		public string SpareKeyCustomQuestion1 { get; set; }

		internal const string _SpareKeyCustomQuestion2 = @"SpareKey\CustomQuestion102";
		[ManagementConfiguration]
		[MapRegText(_SpareKeyCustomQuestion2)]
		public string SpareKeyCustomQuestion2 { get; set; }

		internal const string _SpareKeyCustomQuestion3 = @"SpareKey\CustomQuestion103";
		[ManagementConfiguration]
		[MapRegText(_SpareKeyCustomQuestion3)]
		public string SpareKeyCustomQuestion3 { get; set; }
		#endregion

		#region CM shadows: ICM_FingerprintPolicy
		internal const string _LogEventsLevel = @"LogEventsLevel";
		[ManagementConfiguration]
		[MapRegUInt(_LogEventsLevel)]
		public string LogEventsLevel { get; set; }

		internal const string _FingerprintsFalseAcceptRate = @"FalseAcceptRate";
		[ManagementConfiguration]
		[MapRegUInt(_FingerprintsFalseAcceptRate)]
		public string FingerprintsFalseAcceptRate { get; set; }

		internal const string _FingerprintsMinFingers = @"MinNumberOfFingerprints";
		[ManagementConfiguration]
		[MapRegUInt(_FingerprintsMinFingers)]
		public string FingerprintsMinFingers { get; set; }

		internal const string _FingerprintsMaxFingers = @"MaxNumberOfFingerprints";
		[ManagementConfiguration]
		[MapRegUInt(_FingerprintsMaxFingers)]
		public string FingerprintsMaxFingers { get; set; }

		internal const string _PinMinLength = @"CredPIN\PinMinLength";
		[ManagementConfiguration]
		[MapRegUInt(_PinMinLength)]
		public string PinMinLength { get; set; }

		internal const string _PinMaxLength = @"CredPIN\PinMaxLength";
		[ManagementConfiguration]
		[MapRegUInt(_PinMaxLength)]
		public string PinMaxLength { get; set; }
		#endregion

		#region CM shadows: ICM_SmartcardPolicy
		internal const string _SmartcardRemovalBehavior = @"SmartcardRemovalBehavior";
		[ManagementConfiguration]
		[MapRegUInt(_SmartcardRemovalBehavior)]
		public string SmartcardRemovalBehavior { get; set; }

		internal const string _SmartcardMSSupportEnabled = @"SmartCards\MSSmartcardSupport";
		[ManagementConfiguration]
		[MapRegBool(_SmartcardMSSupportEnabled)]
		public string SmartcardMSSupportEnabled { get; set; }

		internal const string _SmartcardLockUponRemoval = @"LockUponSmartcardRemoval";
		[ManagementConfiguration]
		[MapRegBool(_SmartcardLockUponRemoval)]
		public string SmartcardLockUponRemoval { get; set; }
		#endregion

		#region CM shadows: ICM_Bluetooth
		internal const string _BluetoothSilentAuthentication = @"Bluetooth\SilentAuthentication";
		[ManagementConfiguration]
		[MapRegBool(_BluetoothSilentAuthentication)]
		public string BluetoothSilentAuthentication { get; set; }
		#endregion

		#region CM shadows: ICM_MultiFactorAuthenticationPolicy
		internal const string _CredentialsSelfEnrollment = @"CredentialsSelfEnrollment";

		internal const string _CredentialsSelfModification = @"CredentialsSelfModification";

		internal const string _OTPLength = @"OTP\Digits";
		[ManagementConfiguration]
		[MapRegUInt(_OTPLength)]
		public string OTPLength { get; set; }

		internal const string _OTPMaxAuthenticationAttempts = @"OTP\LockoutAttempts";
		[ManagementConfiguration]
		[MapRegUInt(_OTPMaxAuthenticationAttempts)]
		public string OTPMaxAuthenticationAttempts { get; set; }

		internal const string _OTPProtectMobileDevice = @"OTP\ProtectMobileDevice";
		[ManagementConfiguration]
		[MapRegBool(_OTPProtectMobileDevice)]
		public string OTPProtectMobileDevice { get; set; }
		#endregion

		#region CM shadows: ICM_PasswordBypass
		/// <summary>
		/// The property is PasswordBypassGroups, so get and put must use that name; BypassGroups is
		/// only the stored name passed to the mapping attribute.
		/// </summary>
		internal const string _BypassGroups = @"BypassGroups";
		[ManagementConfiguration]
		[MapRegText(_BypassGroups)]
		public string PasswordBypassGroups { get; set; }

		internal const string _MaxNumberPasswordBypass = @"MaxNumberPasswordBypass";
		[ManagementConfiguration]
		[MapRegUInt(_MaxNumberPasswordBypass)]
		public string PasswordBypassMaxAttempts { get; set; }
		#endregion

		#region CM shadow: reset
		[ManagementTask]
		public void Reset()
		{
			// Also exposed as a WMI task, letting a caller drop unsaved changes by rereading the
			// file.
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				try
				{
					// If loading throws, the error is only logged. A file that does not parse
					// leaves every property null, because Reload clears them first.
					Reload(PolicyStore.Load(Serialize.PolicyFileName));
				}
				catch (Exception e)
				{
					scope.error(e.Message);
				}
			}
		}
		#endregion

		#region CM shadow: Apply
		[ManagementCommit]
		public void Apply()
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				// IsI1Allowed comes from the base class; when it is false the commit throws before
				// anything is written.
				if (!IsI1Allowed) throw new System.UnauthorizedAccessException();
				DoApply();
			}
		}

		private static CM_Policies Instance
		{
			// The as cast yields null when the target was never set or has been collected.
			get { return _singleton.Target as CM_Policies; }
		}

		private void Subscribe()
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				// Each += adds a delegate; subscribing twice without Unsubscribe would run every
				// handler twice per event, so calls must stay paired as in the finally blocks.
				SiamSingletonService.OnGetMethodCalled += OnGet;
				SiamSingletonService.OnPutMethodCalled += OnPut;
				SiamSingletonService.OnExecMethodCalled += OnExec;
				SiamSingletonService.OnEnterManagedMode += OnManage;
				SiamSingletonService.OnExitManagedMode += OnUnmanage;
			}
		}

		private void Unsubscribe()
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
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
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				scope.verbose($"this: {GetHashCode().ToString()}; Instance: {Instance.GetHashCode().ToString()}");
				// Each request item is answered in order by ProcessGet, which catches its own
				// errors, so one bad item does not fail the whole batch.
				args.Response = new SiamGetResponse { responses = args?.Request.Cast<SiamGet>().Select(Instance.ProcessGet).ToList() };
			}
		}

		private void OnPut(object sender, SiamPutMethodEventArgs args)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				args.Response = new SiamPutResponse { responses = args?.Request.Cast<SiamPut>().Select(Instance.ProcessPut).ToList() };
			}
		}

		private void OnExec(object sender, SiamExecMethodEventArgs args)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				args.Response = new SiamExecResponse { responses = args?.Request.Cast<SiamExec>().Select(Instance.ProcessExec).ToList() };
			}
		}

		private void OnManage(object sender, SiamToggleManagedModeArgs args)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				if (args?.Policy == null)
				{
					scope.info("No directives");
					return;
				}
				// Directives change only the in-memory properties; their responses are counted for
				// the log and dropped, and nothing is saved here.
				var puts = args.Policy.Cast<SiamPut>().ToList();
				scope.verbose($"{puts.Count} 'put' directives found");
				var responses = puts.Select(Instance.ProcessPut).ToList();
				scope.verbose($"{responses.Count} 'put' directives processed");
			}
		}

		private void OnUnmanage(object sender, SiamToggleManagedModeArgs args)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				// Order: the properties are cleared first, then the local policies named by every
				// mapped property, then the policy file itself.
				this.Clear();
				PolicyStore.ClearLocalPolicies(GetPolicyProperties().Map().Select(p => p.Map.Name), null);
				PolicyStore.Delete(PolicyFile);
			}
		}

		/// <summary>
		/// Merges the current property values into the stored policy document, saves it, and
		/// reloads the properties from the saved text.
		/// </summary>
		private void DoApply()
		{
			using (var trace = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				try
				{
					// A failed load yields null. The loop is then skipped, and Save below refuses
					// the null document, so the file is kept and the failure is rethrown.
					var policyData = load(Serialize.PolicyFileName);
					if (policyData != null)
					{
						// Read once and reused for the property dump and for rebuilding every
						// group.
						var properties = GetPolicyProperties().Map();
						trace.verbose("=== Properties ===");
						foreach (var p in properties)
						{
							var v = p.Value.GetValue(this);
							trace.verbose(p.Map.Name + " : " + (v ?? "<null>"));
						}
						trace.verbose("=== Mapped values ===");
						foreach (var group in policyData.Groups)
						{
							// Each group's items are replaced outright by those built from
							// properties whose map group equals the group name; null ToInternal
							// results are dropped, so an item no property produces disappears from
							// the file, and a property whose group is absent from the file is not
							// saved.
							group.Item = properties.Where(p => p.Map.Group.Equals(group.Name)).Select(p => p.Map.ToInternal(p.Value.Name, p.Value.GetValue(this) as string)).Where(i => i != null).Select(i =>
							{
								trace.verbose(group.Name + ": " + (i.Name ?? i.Id ?? "???") + " = " + (i.Data ?? "<null>"));
								return i;
							}).ToArray();
						}
					}
					// Validate has an empty body, so it never rejects the data.
					Validate();
					var xmlPolicyData = Serialize.ToXml(policyData);
					PolicyStore.Save(Serialize.PolicyFileName, xmlPolicyData);
					// Reloading from the saved XML makes the properties show what was actually
					// stored; a value ToInternal dropped reads back as null.
					Reload(xmlPolicyData);
				}
				catch (Exception e)
				{
					trace.error(e.Message);
					throw;
				}
			}
		}

		/// <summary>
		/// Sets every mapped property to null; Reload runs it first and OnUnmanage runs it when
		/// leaving managed mode.
		/// </summary>
		internal void Clear()
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				foreach (var p in GetPolicyProperties().Map())
				{
					p.Value.SetValue(this, null);
				}
			}
		}

		internal void Reload(string xmlPolicyData)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				// Clearing first means a setting absent from the document ends up null instead of
				// keeping its earlier value.
				this.Clear();
				if (string.IsNullOrWhiteSpace(xmlPolicyData))
				{
					scope.verbose("No data");
					return;
				}
				var pd = Serialize.FromXml(xmlPolicyData);
				if (pd == null || pd.Groups == null)
				{
					scope.verbose("No data");
					return;
				}
				var properties = GetPolicyProperties().Map();
				foreach (var group in pd.Groups)
				{
					if (group.Item != null)
					{
						foreach (var item in group.Item)
						{
							// Items are matched by Map.Name with case-sensitive Equals; an item
							// with no matching property is ignored, and when two items share a
							// name the later one overwrites the earlier.
							var property = properties.FirstOrDefault(p => p.Map.Name.Equals(item.Name));
							if (property != null) property.Value.SetValue(this, property.Map.ToExternal(item));
						}
					}
				}
			}
		}

		private void Validate()
		{
		}

		private SiamGetItemResponse ProcessGet(SiamGet get)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				try
				{
					// Looked up by the C# property name with case-sensitive Equals; a request for
					// PasswordBypassGroups finds a property, one for BypassGroups does not and
					// gets PropertyNotFound.
					var property = GetPolicyProperties().Where(p => p.Name.Equals(get.Name)).Map().FirstOrDefault();
					if (property != null)
					{
						return new SiamGetItemResponse
						{
							Name = get.Name,
							Value = property.Value.GetValue(this) as string,
							InterpretAs = property.Map.ExternalType,
							Code = (int)ItemDispositionCode.Success,
							Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.Success]
						};
					}
					return get.RespondWith(ItemDispositionCode.PropertyNotFound);
				}
				catch (Exception e)
				{
					scope.warn(e.Message);
					// Any error while reading or converting is answered as ValueNotSet, distinct
					// from the PropertyNotFound of an unknown name.
					return get.RespondWith(ItemDispositionCode.ValueNotSet);
				}
			}
		}

		private SiamPutItemResponse ProcessPut(SiamPut put)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				try
				{
					var property = GetPolicyProperties().Where(p => p.Name.Equals(put.Name)).Map().FirstOrDefault();
					if (property != null)
					{
						// A blank or whitespace value becomes null; passing it through ToInternal
						// and back through ToExternal leaves the property in the same form Reload
						// would give it from the file.
						var i = property.Map.ToInternal(property.Value.Name, !string.IsNullOrWhiteSpace(put.Value) ? put.Value : null);
						// Only the in-memory property changes; the file is written later by
						// DoApply.
						property.Value.SetValue(this, property.Map.ToExternal(i));
						return new SiamPutItemResponse
						{
							Name = put.Name,
							InterpretAs = property.Map.ExternalType,
							Code = (int)ItemDispositionCode.Success,
							Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.Success]
						};
					}
					return put.RespondWith(ItemDispositionCode.PropertyNotFound);
				}
				catch (Exception e)
				{
					scope.warn(e.Message);
					return put.RespondWith(ItemDispositionCode.ValueNotSet);
				}
			}
		}

		private SiamExecResponseMethodItem ProcessExec(SiamExec call)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				switch (call.Method)
				{
					case _Delete:
						return ProcessDelete(call);
					default:
						return call.RespondWith(ItemDispositionCode.PropertyNotFound);
				}
			}
		}

		private SiamExecResponseMethodItem ProcessDelete(SiamExec call)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				// A null parameter list is ValueNotSet, while an empty one succeeds and clears
				// nothing.
				if (call.Parameters == null) return call.RespondWith(ItemDispositionCode.ValueNotSet);
				if (!call.Parameters.Any()) return call.RespondWith(ItemDispositionCode.Success);
				// Joins property names to parameter values with the default case-sensitive
				// comparison; parameters naming no property are skipped as long as one matches,
				// and a repeated name just clears the same property twice.
				var properties = GetPolicyProperties().Join(call.Parameters, prop => prop.Name, param => param.Value, (prop, param) => prop);
				if (!properties.Any()) return call.RespondWith(ItemDispositionCode.PropertyNotFound);
				foreach (var p in properties)
				{
					// Cleared in memory only; the DoApply after exec then drops the matching items
					// from the file.
					p.SetValue(this, null);
				}
				return call.RespondWith(ItemDispositionCode.Success);
			}
		}

		private IEnumerable<System.Reflection.PropertyInfo> GetPolicyProperties()
		{
			// Reflection runs on every call; only public properties are seen, and IsDefined also
			// matches attribute types derived from MapAttribute.
			return this.GetType().GetProperties().Where(p => Attribute.IsDefined(p, typeof(MapAttribute), true));
		}

		/// <summary>
		/// Returns null on any load or parse failure after logging it, so DoApply can skip the
		/// merge instead of failing at this step.
		/// </summary>
		private static NorteNor.Management.Policies.Schemas.v2.WgClient_Data load(string name)
		{
			using (var scope = SiamSingletonService.logger.scope(LogLevel.Trace))
			{
				try
				{
					return Serialize.FromXml(PolicyStore.Load(name));
				}
				catch (Exception e)
				{
					scope.error(e.Message);
					return null;
				}
			}
		}
		#endregion

		#region static data
		/// <summary>
		/// Held weakly so this static field does not keep the instance alive; it starts empty,
		/// which makes Instance null until a constructor runs.
		/// </summary>
		private static WeakReference _singleton = new WeakReference(null);
		#endregion
	}
}
