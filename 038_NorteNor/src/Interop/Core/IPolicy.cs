using System;

namespace NorteNor.Interop.Core
{
    public interface IPolicy
    {
        string Name { get; }
        PolicyEditRights EditRights { get; }
        object Read(PolicySource policySource);
        void Write(object value);
        void Delete();
    }

    public enum PolicySource
    {
        EffectivePolicy,
        Effective = EffectivePolicy,
        Any = EffectivePolicy,
        /// <summary>044 reads a SimplePolicy with it, which answers only the effective value.</summary>
        GroupPolicy = EffectivePolicy,
        AppliedGroupPolicy,
        LocalSetting,
        DefaultPolicy
    }

    [Flags]
    public enum PolicyEditRights
    {
        CanReadByUser = 0x1,
        CanReadByAdmin = 0x2,
        CanEditByUser = 0x4,
        CanEditByAdmin = 0x8,
        Edit = CanEditByUser | CanEditByAdmin,
        Write = Edit,
        perWrite = Edit,
        Full = CanReadByUser | CanReadByAdmin | Edit,
        /// <summary>Read and edited by administrators.</summary>
        Admin = 0x10 | CanReadByAdmin | CanEditByAdmin,
        /// <summary>Read by users, whose settings the policy manages.</summary>
        Manager = 0x20 | CanReadByUser,
        SimpleInterface = 0x40,
        PerUser = 0x80,
        Cached = 0x100,
        /// <summary>040 takes it for "an administrator may change the product's policy here" (lost under group policy).</summary>
        ProductPolicy = CanEditByAdmin,
        /// <summary>044 takes it for "an administrator may change it" (lost under group policy).</summary>
        ForceReadonly = CanEditByAdmin,
        /// <summary>Set by administrators for every user (037's allow-recovery policy, which its elevated policy saver writes).</summary>
        DistributeMandatory = 0x800 | CanReadByAdmin | CanEditByAdmin
    }

    /// <summary>
    /// How often the user is reminded during a nagging period. The policy store keeps it as an
    /// integer; no member is named by the code.
    /// </summary>
    public enum NaggingPeriodReminder
    {
    }

    public static class CurrentUserInformation
    {
        public static bool IsAdministrator()
        {
            using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
                return new System.Security.Principal.WindowsPrincipal(identity).IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// An elevated token is owned by another SID than the user's (the Administrators group).
        /// Where the runtime cannot tell the owner, an administrator counts as elevated.
        /// </summary>
        public static bool IsElevated()
        {
            using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
                try
                {
                    return identity.Owner != identity.User;
                }
                catch (NotImplementedException)
                {
                    return IsAdministrator();
                }
            }
        }
    }
}
