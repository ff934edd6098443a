/*
 * Shows the launchable profiles as a name-sorted list that the user narrows by typing a search
 * string. From it the user either launches a chosen profile or starts the console executable that
 * sits beside this assembly, and the screen closes on success. The constructor builds the list
 * once and installs IsProfileAccepted as the view's filter. Each change to SearchText re-runs that
 * filter through itemsView.Refresh.
 */
using System;
using Caliburn.Micro;
using System.Windows.Data;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using NorteNor.Interop.PasswordManager;
using System.Diagnostics;
using System.IO;

namespace NorteNor.OBVIZA.PasswordManager
{
	public class DashboardViewModel : Caliburn.Micro.Screen
	{
		private readonly ICollectionView itemsView;
		private string _searchText;

		public IReadOnlyList<Profile> Profiles { get; private set; }

		public string SearchText
		{
			get
			{
				return this._searchText;
			}
			set
			{
                if (this._searchText == value)
                {
                    return;
                }

                this._searchText = value;
                this.NotifyOfPropertyChange(() => SearchText);
                // Refresh checks every item against the filter again; without it the list would
                // keep showing the matches for the old text.
                this.itemsView.Refresh();
            }
		}

		public bool IsDataExists { get; private set; }

		public DashboardViewModel(IReadOnlyList<Profile> profiles)
		{
			if (profiles == null)
			{
				throw new ArgumentNullException(nameof(profiles));
			}

			// Profiles whose CanLaunch is false are dropped here, so they never reach the view and
			// never count toward IsDataExists.
			this.Profiles = profiles.Where(p => p.CanLaunch).OrderBy(p => p.Name).ToList().AsReadOnly();
			this.IsDataExists = this.Profiles.Any();
			itemsView = CollectionViewSource.GetDefaultView(this.Profiles);
			itemsView.Filter = p => IsProfileAccepted((Profile)p);
		}

		public async Task Launch(Profile profile)
		{
			using (DP.Trace.Hdr(this))
			{
                try
                {
                    await profile.Launch();
                    // Reached only if Launch completes without throwing; on failure the exception
                    // is handled below and the screen stays open.
                    this.TryClose();
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    ex.HandleException();
                }
            }
        }

        public void OpenConsole()
        {
            using (DP.Trace.Hdr(this))
            {
                try
                {
                    // The executable path is built from the directory of this assembly's file, not
                    // from the current working directory.
                    var processStartInfo = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(typeof(DashboardViewModel).Assembly.Location), "NorteNor.OBVIZA.Console.exe"), "-extension:B54848C9-3A6F-4D23-B3A4-103F141E251E");
                    Process.Start(processStartInfo);
                    this.TryClose();
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                    ex.HandleException();
                }
            }
        }

        public bool IsProfileAccepted(Profile profile)
		{
			// A null or empty search accepts every profile. Otherwise a case-insensitive substring
			// test applies: "MAIL" accepts "Gmail", and a profile with no name is rejected.
			if (string.IsNullOrEmpty(SearchText))
			{
				return true;
			}

			if (!string.IsNullOrEmpty(profile.Name) && profile.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
			{
				return true;
			}

			return false;
		}
	}
}
