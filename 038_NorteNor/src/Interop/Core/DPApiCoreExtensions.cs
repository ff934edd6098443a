using System;

namespace NorteNor.Interop.Core
{
    /// <summary>
    /// Reads and writes registered policies by key. The Try forms report a write that the
    /// policy's edit rights refuse as false instead of throwing.
    /// </summary>
    public static class DPApiCoreExtensions
    {
        public static T GetPolicyValue<T>(this IDPApiCore apiCore, string policyKey, T defaultValue)
        {
            var value = apiCore.GetPolicy(policyKey).Read(PolicySource.EffectivePolicy);
            return value == null ? defaultValue : (T)value;
        }

        public static void SetPolicyValue(this IDPApiCore apiCore, string policyKey, object value)
        {
            apiCore.GetPolicy(policyKey).Write(value);
        }

        public static void DeletePolicyValue(this IDPApiCore apiCore, string policyKey)
        {
            apiCore.GetPolicy(policyKey).Delete();
        }

        public static bool TrySetPolicyValue(this IDPApiCore apiCore, string policyKey, object value)
        {
            try
            {
                apiCore.SetPolicyValue(policyKey, value);
                return true;
            }
            catch (InvalidOperationException ex)
            {
                DP.Trace.Error(ex);
                return false;
            }
        }

        public static bool TryDeletePolicyValue(this IDPApiCore apiCore, string policyKey)
        {
            try
            {
                apiCore.DeletePolicyValue(policyKey);
                return true;
            }
            catch (InvalidOperationException ex)
            {
                DP.Trace.Error(ex);
                return false;
            }
        }
    }
}
