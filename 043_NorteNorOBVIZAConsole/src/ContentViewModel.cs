/*
 * Hosts one active extension at a time and builds a two-level menu from extensions resolved out of
 * the container. The menu is filled in OnInitialize, so Configure(true) must run before the first
 * activation. While the screen is active, it listens to the navigation manager and keeps
 * SelectedMenuItem matched to the current extension id. Menu clicks, GoHome and closing the active
 * item all navigate through the same navigation manager.
 */
using Autofac;
using Caliburn.Micro;
using NorteNor.OBVIZA.Console.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace NorteNor.OBVIZA.Console
{
	[Extension("F06BF41A-882D-42B5-9C30-8948F62555F3", "Root")]
	public class ContentViewModel : Conductor<IExtension>.Collection.OneActive, IExtension
	{
		private readonly NavigationManager navigationManager;
		private readonly IApplicationContext applicationContext;
		private readonly IWindowManager windowManager;
		private readonly IComponentContext componentContext;

		private Screen _header;
		private string _goBackDisplayName;
		private bool _isMenuSupported;
		private MenuItem _selectedMenuItem;
		private Conductor<object>.Collection.OneActive menuItemsConductor;

		public ContentViewModel(INavigationManager navigationManager, IApplicationContext applicationContext, IWindowManager windowManager, IComponentContext componentContext)
		{
			// The cast requires the concrete NavigationManager, so any other INavigationManager
			// implementation throws InvalidCastException here.
			this.navigationManager = (NavigationManager)navigationManager;
			this.applicationContext = applicationContext;
			this.windowManager = windowManager;
			this.componentContext = componentContext;

			Ctor();
		}

		public Screen Header
		{
			get { return _header; }
			private set
			{
				if (_header == value) return;
				_header = value;
				NotifyOfPropertyChange(() => Header);
			}
		}

		public string GoBackDisplayName
		{
			get { return _goBackDisplayName; }
			private set
			{
				if (_goBackDisplayName == value) return;
				_goBackDisplayName = value;
				NotifyOfPropertyChange(() => GoBackDisplayName);
			}
		}

		public bool IsMenuSupported
		{
			get { return _isMenuSupported; }
			private set
			{
				if (_isMenuSupported == value) return;
				_isMenuSupported = value;
				NotifyOfPropertyChange(() => IsMenuSupported);
			}
		}

		public MenuItem SelectedMenuItem
		{
			get { return _selectedMenuItem; }
			set
			{
				if (_selectedMenuItem == value) return;
				_selectedMenuItem = value;
				NotifyOfPropertyChange(() => SelectedMenuItem);
			}
		}

		public List<MenuItem> MenuItems { get; private set; }

		private void Ctor()
		{
			Header = new HeaderViewModel(applicationContext);
			// ConductWith ties the header's activation and deactivation to this screen's
			// lifecycle.
			Header.ConductWith(this);

			MenuItems = new List<MenuItem>();
			menuItemsConductor = new Conductor<object>.Collection.OneActive();
			// This conductor holds every menu entry's content, so that content follows this
			// screen's lifecycle.
			menuItemsConductor.ConductWith(this);
		}

		public void Configure(bool isMenuSupported)
		{
			IsMenuSupported = isMenuSupported;
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();

			// Configure only takes effect here if it was called before initialization; a later
			// call never loads the menu.
			if (IsMenuSupported)
			{
				LoadMenuItems();
			}

			// If several extensions share this id, the last one wins. If none is found or it has
			// no display name, the resource text is used.
			var gotoExtension = componentContext.Resolve<IEnumerable<Lazy<IExtension, ExtensionMetadata>>>().LastOrDefault(p => p.Metadata.Id == "E8DB6B0A-D1E1-451E-9C49-743417F98E18");
			GoBackDisplayName =
				(gotoExtension?.Value as IHaveDisplayName)?.DisplayName
				?? Resources.Content_GoBack;
		}

		protected override void OnActivate()
		{
			base.OnActivate();

			// Resyncs first, because navigation changes that happened while the screen was
			// inactive were not observed.
			RefreshSelectedMenuItem();

			navigationManager.PropertyChanged += NavigationManager_PropertyChanged;
		}

		protected override void OnDeactivate(bool close)
		{
			base.OnDeactivate(close);

			navigationManager.PropertyChanged -= NavigationManager_PropertyChanged;
		}

		public override void DeactivateItem(IExtension item, bool close)
		{
			// Requests for any item other than the active one are ignored.
			if (item == null || !item.Equals(ActiveItem)) return;

			// The item is dropped only if the close strategy allows it, and the view then returns
			// to the same extension GoHome targets.
			CloseStrategy.Execute(new[] { ActiveItem }, (canClose, items) =>
			{
				if (canClose)
				{
					ChangeActiveItem(null, close);
					navigationManager.NavigateToAsync("E8DB6B0A-D1E1-451E-9C49-743417F98E18");
				}
			});
		}

		private void LoadMenuItems()
		{
			var extensions1 = componentContext.Resolve<IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>>>().ToArray();
			// Children are the extensions whose ParentId equals a top-level entry's Id, each level
			// sorted by Order. Deeper levels are not built, and reading Value creates each
			// extension.
			foreach (var item1 in extensions1.Where(p => p.Metadata.ParentId == "30B2DCFE-86D5-42D5-BE6A-D05E6C4FE4D8").OrderBy(p => p.Metadata.Order))
			{
				var menuItem1 = new MenuItem();
				menuItem1.Content = item1.Value;
				menuItem1.NavigateToExtensionId = item1.Metadata.NavigateToExtensionId;

				foreach (var item2 in extensions1.Where(p => p.Metadata.ParentId == item1.Metadata.Id).OrderBy(p => p.Metadata.Order))
				{
					var menuItem2 = new MenuItem();
					menuItem2.Content = item2.Value;
					menuItem2.NavigateToExtensionId = item2.Metadata.NavigateToExtensionId;

					menuItem1.Items.Add(menuItem2);
				}

				// A top-level entry with no children and no target is discarded.
				if (menuItem1.Items.Count > 0 || !string.IsNullOrEmpty(menuItem1.NavigateToExtensionId))
				{
					MenuItems.Add(menuItem1);
				}
			}

			// The conductor gets a flattened list: each parent's content, then its children's
			// content.
			foreach (var menuItem1 in MenuItems)
			{
				menuItemsConductor.Items.Add(menuItem1.Content);
				foreach (var menuItem2 in menuItem1.Items)
				{
					menuItemsConductor.Items.Add(menuItem2.Content);
				}
			}
		}

		private void RefreshSelectedMenuItem()
		{
			if (IsMenuSupported)
			{
				// Top-level items are searched before children, and the first target match wins.
				// If nothing matches, the previous selection is kept.
				var selectedMenuItem = MenuItems.Union(MenuItems.SelectMany(p => p.Items)).FirstOrDefault(p => p.NavigateToExtensionId == navigationManager.CurrentExtensionId);
				if (selectedMenuItem != null)
				{
					SelectedMenuItem = selectedMenuItem;
				}
			}
			else
			{
				SelectedMenuItem = null;
			}
		}

		private void NavigationManager_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(NavigationManager.CurrentExtensionId))
			{
				RefreshSelectedMenuItem();
			}
		}

		public async Task<bool?> NavigateTo(object content)
		{
			if (content == null)
			{
				throw new ArgumentNullException(nameof(content));
			}

			// Content is matched by reference. Null is returned when no item matches or the match
			// has no target.
			var menuItem = MenuItems.Union(MenuItems.SelectMany(p => p.Items)).FirstOrDefault(p => p.Content == content);
			if(menuItem?.NavigateToExtensionId == null)
			{
				return null;
			}

			return await navigationManager.NavigateToAsync(menuItem.NavigateToExtensionId);
		}

		public void GoHome()
		{
			navigationManager.NavigateToAsync("E8DB6B0A-D1E1-451E-9C49-743417F98E18");
		}

		public IWindowManager GetWindowManager()
		{
			return windowManager;
		}

		public class MenuItem
		{
			public object Content { get; internal set; }

			public string NavigateToExtensionId { get; internal set; }

			public List<MenuItem> Items { get; } = new List<MenuItem>();
		}
	}
}
