/*
 * Drives a tree-view menu inside a collapsible expander for a ContentViewModel and keeps the tree
 * selection and the view model's SelectedMenuItem in step in both directions. On load it builds
 * the tree from the view model's menu items through Caliburn.Micro view location and hooks tree
 * and item events. It also binds an Alt+Ctrl+Backspace gesture on the host window to GoHome. When
 * the user picks a tree item, the view model is asked to navigate, and the selection is rolled
 * back if navigation is refused. When the view model's selection changes, the tree selection moves
 * and the active content replays a fade and slide-in animation. The shared isSelecting flag stops
 * each path from reacting to changes the other path made.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Caliburn.Micro;

#pragma warning disable SA1600 // ElementsMustBeDocumented
#pragma warning disable 1570

namespace NorteNor.OBVIZA.Console
{
    /// <summary>
    /// Interaction logic for ContentView.xaml
    /// </summary>
    public partial class ContentView : UserControl
    {
        /// <summary>
        /// Static, so one command object is shared by every instance, and each loaded view binds it
        /// on its own host window.
        /// </summary>
        private static readonly RoutedCommand goHomeCommand = new RoutedCommand();

        /// <summary>
        /// Cached on the first load so the command and input bindings are added to the window only
        /// once, even if the view is loaded again.
        /// </summary>
        private Window window;
        /// <summary>
        /// True while code changes the selection itself, so TreeView_SelectedItemChanged ignores
        /// those changes instead of starting another navigation.
        /// </summary>
        private bool isSelecting;

        public ContentView()
        {
            this.InitializeComponent();
        }

        #region Events

        /// <summary>
        /// Assumes DataContext is already a ContentViewModel. The matching unsubscribe in
        /// ContentView_Unloaded keeps one subscription across repeated load and unload cycles.
        /// </summary>
        private void ContentView_Loaded(object sender, RoutedEventArgs e)
        {
            ((ContentViewModel)this.DataContext).PropertyChanged += ContentViewModel_SelectedMenuItemChanged;

            if (this.window is null)
            {
                this.window = Window.GetWindow(this);
                if (!(this.window is null))
                {
                    this.window.CommandBindings.Add(new CommandBinding(goHomeCommand, this.NavigateHomeCommand_Executed));
                    // Alt+Ctrl+Backspace anywhere in the window raises the home command.
                    this.window.InputBindings.Add(new InputBinding(goHomeCommand, new KeyGesture(Key.Back, ModifierKeys.Alt | ModifierKeys.Control)));
                }
            }
        }

        private void ContentView_Unloaded(object sender, RoutedEventArgs e)
        {
            ((ContentViewModel)this.DataContext).PropertyChanged -= ContentViewModel_SelectedMenuItemChanged;
        }

        private void ContentViewModel_SelectedMenuItemChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes to any other view-model property are ignored.
            if (e.PropertyName != "SelectedMenuItem")
            {
                return;
            }

            // During a tree click, isSelecting stays set across NavigateTo, so the tree is not
            // touched again and only the animation below runs.
            if (!this.isSelecting)
            {
                try
                {
                    this.isSelecting = true;
                    var viewModel = (ContentViewModel)this.DataContext;
                    var selectedMenuItem = viewModel.SelectedMenuItem;
                    if (selectedMenuItem == null)
                    {
                        return;
                    }

                    var oldItem = this.Menu.SelectedItem;
                    // Searches the top-level items and the children of top-level TreeViewItems,
                    // one level deep, matching by reference on DataContext. If nothing matches,
                    // newItem is null and TrySelectItem ignores it.
                    FrameworkElement newItem = this.Menu.Items.Cast<FrameworkElement>().Union(this.Menu.Items.OfType<TreeViewItem>().SelectMany(p => p.Items.Cast<FrameworkElement>())).FirstOrDefault(p => p.DataContext == selectedMenuItem.Content);

                    // The old item is deselected first so the new selection is the one left
                    // standing.
                    TrySelectItem(oldItem, false);
                    TrySelectItem(newItem, true);

                    foreach (var tvItem in Menu.Items.OfType<TreeViewItem>())
                    {
                        if (tvItem.Items.Contains(newItem))
                        {
                            // With the expander open, the parent is expanded to show the selected
                            // child. With it closed, the parent itself is selected to stand for
                            // the child.
                            if (Expander.IsExpanded)
                            {
                                tvItem.IsExpanded = true;
                            }
                            else
                            {
                                this.isSelecting = true;
                                tvItem.IsSelected = true;
                                this.isSelecting = false;
                            }
                        }
                    }
                }
                finally
                {
                    // Also runs on the early return above, so the flag can never stay stuck at
                    // true.
                    this.isSelecting = false;
                }
            }

            // The content slides up from 50 units to 0 over 250 ms while its opacity rises from 0
            // to 1 over 200 ms.
            var slideInAnimation = new DoubleAnimation(50, 0.0, new Duration(TimeSpan.FromMilliseconds(250)));
            slideInAnimation.EasingFunction = new CircleEase { EasingMode = EasingMode.EaseOut };

            var fadeInAnimation = new DoubleAnimation(0, 1.0, new Duration(TimeSpan.FromMilliseconds(200)));
            fadeInAnimation.EasingFunction = new CircleEase { EasingMode = EasingMode.EaseInOut };

            // Passing null first clears any running animation, so each change restarts the effect
            // from its start value.
            this.ActiveItem.BeginAnimation(OpacityProperty, null);
            this.ActiveItem.BeginAnimation(OpacityProperty, fadeInAnimation);

            this.ActiveItemTranslate.BeginAnimation(TranslateTransform.YProperty, null);
            this.ActiveItemTranslate.BeginAnimation(TranslateTransform.YProperty, slideInAnimation);
        }

        private void TreeView_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = (ContentViewModel)this.DataContext;

            // The menu is empty only on the first load. On later loads the built items are kept
            // and only the selection is restored.
            if (this.Menu.Items.Count == 0)
            {
                foreach (var topItem in viewModel.MenuItems)
                {
                    // attach views
                    var viewTop = CreateView(topItem.Content);
                    this.Menu.Items.Add(viewTop);

                    // select initial item
                    if (topItem == viewModel.SelectedMenuItem)
                    {
                        // This selection happens before SelectedItemChanged is hooked at the end
                        // of the method, so it does not start a navigation.
                        TrySelectItem(viewTop, true);
                    }

                    // Only views that accept children, such as a TreeViewItem, get views for the
                    // child menu items.
                    if (viewTop is IAddChild viewTopAdd)
                    {
                        foreach (var childItem in topItem.Items)
                        {
                            var viewChild = CreateView(childItem.Content);
                            viewTopAdd.AddChild(viewChild);

                            // select initial item
                            if (childItem == viewModel.SelectedMenuItem)
                            {
                                // A selected child marks its parent view as selected, so the
                                // collapsed menu shows which branch is active.
                                TrySelectItem(viewTop, true);
                            }
                        }
                    }
                }

                foreach (var item in this.Menu.Items.OfType<TreeViewItem>())
                {
                    // Only top-level TreeViewItems get the click and expand handlers.
                    item.MouseLeftButtonUp += this.TreeViewItem_MouseLeftButtonUp;
                    item.Expanded += this.TreeViewItem_Expanded;
                }
            }
            else
            {
                foreach (var item in viewModel.MenuItems)
                {
                    var view = this.Menu.Items.OfType<TreeViewItem>().FirstOrDefault(p => p.DataContext == item.Content);
                    if (view is null)
                    {
                        // Stops at the first menu item that has no matching view.
                        break;
                    }

                    if (item == viewModel.SelectedMenuItem)
                    {
                        TrySelectItem(view, true);
                        break;
                    }

                    foreach (var childItem in item.Items)
                    {
                        if (childItem == viewModel.SelectedMenuItem)
                        {
                            TrySelectItem(view, true);
                        }
                    }
                }
            }

            // TreeView_Unloaded removes this handler, so each load leaves exactly one
            // subscription.
            this.Menu.SelectedItemChanged += this.TreeView_SelectedItemChanged;
        }

        private void TreeView_Unloaded(object sender, RoutedEventArgs e)
        {
            this.Menu.SelectedItemChanged -= this.TreeView_SelectedItemChanged;
            // Collapses every level and closes the expander so the next load starts with the menu
            // closed.
            CollapseTreeView(this.Menu);
            this.Expander.IsExpanded = false;
        }

        private async void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this.isSelecting)
            {
                return;
            }

            // Ignores selection changes to null or to items that are not TreeViewItems.
            if (!(e.NewValue is TreeViewItem newItem))
            {
                return;
            }

            try
            {
                this.isSelecting = true;
                // The nullable result decides what happens: null leaves the selection as it is,
                // true closes the expander, and false restores the previous selection.
                var isNavigated = await ((ContentViewModel)this.DataContext).NavigateTo(newItem.DataContext);
                if (!(isNavigated is null))
                {
                    // Yields to the dispatcher so the code below runs after the current selection
                    // change has been processed.
                    await Task.Yield();
                    if (isNavigated.Value)
                    {
                        this.Expander.IsExpanded = false;
                    }
                    else
                    {
                        // Restores the previous item. isSelecting is still true here, so this
                        // selection change does not trigger another NavigateTo.
                        TrySelectItem(e.NewValue, false);
                        TrySelectItem(e.OldValue, true);
                    }
                }
            }
            finally
            {
                this.isSelecting = false;
            }
        }

        private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
        {
            var expandedItem = (TreeViewItem)sender;
            // An item with no children is collapsed again at once.
            if (expandedItem.Items.Count == 0)
            {
                expandedItem.IsExpanded = false;
                return;
            }

            var viewModel = (ContentViewModel)this.DataContext;
            // Reselects the child that matches the current menu item, so the opened branch shows
            // where the user is.
            foreach (var tvi in expandedItem.Items.OfType<TreeViewItem>())
            {
                if (tvi.DataContext == viewModel.SelectedMenuItem.Content)
                {
                    this.isSelecting = true;
                    tvi.IsSelected = true;
                    this.isSelecting = false;
                }
            }

            // Collapses every other top-level item, so only one branch is open at a time.
            foreach (var tvi in this.Menu.Items.OfType<TreeViewItem>())
            {
                if (tvi != expandedItem)
                {
                    tvi.IsExpanded = false;
                }
            }

            this.Expander.IsExpanded = true;
        }

        private void TreeViewItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var sendingItem = (TreeViewItem)sender;
            // Clicking an item that is already selected does not raise SelectedItemChanged, so
            // this handler opens its children instead. The Source check ignores clicks that bubble
            // up from a child.
            if ((sendingItem.Items.Count > 0) && (sendingItem == e.Source) && sendingItem.IsSelected)
            {
                sendingItem.IsExpanded = true;
                this.Expander.IsExpanded = true;
            }
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            // Closing the expander collapses every level of the tree.
            CollapseTreeView(this.Menu);
        }

        private void Expander_LostFocus(object sender, RoutedEventArgs e)
        {
            // Closes only when focus has left the expander entirely, not when it moves between
            // elements inside it.
            if (!this.Expander.IsKeyboardFocusWithin)
            {
                this.Expander.IsExpanded = false;
            }
        }

        #endregion

        #region Helpers

        private static object CreateView(object viewModel)
        {
            // Caliburn.Micro finds the view for the model by convention and then binds the two, so
            // the returned object is ready to add to the tree.
            var view = ViewLocator.LocateForModel(viewModel, null, null);
            ViewModelBinder.Bind(viewModel, view, null);
            return view;
        }

        private static void TrySelectItem(object item, bool isSelected)
        {
            // Null or non-TreeViewItem values are ignored.
            if (item is TreeViewItem tvItem)
            {
                tvItem.IsSelected = isSelected;
            }
        }

        private static void CollapseTreeView(ItemsControl item)
        {
            // Recurses through every depth of nested TreeViewItems.
            foreach (var tvItem in item.Items.OfType<TreeViewItem>())
            {
                tvItem.IsExpanded = false;
                CollapseTreeView(tvItem);
            }
        }

        private void ActiveItem_Loaded(object sender, RoutedEventArgs e)
        {
            ((DefaultWindowManager)((ContentViewModel)this.DataContext).GetWindowManager()).DefaultPlacementTarget = sender;
        }

        private void ActiveItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // The event is marked handled only when focus actually moved, so other handlers still
            // see the click otherwise.
            if (this.ActiveItem.Focus())
            {
                e.Handled = true;
            }
        }
        #endregion

        #region Commands
        private void NavigateHomeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The binding lives on the window, so this check keeps a hidden or unloaded view from
            // navigating home.
            if (this.IsLoaded && this.IsVisible)
            {
                ((ContentViewModel)this.DataContext).GoHome();
            }
        }
        #endregion
    }
}
