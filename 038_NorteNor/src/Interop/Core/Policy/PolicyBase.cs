using System;
using System.Linq;
using System.Security.Principal;

namespace NorteNor.Interop.Core.Policy
{
    /// <summary>
    /// Base policy for all system policy implementation. Consider it like a
    /// container for constants and static methods for easy access for both
    /// elevated and not elevated users.
    /// </summary>
    public abstract class PolicyBase : IPolicy
    {
        /// <summary>
        /// Contains HRESULT value for queried policy from Group Policies.
        /// Uses in <see cref="GetPolicyValue"/>.
        /// </summary>
        private const int gpoValueHResult = 0;
        /// <summary>
        /// Contains HRESULT value for queried policy from Localy (?) Policies.
        /// Uses in <see cref="GetPolicyValue"/>.
        /// </summary>
        private const int localValueHResult = 1;
        /// <summary>
        /// Contains HRESULT value for queried policy from default Policies.
        /// Uses in <see cref="GetPolicyValue"/>.
        /// </summary>
        private const int defaultValueHResult = 2;

        /// <summary>
        /// Contains HRESULT value for delete value query <see cref="SetPolicyValue"/>.
        /// </summary>
        private const int deleteValueHResult = 1;

        /// <summary>
        /// HRESULT returned when the value is already set by domain administrator.
        /// </summary>
        private const int valueSetByAdminHResult = -2147023636;

        /// <summary>
        /// Flag, whether current policy instance is elevated.
        /// </summary>
        protected static bool IsElevated { get; private set; }

        /// <summary>
        /// Elevation is taken once per process from the current token. An owner SID that differs
        /// from the user SID, such as the Administrators group on an elevated token, is treated as
        /// elevated. A process whose elevation changes needs a restart to see it.
        /// </summary>
        static PolicyBase()
        {
            IsElevated = CurrentUserInformation.IsElevated();
        }

        #region IPolicy implementation

        /// <summary>
        /// User friendly policy name.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Policy edit rights.
        /// <see cref="NorteNor.Interop.Core.PolicyEditRights"/>.
        /// </summary>
        public PolicyEditRights EditRights { get; protected set; }

        /// <summary>
        /// Base constructor for initilize name for any policy.
        /// </summary>
        /// <param name="name">User friendly policy name.</param>
        protected PolicyBase(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new System.ArgumentException("Value cannot be null or whitespace.", "name");

            Name = name;
        }

        #region Abstract methods

        /// <summary>
        /// Read current policy which type derivative, <see cref="PolicySource"/>
        /// point which policy is desired.
        /// </summary>
        /// <param name="policySource"></param>
        /// <returns>Policy value.</returns>
        /// <exception cref="System.ComponentModel.InvalidEnumArgumentException">Unknown PolicySource value.</exception>
        /// <exception cref="System.ArgumentException">Invoked not for effective policy.</exception>
        public abstract object Read(PolicySource policySource);

        /// <summary>
        /// Set or create new policy entirly in local registry placeholders.
        /// </summary>
        /// <param name="value"></param>
        public abstract void Write(object value);

        /// <summary>
        /// Removes presets from local registry.
        /// </summary>
        public abstract void Delete();

        #endregion

        #endregion

        #region Static Get/Set mechanism

