/*
 * Exposes to COM, under a fixed GUID, a contract for setting logon policy values per policy key,
 * the recovery-question permission and saving options, then saving or deleting policies.
 */
using System.Runtime.InteropServices;

namespace NorteNor.OBVIZA.Management
{
    [ComVisible(true)]
    [Guid("B3F25F7A-0500-47F8-A432-12511A8CA50B")]
    public interface IPolicySaver
    {
        void SetPolicy(string policyKey, ulong[] logonPolicy);
        void SetNaggingPeriod(string policyKey, object enforcementDate);
        void SetNaggingPeriodReminder(string policyKey, object naggingPeriodReminder);
        void SetAllowRecoveryQuestions(bool value);
        void Save();
        void Delete(string policyKey);
        void SetSavingOptions( bool resetSystem );
    }
}
