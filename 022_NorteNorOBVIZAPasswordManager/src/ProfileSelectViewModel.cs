/*
 * Lets the user pick an existing profile or ask for a new one, and hands the choice back through
 * an ISelectProfileScope. The scope supplies the profiles and whether a new one is allowed. Each
 * action sets scope.SelectedProfile, awaits scope.Commit, and closes with a true result only if
 * Commit does not throw; otherwise the screen stays open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

using NorteNor.Interop.PasswordManager;
using NorteNor.Toolkit;
using NorteNor.OBVIZA.PasswordManager.Properties;
using NorteNor.Toolkit.Wpf;

namespace NorteNor.OBVIZA.PasswordManager
{
    public class ProfileSelectViewModel : Caliburn.Micro.Screen
    {
        public bool CanCreateNew { get; private set; }
        public Profile SelectedProfile { get; set; }
        public IEnumerable<Profile> Profiles { get; private set; }
        readonly ISelectProfileScope scope;

        public ProfileSelectViewModel(ISelectProfileScope scope)
        {
            if (scope == null)
            {
                throw new ArgumentNullException(nameof(scope));
            }

            this.scope = scope;

            this.Profiles = scope.Profiles;
            // The first profile is preselected, or null when the scope offers none.
            this.SelectedProfile = this.Profiles.FirstOrDefault();
            this.CanCreateNew = scope.AllowNew;

            DisplayName = Resources.ProfileSelect_DisplayName;
        }

        public async Task SelectExists()
        {
            try
            {
                this.scope.SelectedProfile = this.SelectedProfile;
                await this.scope.Commit();
                this.TryClose(true);
            }
            catch (Exception ex)
            {
                DP.Trace.Error(ex);
                ex.HandleException();
            }
        }

        public async Task CreateNew()
        {
            try
            {
                // A null selection is what tells the scope that a new profile was requested.
                this.scope.SelectedProfile = null;
                await this.scope.Commit();
                this.TryClose(true);
            }
            catch (Exception ex)
            {
                DP.Trace.Error(ex);
                ex.HandleException();
            }
        }

        /// <summary>
        /// Closes without touching the scope or calling Commit.
        /// </summary>
        public void Cancel()
        {
            this.TryClose();
        }
    }
}