        /// <summary>
        /// Gets policy from registry.
        /// </summary>
        /// <typeparam name="T">Requested policy type value.</typeparam>
        /// <param name="policyKey">Policy key.</param>
        /// <param name="policySource">Requested policy source.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">Value cannot be null or whitespace.</exception>
        /// <exception cref="System.InvalidOperationException">Requested type is cannot be supported.</exception>
        protected static PolicyValue<T> GetPolicyValue<T>(string policyKey, PolicySource policySource)
        {
            // Dispatches on T to the native reader for its wire type. A negative HRESULT means
            // "not found" and yields null. Unsupported T throws InvalidOperationException.
            using (NorteNor.DP.Trace.Hdr("GetPolicyValue"))
            {
                if (string.IsNullOrWhiteSpace(policyKey))
                    throw new System.ArgumentException("Value cannot be null or whitespace.", "policyKey");

                if (!Enum.IsDefined(typeof(PolicySource), policySource))
                    throw new System.ComponentModel.InvalidEnumArgumentException("policySource", (int)policySource, typeof(PolicySource));

                NorteNor.DP.Trace.Message("Policy key: " + policyKey);
                NorteNor.DP.Trace.Message("Type: " + typeof(T));

                Type type = typeof(T);
                // The requested source goes in the HResult field as an input: gpoValueHResult for
                // effective values and defaultValueHResult for defaults. The native call
                // overwrites the field with the source it actually used.
                int hResult = gpoValueHResult;
                if (policySource == PolicySource.DefaultPolicy)
                    hResult = defaultValueHResult;

                // Booleans are stored as integers. Any non-zero value reads as true, for example 2
                // gives true.
                if (type == typeof(bool))
                {
                    var integerResult = GetIntegerPolicy(policyKey, hResult);
                    if (integerResult == null)
                        return null;
                    // The cast succeeds because T is bool here, so PolicyValue<bool> is
                    // PolicyValue<T>.
                    return new PolicyBase.PolicyValue<bool>(integerResult.Value != 0, integerResult.RealSource) as PolicyValue<T>;
                }

                if (type == typeof(int))
                {
                    var integerResult = GetIntegerPolicy(policyKey, hResult);
                    if (integerResult == null)
                        return null;
                    return integerResult as PolicyValue<T>;
                }

                if (type == typeof(string))
                {
                    var stringResult = GetStringPolicy(policyKey, hResult);
                    if (stringResult == null)
                        return null;
                    return stringResult as PolicyValue<T>;
                }

                if (type == typeof(long[]))
                {
                    var arrayResult = GetLongArrayPolicy(policyKey, hResult);
                    if (arrayResult == null)
                        return null;
                    return arrayResult as PolicyValue<T>;
                }

                // Credential types are stored as a long array. Each element is cast to the enum
                // without checking that it is defined.
                if (type == typeof(CredentialTypes[]))
                {
                    var arrayResult = GetLongArrayPolicy(policyKey, hResult);
                    if (arrayResult == null)
                        return null;
                    return new PolicyValue<CredentialTypes[]>(arrayResult.Value.Select(p => (CredentialTypes)p).ToArray(), arrayResult.RealSource) as PolicyValue<T>;
                }

                throw new System.InvalidOperationException(string.Format("Can not read policy {0} as {1}", policyKey, typeof(T)));
            } 
        }

        /// <summary>
        /// Set policy for specific key in HKLM.
        /// </summary>
        /// <param name="policyKey">Policy key.</param>
        /// <param name="value">Policy value.</param>
        /// <exception cref="System.ArgumentException">Value cannot be null or whitespace.</exception>
        protected static void SetPolicyValue(string policyKey, object value)
        {
            if (string.IsNullOrWhiteSpace(policyKey))
                throw new System.ArgumentException("Value cannot be null or whitespace.", "policyKey");

            if (value == null)
                throw new System.ArgumentNullException("value");

            // The checks are independent ifs, not else-ifs. A value of any other type passes
            // through silently and writes nothing.
            if (value is bool)
                SetPolicy(policyKey, (bool)value ? 1 : 0);
            if (value is int)
                SetPolicy(policyKey, (int)value);
            if (value is string)
                SetPolicy(policyKey, (string)value);
            if (value is long[])
                SetPolicy(policyKey, (long[])value);
            if (value is CredentialTypes[])
            {
                SetPolicy(policyKey, ((CredentialTypes[])value).Select(p => (long)p).ToArray());
            }
        }

        protected static void DeletePolicy(string policyKey)
        {
            if (string.IsNullOrWhiteSpace(policyKey))
                throw new System.ArgumentException("Value cannot be null or whitespace.", "policyKey");

            // A delete is a set with an empty (DpvarNone) value and HResult 1 as the delete
            // marker.
            NativeMethods.DPServerInfoExInt info = new NativeMethods.DPServerInfoExInt();
            info.ItemId = policyKey;
            info.Value = new NativeMethods.DPLongItem();
            info.Value.Type = NativeMethods.DpTypes.DpvarNone;
            info.HResult = deleteValueHResult;

            NativeMethods.SetPolicySettingsCore(0x1, ref info);

            // A value owned by domain group policy cannot be deleted locally. Other failure
            // HRESULTs are not reported.
            if (info.HResult == valueSetByAdminHResult)
                throw new System.InvalidOperationException("Can not delete policy value, that sets by domain administrator.");
        }

