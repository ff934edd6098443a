/*
 * Root conductor for the security setup steps: Configure loads the step extensions and activates
 * the first, and NavigateToAsync handles two special ids by asking the navigation manager for the
 * neighbouring step's id. It records each requested id in LastNavigateToId before navigating,
 * which is what the view reads to choose its slide direction. Steps are matched between Items and
 * the metadata array by reference to the same Lazy values.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.OBVIZA.Console.Properties;

namespace NorteNor.OBVIZA.Console.SecuritySetup
{
	[Extension("F06BF41A-882D-42B5-9C30-8948F62555F3", "Root")]
	public class SecuritySetupViewModel : Conductor<object>.Collection.OneActive, IExtension, INavigationExtension
	{
		private readonly IApplicationContext applicationContext;
		private readonly INavigationManager navigationManager;
		private readonly IWindowManager windowManager;
		/// <summary>
		/// Raises a change notification only when the id actually differs.
		/// </summary>
		private string _lastNavigateToId;
		private System.Lazy<IExtension, ExtensionMetadata>[] itemsWithMetadata;

		public SecuritySetupViewModel(IApplicationContext applicationContext, INavigationManager navigationManager, IWindowManager windowManager)
		{
			this.applicationContext = applicationContext;
			this.navigationManager = navigationManager;
			this.windowManager = windowManager;

			Ctor();
		}

		public string LastNavigateToId
		{
			get => _lastNavigateToId;
			private set
			{
				if (_lastNavigateToId == value) return;

				_lastNavigateToId = value;
				NotifyOfPropertyChange(nameof(LastNavigateToId));
			}
		}

	    private void Ctor()
        {

			this.DisplayName = Resources.SecuritySetup_DisplayName;
        }

		public void Configure(IEnumerable<System.Lazy<IExtension, ExtensionMetadata>> itemsWithMetadata)
		{
			if (itemsWithMetadata == null)
			{
				throw new System.ArgumentNullException(nameof(itemsWithMetadata));
			}

			// The metadata array keeps the step order and ids that NavigateToAsync needs later;
			// Items receives the created extension instances in the same order.
			this.itemsWithMetadata = itemsWithMetadata.ToArray();

			this.Items.AddRange(this.itemsWithMetadata.Select(p => p.Value));
			// With an empty list ActiveItem becomes null, which NavigateToAsync treats as "start
			// from an end".
			this.ActiveItem = this.Items.FirstOrDefault();
		}

		public async Task<bool> NavigateToAsync(NavigationArgs e)
		{
			if (e.Handled)
			{
				return true;
			}

			// Recorded before any navigation so the view sees the right id when ActiveItem
			// changes.
			LastNavigateToId = e.ExtensionId;

			if (e.ExtensionId == "E0FAF2AE-1F8F-4866-B98A-417D2BB41331")
			{
                e.Handled = true;

                if (ActiveItem == null)
				{
					return await this.navigationManager.NavigateToAsync(this.itemsWithMetadata[0].Metadata.Id);
				}

				if (ActiveItem == Items[Items.Count - 1])
				{
					// Operation completed. Do nothing.
					return false;
				}

				// Finds the metadata whose value is the item after the active one and navigates by
				// its id; with three steps and the second active, this targets the third.
				var nextItemWithMetadata = this.itemsWithMetadata.First(p => p.Value == Items[Items.IndexOf(ActiveItem) + 1]);
				return await this.navigationManager.NavigateToAsync(nextItemWithMetadata.Metadata.Id);
			}

			if (e.ExtensionId == "4247C9E4-305F-4B01-BA31-8AF672626FFF")
			{
                e.Handled = true;

                // With no active item, moving back starts from the last step.
                if (ActiveItem == null)
				{
					return await this.navigationManager.NavigateToAsync(this.itemsWithMetadata[this.itemsWithMetadata.Length - 1].Metadata.Id);
				}

				if (ActiveItem == Items[0])
				{
					// Already at the first step. Do nothing.
					return false;
				}

				var previousItemWithMetadata = this.itemsWithMetadata.First(p => p.Value == Items[Items.IndexOf(ActiveItem) - 1]);
				return await this.navigationManager.NavigateToAsync(previousItemWithMetadata.Metadata.Id);
			}

			// Ids other than the two handled ones are reported as successful without doing
			// anything here.
			return true;
		}

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);

			((DefaultWindowManager)this.windowManager).DefaultPlacementTarget = view;
		}
	}
}
