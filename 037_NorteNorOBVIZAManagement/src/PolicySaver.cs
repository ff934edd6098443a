/*
 * Lets a COM caller stage policy changes and then write them in one go. Each setter checks the key
 * against a fixed allow-list and stores the value in a dictionary; null means the key should be
 * deleted. Save walks the allow-list in order and writes or deletes only the keys that were
 * staged. It clears the dictionary in all cases, so a failed save discards every staged change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using NorteNor.Interop;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Management
{
    /// <remarks>Policy Saver component will be running under one identity and executed from another therefore it can cause some peculiarities in the Core API behaviour.</remarks>
    [ComVisible(true), Guid("CFA3B95A-9FF8-408D-87BB-4C7FBCC5F6D1"), ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IPolicySaver))]
    public class PolicySaver : ElevationMonikerBase, IPolicySaver
    {
        private const string AllowRecoveryKey = "EB6EF132-E01C-40C0-95D0-88854ABA26A9";

        /// <summary>
        /// Only these keys can be staged; VerifyPolicyKey throws for anything else. Their order
        /// here sets the order in which Save applies them.
        /// </summary>
        private static readonly string[] allowedKeys = new []
        {
            AllowRecoveryKey,
            "56E81269-9504-412E-ABE5-71A1CA576EE4",
            "35ED007C-97A5-415E-8DA9-673BA08E340D",
            "362D8485-BC3B-4B04-8DE1-32A04A5EDBD1",
            "C091A9B6-8BAA-4379-85E5-C5AD112BF085",
            "FBDAA0D9-89F4-4059-92B0-ACD566ADCA71",
            "06E4D827-6248-41B2-9B47-1457123D0BF7",
            "559FCB1B-5483-42BF-9B70-2664C3AAA858",
            "2AFAD9D6-6879-46EF-96C6-1F3FDA898564"
        };
        /// <summary>
        /// An existing DPApiCore is kept; a new one is created and registered for management policy
        /// only when none is set yet.
        /// </summary>
        static PolicySaver()
        {
            // NOTE: Core API must be reset for Management API here
            if (DPEnvironment.DPApiCore != null) return;
            DPEnvironment.DPApiCore = new DPApiCore();
            PolicyRegistrationExtension.RegisterManagementPolicy(DPEnvironment.DPApiCore);
        }

        /// <summary>
        /// Staged changes keyed by policy key; a later call for the same key overwrites the earlier
        /// value.
        /// </summary>
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetPolicy(string policyKey, ulong[] logonPolicy)
        {
            VerifyPolicyKey(policyKey);
            // A null array stores null, so Save deletes this key instead of writing it.
            values[policyKey] = logonPolicy?.Select(p => (CredentialTypes)p).ToArray();
        }

        public void SetNaggingPeriod(string policyKey, object enforcementDate)
        {
            VerifyPolicyKey(policyKey);
            // The object must be a boxed DateTime; any other type throws InvalidCastException from
            // the unboxing.
            values[policyKey] = (DateTime)enforcementDate;
        }

        public void SetNaggingPeriodReminder(string policyKey, object naggingPeriodReminder)
        {
            VerifyPolicyKey(policyKey);
            // The object must be a boxed int; it is unboxed and then converted to the enum.
            values[policyKey] = (NaggingPeriodReminder)(int)naggingPeriodReminder;
        }

        public void SetAllowRecoveryQuestions(bool value)
        {
            // No key check is needed because the key is a constant that is in the allow-list.
            values[AllowRecoveryKey] = value;
        }

        public void SetSavingOptions(bool resetSystem)
        {
            throw new NotSupportedException();
        }

        public void Save()
        {
            try
            {
                foreach (var key in allowedKeys)
                {
                    object value;
                    if (!values.TryGetValue(key, out value)) continue;
                    // Null values come from Delete or from a null SetPolicy array.
                    if (value != null)
                        DPEnvironment.DPApiCore.SetPolicyValue(key, value);
                    else
                        DPEnvironment.DPApiCore.DeletePolicyValue(key);
                }
            }
            finally
            {
                // Runs even when a write throws, so keys not yet written are dropped, not kept for
                // the next Save.
                values.Clear();
            }
        }

        public void Delete(string policyKey)
        {
            VerifyPolicyKey(policyKey);
            values[policyKey] = null;
        }

        private static void VerifyPolicyKey(string policyKey)
        {
            if (!allowedKeys.Contains(policyKey)) throw new ArgumentOutOfRangeException(nameof(policyKey));
        }
    }
}