        #region private static helpers

        /// <summary>
        /// Gets policy settings, which value type is integer.
        /// </summary>
        /// <param name="policyName">Policy name.</param>
        /// <returns>Policy integer value.</returns>
        /// <exception cref="System.InvalidOperationException">Requested policy is not integer value.</exception>
        private static PolicyValue<int> GetIntegerPolicy(string policyName, int hResult)
        {
            NativeMethods.DPServerInfoExInt nativePolicy = new NativeMethods.DPServerInfoExInt();
            nativePolicy.ItemId = policyName;
            nativePolicy.HResult = hResult;
            // On return, HResult holds the source of the value (0 group policy, 1 local, 2
            // default) or a negative error.
            NativeMethods.GetPolicySettingsCore(0x01, ref nativePolicy);

            NorteNor.DP.Trace.Message("HResult " + nativePolicy.HResult);
            if (nativePolicy.HResult < 0)
                return null;

            if (nativePolicy.Value.Type != NativeMethods.DpTypes.DpvarLong)
                throw new System.InvalidOperationException(string.Format("Policy {0} is not {1} value, it is {2} value.", policyName, typeof(int), nativePolicy.Value.Type));

            // The HResult is mapped to RealSource. Any non-negative code other than 0, 1 or 2
            // throws ArgumentOutOfRangeException.
            return new PolicyValue<int>((int)nativePolicy.Value.Value, nativePolicy.HResult);
        }

        /// <summary>
        /// Gets string policy by specific key.
        /// </summary>
        /// <param name="policyName">Requested policy name.</param>
        /// <returns>String policy value.</returns>
        /// <exception cref="System.InvalidOperationException">Specified policy is not string value.</exception>
        private static PolicyValue<string> GetStringPolicy(string policyName, int hResult)
        {
            // The native call allocates the string buffer, which must be released with BufferFree,
            // not a Marshal free.
            NativeMethods.DPServerInfoExString nativePolicy = new NativeMethods.DPServerInfoExString();
            nativePolicy.ItemId = policyName;
            nativePolicy.HResult = hResult;

            try
            {
                NativeMethods.GetPolicySettingsCore(0x01, ref nativePolicy);

                NorteNor.DP.Trace.Message("HResult " + nativePolicy.HResult );

                if (nativePolicy.HResult < 0)
                    return null;

                if (nativePolicy.Value.Type != NativeMethods.DpTypes.DpvarString)
                    throw new System.InvalidOperationException(string.Format("Policy {0} is not {1} value, it is {2} value.", policyName, typeof(string), nativePolicy.Value.Type));

                // A successful call with no buffer is reported as "no value" rather than an empty
                // string.
                if (nativePolicy.Value.ValuePtr == System.IntPtr.Zero)
                    return null;

                return new PolicyValue<string>(System.Runtime.InteropServices.Marshal.PtrToStringUni(nativePolicy.Value.ValuePtr), nativePolicy.HResult);
            }
            finally
            {
                // Frees the buffer on every exit path, including the type-mismatch throw, once the
                // native side has set it.
                if (nativePolicy.Value.ValuePtr != System.IntPtr.Zero)
                    NativeMethods.BufferFree(nativePolicy.Value.ValuePtr);
            }
        }

