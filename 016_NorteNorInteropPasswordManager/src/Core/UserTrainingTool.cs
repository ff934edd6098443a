/*
 * Connects a native core object to .NET events for editing profiles, selecting a profile, changing
 * a password and changing the training-prompt setting. The core's four callbacks are subscribed in
 * the constructor. Each callback awaits a handler that parses the JSON payload, wraps the data in
 * an operation or scope, calls Begin, and raises the matching event through the synchronization
 * helper. Results come back through the editors and scopes, which are given this instance. They
 * reach SaveProfile, SaveSettingsParameter, ChangePassword or CancelOperation, and these serialize
 * data back into the core. Exceptions in the four handlers go to the supplied error handler, while
 * methods called from operations trace and rethrow. All profile and policy JSON shares one
 * serializer settings object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using NorteNor.Interop.PasswordManager.Core.Data;
using NorteNor.Interop.PasswordManager.Core.Operations;
using DPUttLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorteNor.Interop.PasswordManager.Core
{
    internal partial class UserTrainingTool : IProfileSelector, IPasswordChanger
    {
        /// <summary>
        /// Called through ErrorHandler, on the captured context, for exceptions caught in the four
        /// payload handlers.
        /// </summary>
        private readonly Action<Exception> errorHandler;
        /// <summary>
        /// The core whose four events are subscribed in the constructor and whose methods receive
        /// every serialized result, selection, highlight and cancellation.
        /// </summary>
        private readonly DPUtt userTrainingToolCore;
        private readonly SynchronizationContextHelper synchronizationContextHelper;
        /// <summary>
        /// Shared by every profile and policy (de)serialization here; only the validation result in
        /// ValidateProfile uses its own converter instead.
        /// </summary>
        private readonly JsonSerializerSettings serializerSettings;
        private readonly HashSet<FieldType> affectedFieldTypes;


        /// <summary>
        /// Each event starts with an empty delegate, so raising it with no subscribers does
        /// nothing; subscribers always receive an operation on which Begin has already been called.
        /// </summary>
        public event Action<DataObjectOperation<Profile>> ProfileUpdating = e => { };
        public event Action<DataObjectOperation<Profile>> ProfileAdding = e => { };
        public event Action<ISelectProfileScope> ProfileSelecting = e => { };
        public event Action<IChangePasswordScope> PasswordChanging = e => { };
        public event Action<IPasswordManagerOperation, IReadOnlyList<SettingsParameter>> SettingsChanging = (e, i) => { };

        /// <summary>
        /// Convenience overload that creates its own core instance.
        /// </summary>
        public UserTrainingTool(Action<Exception> errorHandler) : this(errorHandler, new DPUtt())
        { }

        /// <summary>
        /// Captures the caller's synchronization context, on which the events are raised, and
        /// listens to the core's requests.
        /// </summary>
        public UserTrainingTool(Action<Exception> errorHandler, DPUtt userTrainingToolCore)
        {
            this.errorHandler = errorHandler;
            this.userTrainingToolCore = userTrainingToolCore;
            this.synchronizationContextHelper = new SynchronizationContextHelper();
            this.synchronizationContextHelper.CaptureContext();
            this.serializerSettings = new JsonSerializerSettings();
            this.serializerSettings.Converters.Add(new ProfileCollectionConverter());
            this.serializerSettings.Converters.Add(new ProfileConverter());
            this.serializerSettings.Converters.Add(new WindowReferenceConverter());
            this.serializerSettings.Converters.Add(new PasswordPolicyConverter());

            // Subscriptions come after every field is set, so a callback arriving immediately
            // finds the helper, settings and core ready.
            userTrainingToolCore.OnEditProfile += OnEditProfile;
            userTrainingToolCore.OnSelectProfile += OnSelectProfile;
            userTrainingToolCore.OnChangePassword += OnChangePassword;
            userTrainingToolCore.OnShowIconSettings += OnShowIconSettings;
        }

        /// <summary>
        /// Expects a JSON object with a boolean show_training_prompt, for example
        /// {"show_training_prompt": true}, which becomes a single parameter whose Value is true.
        /// The update operation's editor later sends the value back through SaveSettingsParameter.
        /// </summary>
        internal async Task ShowIconSettingsHandler(string settingsJson)
        {
            using (DP.Trace.Hdr(this))
            {
                DP.Json(DP.Trace, settingsJson);

                try
                {
                    var json = JObject.Parse(settingsJson);

                    // A missing key makes the indexer return null, so ToObject throws a
                    // NullReferenceException; like any parse failure, it is reported through the
                    // catch below.
                    var showTrainingPrompt = json["show_training_prompt"].ToObject<bool>();

                    var parameter = new SettingsParameterPrivate(SettingsParameterName.ShowTrainingPrompt);

                    parameter.Value = showTrainingPrompt;

                    var editor = new SettingsEditor(this);

                    var settings = new List<SettingsParameter> { parameter }.AsReadOnly();

                    // The operation is disposed only after the awaited event invocation returns,
                    // so it stays open for the whole time the subscribers run.
                    using (var operation = new DataObjectOperation<SettingsParameter>(parameter, OperationType.Update, editor))
                    {
                        operation.Begin();

                        // The event is raised on the captured context and awaited, which keeps the
                        // using block from disposing the operation early.
                        await synchronizationContextHelper.InvokeAsync(() => SettingsChanging?.Invoke(operation, settings));
                    }

                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    // An exception escaping the async void callbacks would be raised directly on
                    // the synchronization context, so it is reported through ErrorHandler instead.
                    ErrorHandler(ex);
                }
            }
        }

        /// <summary>
        /// Called from SettingsEditor.Update. Writes the value under the same key the handler
        /// reads, so a Value of false produces {"show_training_prompt": false} for the core. Only
        /// SettingsParameterPrivate instances are accepted.
        /// </summary>
        private void SaveSettingsParameter(SettingsParameter parameter)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    if(parameter is SettingsParameterPrivate ps)
                    {
                        var json = new JObject();
                        json.Add("show_training_prompt", JToken.FromObject(parameter.Value));

                        var settings = json.ToString();

                        DP.Json(DP.Trace, settings);

                        userTrainingToolCore.SettingsUpdated(settings);
                    }
                    else
                    {
                        throw new InvalidOperationException("Can not process custom settings.");
                    }
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    // Rethrown so that the operation that called the editor sees the failure.
                    throw;
                }
            }
        }

        /// <summary>
        /// Expects {"profilenames": [...], "newprofile": bool}. For example, ["a","b"] with false
        /// yields two ProfileMini entries and newProfile false. A null, missing or empty name list
        /// ends in the catch below.
        /// </summary>
        internal async Task SelectProfileHandler(string profileNames)
        {
            using (DP.Trace.Hdr(this))
            {
                DP.Json(DP.Trace, profileNames);

                try
                {
                    var json = JObject.Parse(profileNames);

                    var names = json["profilenames"].ToObject<IList<string>>();

                    // ToObject returns null when the JSON value is null, so both cases are
                    // rejected with the same message.
                    if (names == null || names.Count == 0)
                    {
                        throw new InvalidOperationException("Profiles to select list is empty.");
                    }

                    var mini = names.Select(p => new ProfileMini(p)).ToList().AsReadOnly();

                    var newProfile = json["newprofile"].ToObject<bool>();

                    using (var operation = new SelectProfileScope(this, mini, newProfile))
                    {
                        operation.Begin();

                        await synchronizationContextHelper.InvokeAsync(() => ProfileSelecting?.Invoke(operation));
                    }
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    ErrorHandler(ex);
                }
            }
        }

        /// <summary>
        /// Reports the chosen profile's name to the core; a null profile is passed on as
        /// string.Empty and does not throw.
        /// </summary>
        public void SelectProfile(Profile profile)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    var str = profile == null ? string.Empty : profile.Name;

                    userTrainingToolCore.ProfileSelected(str);
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// The payload must be a JSON array holding exactly one profile, because Single throws on
        /// zero or several. isNew decides whether ProfileAdding with an Add operation or
        /// ProfileUpdating with an Update operation is raised.
        /// </summary>
        internal async Task EditProfileHandler(string profileJson, bool isNew)
        {
            using (DP.Trace.Hdr(this))
            {   
                // Installs HighlightField as the shared highlight action while subscribers edit;
                // the finally block resets it to null, so it stops pointing at this instance once
                // the handler ends, even after a failure.
                ActionExtensions.SetHighlightFieldAction(HighlightField);

                try
                {   
                    DP.Json(DP.Trace, profileJson);

                    var profiles = JsonConvert.DeserializeObject<IReadOnlyList<ProfileJson>>(profileJson, serializerSettings);

                    var profile = new ProfilePrivate();

                    profile.Initialize(profiles.Single());
                    // The profile is given an empty group list.
                    profile.FillGroup(new List<GroupPrivate>());

                   var editor = new ProfileEditor(this);

                    if (isNew)
                    {
                        using (var operation = new DataObjectOperation<Profile>(profile, OperationType.Add, editor))
                        {
                            operation.Begin();

                            await synchronizationContextHelper.InvokeAsync(() => ProfileAdding?.Invoke(operation));
                        }
                    }
                    else
                    {
                        using (var operation = new DataObjectOperation<Profile>(profile, OperationType.Update, editor))
                        {
                            operation.Begin();

                            await synchronizationContextHelper.InvokeAsync(() => ProfileUpdating?.Invoke(operation));
                        }
                    }
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    ErrorHandler(ex);
                }
                finally
                {
                    ActionExtensions.SetHighlightFieldAction(null);
                }
            }
        }

        /// <summary>
        /// Wraps the profile in a one-element array, the same array shape EditProfileHandler
        /// parses, before committing it to the core. Only ProfilePrivate instances are accepted.
        /// </summary>
        private void SaveProfile(Profile profile)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    if(profile is ProfilePrivate p)
                    {
                        var array = new[] { p.ToNewJsonObject() };

                        var raw = JsonConvert.SerializeObject(array, serializerSettings);

                        DP.Json(DP.Trace, raw);

                        userTrainingToolCore.CommitChanges(raw);
                    }
                    else
                    {
                        throw new InvalidOperationException("Can not process custom profile.");
                    }
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// When every field already has a value, the original JSON is committed unchanged and no
        /// event is raised. Otherwise the handler picks a policy, clears the field histories and
        /// raises PasswordChanging with a scope around a profile that keeps the original pmdata.
        /// </summary>
        internal async Task ChangePasswordHandler(string profileJson, string policyJson)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    if (string.IsNullOrEmpty(profileJson)) throw new ArgumentException(@"Argument is null or empty", nameof(profileJson));

                    DP.Json(DP.Trace, profileJson);

                    var profile = JsonConvert.DeserializeObject<IReadOnlyList<ProfileJson>>(profileJson, serializerSettings).Single();

                    // Descending order on a bool puts Out fields first, and OrderBy is stable, so
                    // [In a, Out b, In c] becomes [b, a, c].
                    var fieldsToChange = profile.Fields.OrderByDescending(p => p.Direction == FieldDirection.Out).ToList();

                    // All returns true on an empty sequence, so a profile without fields is also
                    // committed straight back.
                    if (fieldsToChange.All(p => !string.IsNullOrEmpty(p.Value)))
                    {
                        DP.Trace.Message("No fields.");

                        userTrainingToolCore.CommitChanges(profileJson);

                        return;
                    }

                    var pass = fieldsToChange.Where(p => p.TypeInternal == FieldType.Password);

                    PasswordPolicyPrivate policy;

                    // The first password field with non-empty Policy text supplies the policy;
                    // fields after it are ignored.
                    var property = pass.ToArray().FirstOrDefault(p => !string.IsNullOrEmpty(p.Policy));

                    if (property == null)
                    {
                        // With no policy text, the core still builds a policy from an empty
                        // string, and DecodePasswordPolicy marks it as not required.
                        policy = DecodePasswordPolicy("");
                    }
                    else
                    {
                        policy = DecodePasswordPolicy(property.Policy);
                    }

                    foreach (var p in fieldsToChange)
                    {
                        // Every field, not just the password fields, gets a new empty history list
                        // before the scope sees it.
                        p.History = new List<string>();
                    }

                    profile.Fields = fieldsToChange;

                    // The original JSON is passed along so that its pmdata section can be echoed
                    // back by ToJson.
                    var forChangePassword = new ProfileForChangePassword(profile, profileJson);

                    using (var operation = new ChangePasswordScope(forChangePassword, policy, this))
                    {
                        operation.Begin();

                        await synchronizationContextHelper.InvokeAsync(() => PasswordChanging?.Invoke(operation));
                    }
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    DP.StackTrace(DP.Trace, ex);
                    ErrorHandler(ex);
                }
            }
        }

        /// <summary>
        /// Has the core turn policy text into JSON, deserializes that with the shared converters,
        /// and builds a PasswordPolicyPrivate from it. IsRequired is true only for non-blank text,
        /// so "" and "   " both give false, even though the spaces are still sent to the core.
        /// </summary>
        private PasswordPolicyPrivate DecodePasswordPolicy(string passwordPolicy = "")
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    if (passwordPolicy == null) passwordPolicy = string.Empty;

                    DP.Trace.Message($"Password policy: {passwordPolicy}");

                    string jsonPolicy;

                    userTrainingToolCore.GetPolicyTextToPolicy(passwordPolicy, out jsonPolicy);

                    // An empty core result is treated as a failure and is rethrown to the caller.
                    if (string.IsNullOrEmpty(jsonPolicy)) throw new InvalidOperationException("JSON result is empty.");

                    DP.Json(DP.Trace, jsonPolicy);

                    var json = JsonConvert.DeserializeObject<PasswordPolicyJson>(jsonPolicy, serializerSettings);

                    var policy = new PasswordPolicyPrivate();

                    policy.Initialize(json);

                    policy.IsRequired = !string.IsNullOrWhiteSpace(passwordPolicy);

                    return policy;
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// The reverse of DecodePasswordPolicy: serializes the policy's OriginalValue with the
        /// shared converters and has the core convert it back into policy text.
        /// </summary>
        private string EncodePasswordPolicy(PasswordPolicyPrivate policy)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    var jsonPolicy = JsonConvert.SerializeObject(policy.OriginalValue, serializerSettings);

                    string passwordPolicy;
                    userTrainingToolCore.GetPolicyToPolicyText(jsonPolicy, out passwordPolicy);
                    DP.Trace.Message("Policy: {0}", passwordPolicy);

                    return passwordPolicy;
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Returns the error messages keyed by field; an empty dictionary means the profile passed.
        /// passwordPolicy is only checked for null, and only profiles built by
        /// ChangePasswordHandler are accepted.
        /// </summary>
        public IReadOnlyDictionary<Field, string> ValidateProfile(Profile profile, PasswordPolicyPrivate passwordPolicy)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    if (passwordPolicy == null) throw new ArgumentNullException(nameof(passwordPolicy));

                    if (!(profile is ProfileForChangePassword p))
                    {
                        throw new InvalidOperationException("Can not process custom profile.");
                    }

                    var result = new Dictionary<Field, string>();

                    // Profiles that are neither managed nor created from a managed profile skip
                    // core validation and count as valid.
                    if(!profile.IsManaged && !profile.IsCreatedFromManaged)
                    {
                        return result;
                    }

                    string output;

                    var profileJson = p.ToJson(serializerSettings);

                    DP.Trace.Message("Profile json:");

                    DP.Json(DP.Trace, profileJson);

                    userTrainingToolCore.ValidateProfile(profileJson, out output);

                    DP.Trace.Message("Validation result");

                    DP.Json(DP.Trace, output);

                    // A blank core response is treated as valid.
                    if (string.IsNullOrWhiteSpace(output))
                    {
                        return result;
                    }

                    var data = JsonConvert.DeserializeObject<PasswordResultJson>(output, new PasswordResultConverter());

                    if (data.IsValid)
                    {
                        return result;
                    }

                    // An invalid result without per-field detail is attached to the first field;
                    // First throws when the profile has no fields.
                    if (data.Fields == null)
                    {
                        result.Add(profile.Fields.First(), "Generic error.");

                        return result;
                    }

                    var fields = p.Fields.Cast<IPrivateField>().ToArray();

                    foreach (var item in data.Fields.Where(f => !f.IsValid))
                    {
                        // Invalid items are matched to fields by ContainsId, and items whose id
                        // matches no field are dropped. Two invalid items for the same field, such
                        // as "too short" and "no digit", become one message joined by
                        // Environment.NewLine.
                        var field = (Field)fields.FirstOrDefault(f => f.ContainsId(item.Id));

                        if(field != null)
                        {
                            if (result.ContainsKey(field))
                            {
                                result[field] += Environment.NewLine + item.Message;
                            }
                            else
                            {
                                result[field] = item.Message;
                            }
                        }
                    }

                    // Guarantees that an invalid result never comes back empty, which a caller
                    // would read as success, when none of its items matched a field.
                    if(result.Count == 0)
                    {
                        result.Add(profile.Fields.First(), "Generic error.");
                    }

                    return result;
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Commits the edited profile in the same dsprofiles/pmdata shape that ValidateProfile
        /// sends; passwordPolicy is only checked for null.
        /// </summary>
        public void ChangePassword(Profile profile, PasswordPolicyPrivate passwordPolicy)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    if (passwordPolicy == null) throw new ArgumentNullException(nameof(passwordPolicy));

                    if (!(profile is ProfileForChangePassword p))
                    {
                        throw new InvalidOperationException("Can not process custom profile.");
                    }
                    
                    var profileJson = p.ToJson(serializerSettings);

                    DP.Json(DP.Trace, profileJson);

                    userTrainingToolCore.CommitChanges(profileJson);
                    
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Runs the caller's handler synchronously on the captured context through Invoke, not
        /// InvokeAsync.
        /// </summary>
        private void ErrorHandler(Exception ex)
        {
            synchronizationContextHelper.Invoke(() => errorHandler(ex));
        }

        /// <summary>
        /// Deactivation always sends -1, whatever field is given. Activation is forwarded only for
        /// an IPrivateField with a non-negative Id; any other field is silently ignored.
        /// </summary>
        private void HighlightField(Field field, bool activate)
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    if (!activate)
                    {
                        userTrainingToolCore.HighlightField(-1);
                        return;
                    }

                    if(field is IPrivateField f)
                    {
                        if(f.Id >= 0)
                        {
                            userTrainingToolCore.HighlightField(f.Id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Both editors' Reset methods land here.
        /// </summary>
        public void CancelOperation()
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    userTrainingToolCore.CancelOperation();
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// These async void methods adapt the core's events to the awaitable handlers, whose own
        /// catch blocks report most failures.
        /// </summary>
        private async void OnEditProfile(string json, bool isNew)
        {
            await EditProfileHandler(json, isNew);
        }

        private async void OnSelectProfile(string profileNames)
        {
            await SelectProfileHandler(profileNames);
        }

        private async void OnChangePassword(string profile, string policy)
        {
            await ChangePasswordHandler(profile, policy);
        }

        private async void OnShowIconSettings(string settingsJson)
        {
            await ShowIconSettingsHandler(settingsJson);
        }

        /// <summary>
        /// Add and Update both go through SaveProfile, because the core receives the same commit
        /// either way. Remove throws, and Reset cancels the core operation. A completed task is
        /// returned since saving is synchronous.
        /// </summary>
        private class ProfileEditor : IEditor<Profile>
        {
            private readonly UserTrainingTool userTrainingTool;

            public ProfileEditor(UserTrainingTool userTrainingTool)
            {
                this.userTrainingTool = userTrainingTool;
            }

            public OperationType AllowedOperations { get; } = OperationType.Add | OperationType.Update;

            public Task Add(Profile item)
            {
                userTrainingTool.SaveProfile(item);

                return Task.FromResult(0);
            }

            public Task Update(Profile item)
            {
                userTrainingTool.SaveProfile(item);
                return Task.FromResult(0);
            }

            public Task Remove(Profile item)
            {
                throw new InvalidOperationException("Can not remove profile.");
            }

            public void Reset(Profile item)
            {
                userTrainingTool.CancelOperation();
            }
        }

        /// <summary>
        /// Only Update is supported; it writes the parameter back through SaveSettingsParameter.
        /// Add and Remove throw, and Reset cancels the core operation.
        /// </summary>
        private class SettingsEditor : IEditor<SettingsParameter>
        {
            private readonly UserTrainingTool userTrainingTool;

            public SettingsEditor(UserTrainingTool userTrainingTool)
            {
                this.userTrainingTool = userTrainingTool;
            }

            public OperationType AllowedOperations { get; } = OperationType.Update;

            public Task Add(SettingsParameter item)
            {
                throw new InvalidOperationException("Can not add settings.");
            }

            public Task Update(SettingsParameter item)
            {
                userTrainingTool.SaveSettingsParameter(item);

                return Task.FromResult(0);
            }

            public Task Remove(SettingsParameter item)
            {
                throw new InvalidOperationException("Can not remove settings.");
            }

            public void Reset(SettingsParameter item)
            {
                userTrainingTool.CancelOperation();
            }
        }

        /// <summary>
        /// A profile that remembers the "pmdata" token of the payload it came from, so that its
        /// serialized form can return that token to the core untouched.
        /// </summary>
        private class ProfileForChangePassword : ProfilePrivate
        {
            private readonly JToken passwordManagerData;

            public ProfileForChangePassword(ProfileJson profileJson, string originalJson)
            {
                Initialize(profileJson);

                passwordManagerData = JObject.Parse(originalJson)["pmdata"];
            }

            /// <summary>
            /// Builds an object with "dsprofiles", made from the profile's current state using the
            /// shared converters, and "pmdata", copied from the original payload.
            /// </summary>
            public string ToJson(JsonSerializerSettings serializerSettings)
            {
                var serializer = JsonSerializer.Create(serializerSettings);

                var dsprofile = JToken.FromObject(ToNewJsonObject(), serializer);

                var json = new JObject();

                json.Add("dsprofiles", new JObject(dsprofile));
                json.Add("pmdata", passwordManagerData);

                return json.ToString();
            }
        }
    }
}
