/*
 * Password change run as a PasswordManagerOperation over one profile. The constructor copies the
 * length limits and complexity out of the policy for callers to read. Validate asks the changer to
 * check the profile against the policy, Commit hands the profile and policy to the changer, and
 * Rollback tells the changer to cancel. The base class makes Commit and Rollback require a prior
 * Begin.
 */
namespace NorteNor.Interop.PasswordManager.Core.Operations
{
    using System;
    using System.Collections.Generic;

    using Data;

    internal class ChangePasswordScope : PasswordManagerOperation, IChangePasswordScope
    {
        private readonly PasswordPolicyPrivate passwordPolicy;
        private readonly IPasswordChanger passwordChanger;

        public ChangePasswordScope(Profile profile, PasswordPolicyPrivate passwordPolicy, IPasswordChanger passwordChanger)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            if (passwordPolicy == null)
            {
                throw new ArgumentNullException("passwordPolicy");
            }

            if (passwordChanger == null)
            {
                throw new ArgumentNullException("passwordChanger");
            }

            this.passwordChanger = passwordChanger;
            this.Profile = profile;
            this.passwordPolicy = passwordPolicy;
            MinLength = passwordPolicy.MinLength;
            MaxLength = passwordPolicy.MaxLength;
            Complexity = passwordPolicy.Complexity;
            // A policy marked as required rules out a caller's own policy.
            IsCustomPolicyAllowed = !passwordPolicy.IsRequired;
        }

        public Profile Profile { get; private set; }

        public int MinLength { get; private set; }

        public int MaxLength { get; private set; }

        public PasswordComplexity Complexity { get; private set; }

        public bool IsCustomPolicyAllowed { get; private set; }

        public IReadOnlyDictionary<Field, string> Validate()
        {
            // Returns the changer's findings for this profile under the stored policy, keyed by
            // field; nothing is changed here.
            return this.passwordChanger.ValidateProfile(Profile, passwordPolicy);
        }

        protected override System.Threading.Tasks.Task CommitCore()
        {
            // The changer call is synchronous; the task returned is the base class's already
            // completed one.
            this.passwordChanger.ChangePassword(Profile, passwordPolicy);
            return base.CommitCore();
        }

        protected override void RollbackCore()
        {
            this.passwordChanger.CancelOperation();
        }
    }
}