        /// <summary>
        /// Gets long policy array by specific key.
        /// </summary>
        /// <param name="policyName">Requested policy name.</param>
        /// <returns>Long policy array value.</returns>
        /// <exception cref="System.InvalidOperationException">Policy is not array value.</exception>
        /// <exception cref="System.InvalidOperationException">Array policy contains not long items.</exception>
        private static PolicyValue<long[]> GetLongArrayPolicy(string policyName, int hResult)
        {
            NativeMethods.DPServerInfoExArray nativePolicy = new NativeMethods.DPServerInfoExArray();
            nativePolicy.ItemId = policyName;
            nativePolicy.HResult = hResult;

            try
            {
                NativeMethods.GetPolicySettingsCore(0x01, ref nativePolicy);

                NorteNor.DP.Trace.Message("HResult " + nativePolicy.HResult);

                if (nativePolicy.HResult < 0)
                    return null;

                if (nativePolicy.Value.Type != NativeMethods.DpTypes.DpvarArray)
                    throw new System.InvalidOperationException(string.Format("Policy {0} is not array value, it is {1} value.", policyName, nativePolicy.Value.Type));

                // The native array is a packed run of DPLongItem structs, each checked for the
                // 64-bit type before being read.
                long[] resultArray = new long[nativePolicy.Value.Array.Length];
                IntPtr buffer = nativePolicy.Value.Array.ArrayPtr;

                for (uint i = 0; i < nativePolicy.Value.Array.Length; ++i)
                {
                    NativeMethods.DPLongItem item = (NativeMethods.DPLongItem)System.Runtime.InteropServices.Marshal.PtrToStructure(buffer, typeof(NativeMethods.DPLongItem));
                    if (item.Type != NativeMethods.DpTypes.DpvarLonglong)
                        throw new System.InvalidOperationException(string.Format("Policy {0} is not array of {1} value, it is {2} value.", policyName, typeof(long), item.Type));

                    resultArray[i] = item.Value;

                    // Moves to the next element by the managed marshalled size, which must match
                    // the native struct layout.
                    buffer += System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.DPLongItem));
                }

