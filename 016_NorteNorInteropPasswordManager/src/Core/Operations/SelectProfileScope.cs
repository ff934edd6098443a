/*
 * Lets a caller choose a profile from a non-empty list, run as a PasswordManagerOperation. The
 * caller sets SelectedProfile between Begin and Commit. Commit passes the choice to the selector,
 * and Rollback tells the selector to cancel.
 */
namespace NorteNor.Interop.PasswordManager.Core.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    internal class SelectProfileScope : PasswordManagerOperation, ISelectProfileScope
    {
        private readonly IProfileSelector profileSelector;

        public SelectProfileScope(IProfileSelector profileSelector, IReadOnlyList<Profile> profiles, bool allowNew)
        {
            if (profileSelector == null)
            {
                throw new ArgumentNullException("profileSelector");
            }

            if (profiles == null)
            {
                throw new ArgumentNullException("profiles");
            }

            if (profiles.Count == 0)
            {
                throw new ArgumentException("Profiles list should be none empty.");
            }

            this.Profiles = profiles;
            this.AllowNew = allowNew;
            this.profileSelector = profileSelector;
        }

        /// <summary>
        /// Not checked against Profiles; any profile object, or null, is passed on as it is.
        /// </summary>
        public Profile SelectedProfile { get; set; }

        public bool AllowNew { get; private set; }

        public IReadOnlyList<Profile> Profiles { get; private set; }

        protected override Task CommitCore()
        {
            // Null is let through only when AllowNew is set. With AllowNew false and no choice
            // made, Commit throws and the operation stays open for another Commit or a Rollback.
            if (!AllowNew && SelectedProfile == null)
            {
                throw new InvalidOperationException("New profile selecting not allowed. You should select existing profile.");
            }

            this.profileSelector.SelectProfile(this.SelectedProfile);

            return base.CommitCore();
        }

        protected override void RollbackCore()
        {
            this.profileSelector.CancelOperation();
        }
    }
}
