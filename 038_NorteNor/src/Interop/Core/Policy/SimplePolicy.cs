using System;

namespace NorteNor.Interop.Core.Policy
{
    /// <summary>
    /// Policy implementation, that based on get/set policy settings API and
    /// allow only odd operations: read, write or delete.
    /// No edit access for user in this policy by default.
    /// </summary>
    /// <typeparam name="T">Policy value type.</typeparam>
    public class SimplePolicy<T> : PolicyBase, IInitializable
    {
        /// <summary>
        /// Returned by Read when neither group policy, the per-user registry value nor any stored
        /// policy value is found. It may be null.
        /// </summary>
        private readonly object defaultValue;

        /// <summary>
        /// Per-user values live under this HKCU subkey, with the value name equal to PolicyKey.
        /// </summary>
        private const string userSettingsRegistryKey = @"SOFTWARE\NorteNor\Applications\OTAppSettings";

        /// <summary>
        /// Requests, whether object is initialized.
        /// <see cref="NorteNor.Interop.IInitializable.IsInitialized"/>.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Key for denine policy value place in HKCU and HKLM.
        /// </summary>
        protected string PolicyKey { get; set; }

        /// <summary>
        /// Initialize policy with specifix policy name and default key.
        /// <seealso cref="NorteNor.Interop.Core.Policy.SimplePolicy(string, string, PolicyEditRights, object)"/>
        /// </summary>
        /// <param name="policyName">Policy name.</param>
        /// <param name="policyKey">Path to policy holder.</param>
        public SimplePolicy(string policyName, string policyKey)
            : this(policyName, policyKey, null) { }

        /// <summary>
        /// Initialize policy with specifix policy name and default key.
        /// <seealso cref="NorteNor.Interop.Core.Policy.SimplePolicy(string, string, PolicyEditRights, object)"/>
        /// </summary>
        /// <param name="policyName">Policy name.</param>
        /// <param name="defaultValue">Default value, that uses, when no other value found or error occured.</param>
        /// <param name="policyKey">Path to policy holder.</param>
        public SimplePolicy(string policyName, string policyKey, object defaultValue)
            : this(policyName, policyKey, PolicyEditRights.CanReadByUser | PolicyEditRights.CanReadByAdmin | PolicyEditRights.CanEditByAdmin, defaultValue) { }

        public SimplePolicy(string policyName, string policyKey, PolicyEditRights defaultEditRights, object defaultValue)
            : base(policyName)
        {
            if (string.IsNullOrWhiteSpace(policyKey))
                throw new System.ArgumentException("Value cannot be null or whitespace.", "policyKey");

            this.defaultValue = defaultValue;
            PolicyKey = policyKey;
            EditRights = defaultEditRights;
        }

        /// <summary>
        /// Drops edit rights when group policy supplies the value, so admin and user writes are
        /// refused later. This runs only once. If no value is found, IsInitialized stays false, so
        /// the check is repeated on the next call.
        /// </summary>
        public virtual void Initialize()
        {
            if (IsInitialized)
                return;

            if (EditRights.HasFlag(PolicyEditRights.CanEditByAdmin) ||
                EditRights.HasFlag(PolicyEditRights.CanEditByUser))
            {
                // Only policies that could be edited need to know whether group policy owns the
                // value.
                var policyValue = GetPolicyValue<T>(PolicyKey, PolicySource.EffectivePolicy);
                if (policyValue == null)
                    return;

                if (policyValue.RealSource == PolicySource.AppliedGroupPolicy)
                {
                    EditRights &= ~PolicyEditRights.CanEditByUser;
                    EditRights &= ~PolicyEditRights.CanEditByAdmin;
                }
            }

            IsInitialized = true;
        }

        /// <summary>
        /// Reads value from different policy sources.
        /// <see cref="NorteNor.Interop.Core.Policy.PolicyBase.Read(PolicySource)"/>
        /// </summary>
        /// <returns></returns>
        public override object Read(PolicySource policySource)
        {
            // Only EffectivePolicy is accepted. Other defined sources are rejected after the enum
            // check.
            if (!Enum.IsDefined(typeof(PolicySource), policySource))
                throw new System.ComponentModel.InvalidEnumArgumentException("policySource", (int)policySource, typeof(PolicySource));
            if (policySource != PolicySource.EffectivePolicy)
                throw new System.ArgumentException("Currently supported only current values reading.", "policySource");

            if (IsElevated && !EditRights.HasFlag(PolicyEditRights.CanReadByAdmin))
                throw new System.InvalidOperationException("Admin can not read this policy, see EditRights property value.");
            if (!IsElevated && !EditRights.HasFlag(PolicyEditRights.CanReadByUser))
                throw new System.InvalidOperationException("User can not read this policy, see EditRights property value.");

            // Precedence is applied group policy first, then the user's HKCU value (only when
            // users may edit), then any other stored policy value, then defaultValue.
            var policyValue = GetPolicyValue<T>(PolicyKey, policySource);
            if (policyValue != null && policyValue.RealSource == PolicySource.AppliedGroupPolicy)
                return policyValue.Value;

            T regValue;
            if (EditRights.HasFlag(PolicyEditRights.CanEditByUser) && RegistryHelper.TryGetValue(out regValue, PolicyKey, userSettingsRegistryKey, Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Default))
                return regValue;

            if (policyValue != null)
                return policyValue.Value;

            return this.defaultValue;
        }

        /// <summary>
        /// Write value to policy keeper, but only to registry and only
        /// type T.
        /// <see cref="NorteNor.Interop.Core.Policy.PolicyBase.Write(Object)"/>
        /// </summary>
        /// <param name="value">Specified value.</param>
        public override void Write(object value)
        {
            if (value == null)
                throw new System.ArgumentNullException("value");

            if (!(value is T))
                throw new System.ArgumentException(string.Format("Expected type is {0} instead {1}", typeof(T), value.GetType()), "value");

            if (IsElevated && !EditRights.HasFlag(PolicyEditRights.CanEditByAdmin))
                throw new System.InvalidOperationException("Admin can not write this policy, see EditRights property value.");
            if (!IsElevated && !EditRights.HasFlag(PolicyEditRights.CanEditByUser))
                throw new System.InvalidOperationException("User can not write this policy, see EditRights property value.");

            // Elevated callers write machine policy through the native API. Others write only
            // their own HKCU value.
            if (IsElevated)
                PolicyBase.SetPolicyValue(PolicyKey, value);
            else
                RegistryHelper.SetValue((T)value, PolicyKey, userSettingsRegistryKey, Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Default);
        }

        /// <summary>
        /// Delete policies from registry.
        /// <see cref="NorteNor.Interop.Core.Policy.PolicyBase.Delete()"/>
        /// </summary>
        public override void Delete()
        {
            // Deletes from the same store that Write targets for the current elevation level.
            if (IsElevated)
            {
                if (!EditRights.HasFlag(PolicyEditRights.CanEditByAdmin))
                    throw new System.InvalidOperationException("Admin can not write this policy, see EditRights property value.");

                PolicyBase.DeletePolicy(PolicyKey);
            }
            else
            {
                if (!EditRights.HasFlag(PolicyEditRights.CanEditByUser))
                    throw new System.InvalidOperationException("User can not write this policy, see EditRights property value.");

                RegistryHelper.DeleteValue(PolicyKey, userSettingsRegistryKey, Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Default);
            }
        }
    }
}