                return new PolicyValue<long[]>(resultArray, nativePolicy.HResult);
            }
            finally
            {
                // Freed even when an element type check throws partway through the array.
                if (nativePolicy.Value.Array.ArrayPtr != System.IntPtr.Zero)
                    NativeMethods.BufferFree(nativePolicy.Value.Array.ArrayPtr);
            }
        }

        /// <summary>
        /// Sets policy value to HKLM for specific policy name.
        /// </summary>
        /// <param name="policyName">Policy name.</param>
        /// <param name="value">Policy integer value.</param>
        /// <exception cref="System.ArgumentException">Policy name is null or empty.</exception>
        private static void SetPolicy(string policyName, int value)
        {
            if (string.IsNullOrWhiteSpace(policyName))
                throw new System.ArgumentException("Value cannot be null or whitespace.", "policyName");

            NativeMethods.DPServerInfoExInt nativePolicy = new NativeMethods.DPServerInfoExInt();
            nativePolicy.ItemId = policyName;
            nativePolicy.Value = new NativeMethods.DPLongItem();
            nativePolicy.Value.Type = NativeMethods.DpTypes.DpvarLong;
            nativePolicy.Value.Value = value;

            NativeMethods.SetPolicySettingsCore(0x01, ref nativePolicy);

            // Setting a value already owned by domain group policy is reported as an error. Other
            // HRESULTs are ignored.
            if (nativePolicy.HResult == valueSetByAdminHResult)
                throw new System.InvalidOperationException("Can not set policy value, that already sets by domain administrator.");
        }

        /// <summary>
        /// Sets policy value to HKLM for specific policy name.
        /// </summary>
        /// <param name="policyName">Policy name.</param>
        /// <param name="value">Policy string value.</param>
        /// <exception cref="System.ArgumentException">Policy name or value is null or empty.</exception>
        private static void SetPolicy(string policyName, string value)
        {
            if (string.IsNullOrWhiteSpace(policyName))
                throw new System.ArgumentException("Value cannot be null or whitespace.", "policyName");

            // Empty or whitespace strings cannot be written. Delete removes a value instead.
            if (string.IsNullOrWhiteSpace(value))
                throw new System.ArgumentException("Value cannot be null or whitespace.", "value");

            NativeMethods.DPServerInfoExString nativePolicy = new NativeMethods.DPServerInfoExString();
            nativePolicy.ItemId = policyName;
            nativePolicy.Value = new NativeMethods.DPStringItem();
            nativePolicy.Value.Type = NativeMethods.DpTypes.DpvarString;
            // The buffer is allocated here and owned by this method. It is freed in finally
            // whatever the native call does.
            nativePolicy.Value.ValuePtr = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(value);

            try
            {

                NativeMethods.SetPolicySettingsCore(0x01, ref nativePolicy);

                if (nativePolicy.HResult == valueSetByAdminHResult)
                    throw new System.InvalidOperationException("Can not set policy value, that already sets by domain administrator.");

            }
            finally
            {
                System.Runtime.InteropServices.Marshal.FreeHGlobal(nativePolicy.Value.ValuePtr);
            }
        }

        /// <summary>
        /// Sets policy value to HKLM for specific policy name.
        /// </summary>
        /// <param name="policyName">Policy name.</param>
        /// <param name="value">Policy long array value.</param>
        /// <exception cref="System.ArgumentException">Policy name is null or emtpy.</exception>
        private static void SetPolicy(string policyName, long[] value)
        {
            if (value == null)
                throw new System.ArgumentNullException("value");

            if (string.IsNullOrWhiteSpace(policyName))
                throw new System.ArgumentException("Value cannot be null or whitespace.", "policyName");

            NativeMethods.DPServerInfoExArray nativePolicy = new NativeMethods.DPServerInfoExArray();
            nativePolicy.ItemId = policyName;
            nativePolicy.Value = new NativeMethods.DPArrayItem();
            nativePolicy.Value.Type = NativeMethods.DpTypes.DpvarArray;
            nativePolicy.Value.Array = new NativeMethods.DPArray();
            nativePolicy.Value.Array.Length = (uint)value.Length;

            NativeMethods.DPLongItem[] array = value.Select(p => new NativeMethods.DPLongItem() { Type = NativeMethods.DpTypes.DpvarLonglong, Value = p }).ToArray();

            // One contiguous block of Length × sizeof(DPLongItem) bytes. An empty array gives a
            // zero-size allocation with Length 0.
            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(value.Length * System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.DPLongItem)));
            nativePolicy.Value.Array.ArrayPtr = ptr;

            try
            {
                for (int i = 0; i < value.Length; i++)
                {
                    // fDeleteOld=true runs DestroyStructure on fresh, uninitialised memory. It is
                    // harmless only while DPLongItem holds no reference fields.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(array[i], ptr, true);
                    ptr += System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.DPLongItem));
                }

                NativeMethods.SetPolicySettingsCore(0x01, ref nativePolicy);

                if (nativePolicy.HResult == valueSetByAdminHResult)
                    throw new System.InvalidOperationException("Can not set policy value, that already sets by domain administrator.");

            }
            finally
            {
                // Frees the block's base address, not the advanced cursor, which ptr points past
                // by the end of the loop.
                System.Runtime.InteropServices.Marshal.FreeHGlobal(nativePolicy.Value.Array.ArrayPtr);
            }
        }

        #endregion
        #endregion
        
        #region Helper class

        /// <summary>
        /// Class wraping policy value with policy source, by which this value
        /// is got.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        protected class PolicyValue<T>
        {
            /// <summary>
            /// Value of parent type.
            /// </summary>
            public T Value { get; private set; }

            /// <summary>
            /// Enum value, which store source of policy.
            /// </summary>
            public PolicySource RealSource { get; private set; }

            /// <summary>
            /// Initialize policy with valid data.
            /// </summary>
            /// <param name="value">Policy value data.</param>
            /// <param name="hResult">Valid HRESULT value.</param>
            internal PolicyValue(T value, int hResult)
            {
                // Null values are never wrapped. Readers use a null PolicyValue to mean "not
                // found" instead.
                if (value == null)
                    throw new ArgumentNullException("value");

                Value = value;

                // The HRESULT constants double as source codes: 0 is group policy, 1 is local
                // setting, 2 is default.
                if (hResult == gpoValueHResult) RealSource = PolicySource.AppliedGroupPolicy;
                else if (hResult == localValueHResult) RealSource = PolicySource.LocalSetting;
                else if (hResult == defaultValueHResult) RealSource = PolicySource.DefaultPolicy;
                else throw new System.ArgumentOutOfRangeException(String.Format("Unknow {0} value: {1}", "hResult", hResult), "hResult");

                NorteNor.DP.Trace.Message("Value: " + value);
                NorteNor.DP.Trace.Message("HResult: " + hResult);
            }

            /// <summary>
            /// Initialize policy with valid data.
            /// </summary>
            /// <param name="value">Policy value data.</param>
            /// <param name="realSource">Source of the policy value.</param>
            internal PolicyValue(T value, PolicySource realSource)
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                Value = value;

                RealSource = realSource;
            }
        }

        #endregion
    }

}
