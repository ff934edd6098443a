// System.Diagnostics is imported outside the namespace so that Trace (NorteNor.DP's, imported
// inside it) is found before System.Diagnostics.Trace.
using System.Diagnostics;

namespace NorteNor.OBVIZA.Authentication
{
    using Autofac;
    using Caliburn.Micro;
    using NorteNor.Interop;
    using NorteNor.Interop.OBVIZA;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using static NorteNor.DP;

    /// <summary>
    /// Caliburn.Micro screen that turns the current policy list into CredentialItem entries, shows
    /// all their tiles at once and one page at a time, and passes selection changes to the user
    /// operation. Once IsAuthenticatedCore holds, it closes with a true result. It also registers
    /// itself as INavigationManager in its child scope, so extensions resolved there can ask it to
    /// switch entries.
    /// </summary>
    public class AuthenticationShellViewModel : Screen, INavigationManager
    {
        /// <summary>
        /// One selectable entry: a single credential type within one policy. A credential type that
        /// belongs to several policies gets one item per policy, and those items share the same
        /// tile and page objects.
        /// </summary>
        public class CredentialItem : PropertyChangedBase
        {
            private bool _isAuthenticated;
            /// <summary>
            /// Set by LoadPages and RefreshMarks from the user operation's verified flags;
            /// notification is raised only when the value actually flips.
            /// </summary>
            public bool IsAuthenticated
            {
                get
                {
                    return _isAuthenticated;
                }
                internal set
                {
                    if (_isAuthenticated == value) return;
                    _isAuthenticated = value;
                    NotifyOfPropertyChange(nameof(IsAuthenticated));
                }
            }

            /// <summary>
            /// Copied from the tile registration's metadata; Select prefers the higher value when
            /// other criteria tie.
            /// </summary>
            public int Order { get; internal set; }
            public CredentialTypes CredentialType { get; internal set; }
            /// <summary>
            /// The whole combined policy value this item came from; items with equal Policy form
            /// one group that shares PolicyDisplayName and is reported back through
            /// PrepareForClose.
            /// </summary>
            public CredentialTypes Policy { get; internal set; }
            public string PolicyDisplayName { get; internal set; }
            public object Tile { get; internal set; }
            /// <summary>
            /// Kept next to Tile so navigation and tracing can read the registration's Id and Order
            /// without touching the created object.
            /// </summary>
            internal Lazy<IExtension, CredentialExtensionMetadata> TileRegistration { get; set; }
            public object Page { get; internal set; }
            internal Lazy<IExtension, CredentialExtensionMetadata> PageRegistration { get; set; }
        }

        private readonly ILifetimeScope lifetimeScope;
        private readonly IPlatformProvider platformProvider;
        private ObservableCollection<CredentialItem> _items;
        private CredentialItem _selectedItem;
        private bool _isAuthenticated;
        private int _credentialAreaHeight;

        /// <summary>
        /// Exposed to extensions as IAuthenticationState through the child scope; its
        /// UserIdentified event is how identification mode learns who the user is.
        /// </summary>
        private AuthenticationState authenticationState;
        /// <summary>
        /// Tiles stay active together, while the pages conductor keeps only the selected page
        /// active; Ctor ties both to this screen's own activation and deactivation.
        /// </summary>
        private Conductor<object>.Collection.AllActive tilesConductor;
        private Conductor<object>.Collection.OneActive pagesConductor;
        private AuthenticationOptions options;

        /// <summary>
        /// Null in identification mode until OnIdentified adopts the identified user's operation,
        /// which is why most handlers test it before use.
        /// </summary>
        private IIntelUserOperationCore userOperation;
        private CredentialTypes[] currentPolicy;
        private Func<IUserOperation, CredentialTypes[]> authenticationPolicyFactory;
        /// <summary>
        /// Created in OnInitialize and disposed only when the screen is deactivated with close set,
        /// so a screen that is only deactivated keeps its resolved extensions.
        /// </summary>
        private ILifetimeScope childLifetimeScope;

        /// <summary>
        /// True only during the OnStateChanged call made from OnIdentified, which makes LoadPages
        /// close every old tile and page before activating the new ones.
        /// </summary>
        private bool reactivateOnLoad;
        /// <summary>
        /// Stops OnSelectedItemChanged from echoing a selection back to the user operation while
        /// OnIdentified selects the credential that identified the user.
        /// </summary>
        private bool isSilentSelection;
        /// <summary>
        /// Set by OnViewLoaded; OnStateChanged moves the selection only after this, so early state
        /// changes cannot select before the view exists.
        /// </summary>
        private bool isLoaded;

        public AuthenticationShellViewModel(ILifetimeScope lifetimeScope, IPlatformProvider platformProvider)
        {
            this.lifetimeScope = lifetimeScope;
            this.platformProvider = platformProvider;

            Ctor();
        }

        public ObservableCollection<CredentialItem> Items
        {
            get { return _items; }
            private set
            {
                if (_items == value) return;
                _items = value;
                NotifyOfPropertyChange(nameof(Items));
            }
        }

        public CredentialItem SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                using (Trace.Hdr(this, nameof(SelectedItem)))
                {
                    Trace.Message($"From: {_selectedItem?.PolicyDisplayName} To: {value?.PolicyDisplayName}");
                    if (_selectedItem == value)
                    {
                        Trace.Message("No change, returning");
                        return;
                    }
                    // Kept so OnSelectedItemChanged can deselect the previous credential after the
                    // field has changed.
                    var oldValue = _selectedItem;
                    _selectedItem = value;
                    Trace.Message("NotifyOfPropertyChange...");
                    NotifyOfPropertyChange(nameof(SelectedItem));
                    // The page is switched before the user operation hears about the new
                    // credential, so the matching page is already active when SelectCredential
                    // runs.
                    pagesConductor.ActivateItem(SelectedItem?.Page);
                    OnSelectedItemChanged(oldValue, _selectedItem);
                    Trace.Message("Done");
                }
            }
        }

        public bool IsAuthenticated
        {
            get
            {
                return _isAuthenticated;
            }
            private set
            {
                if (_isAuthenticated == value) return;
                _isAuthenticated = value;
                NotifyOfPropertyChange(nameof(IsAuthenticated));
            }
        }

        public int CredentialAreaHeight
        {
            get
            {
                return _credentialAreaHeight;
            }
            set
            {
                if (_credentialAreaHeight == value) return;
                _credentialAreaHeight = value;
                NotifyOfPropertyChange(nameof(CredentialAreaHeight));
            }
        }

        private void Ctor()
        {
            // The conductors follow this screen through ActivateWith and DeactivateWith, so they
            // need no activation calls of their own in OnActivate or OnDeactivate.
            authenticationState = new AuthenticationState();

            tilesConductor = new Conductor<object>.Collection.AllActive();
            tilesConductor.ActivateWith(this);
            tilesConductor.DeactivateWith(this);

            pagesConductor = new Conductor<object>.Collection.OneActive();
            pagesConductor.ActivateWith(this);
            pagesConductor.DeactivateWith(this);

            // A Caliburn.Micro BindableCollection, so Add and Clear in LoadPages raise
            // collection-change notifications for the bound view.
            Items = new BindableCollection<CredentialItem>();
        }

        /// <summary>
        /// Must run before the screen is initialized, because OnInitialize reads options and
        /// LoadPages reads currentPolicy. Returns true when no UI is needed: the user has enrolled
        /// credentials and either the policy is empty or the operation is already authenticated. In
        /// that case the authentication state is left unset; otherwise it is filled and false is
        /// returned.
        /// </summary>
        public bool ConfigureForAuthenticate(IUserOperation userOperation, CredentialTypes[] policy, AuthenticationOptions options)
        {
            using (Trace.Hdr(this))
            {
                if (userOperation == null) throw new ArgumentNullException(nameof(userOperation));
                if (policy == null) throw new ArgumentNullException(nameof(policy));
                if (options == null) throw new ArgumentNullException(nameof(options));

                // The cast throws InvalidCastException for an IUserOperation that does not also
                // implement IIntelUserOperationCore.
                this.userOperation = (IIntelUserOperationCore)userOperation;
                this.authenticationPolicyFactory = null;
                this.currentPolicy = policy;
                this.options = options;

                Trace.Message($"userOperation.UserName: {this.userOperation.UserName}");
                Trace.Message($"userOperation.EnrolledCredentials: {this.userOperation.EnrolledCredentials}");
                Trace.Message($"policy: {string.Join("; ", policy)}");

                if (IsAuthenticatedCore()) return true;

                authenticationState.UserOperation = userOperation;
                authenticationState.UserName = userOperation.UserName.SamName;

                // Authentication mode uses 100 for the credential area, against 180 in
                // ConfigureForIdentify.
                CredentialAreaHeight = 100;

                return false;
            }
        }

        /// <summary>
        /// No user is known yet, so LoadPages builds items from identificationPolicy without any
        /// enrollment filtering; the user arrives later through authenticationState.UserIdentified.
        /// </summary>
        public void ConfigureForIdentify(CredentialTypes[] identificationPolicy, Func<IUserOperation, CredentialTypes[]> authenticationPolicyFactory, AuthenticationOptions options)
        {
            if (identificationPolicy == null) throw new ArgumentNullException(nameof(identificationPolicy));
            if (authenticationPolicyFactory == null) throw new ArgumentNullException(nameof(authenticationPolicyFactory));
            if (options == null) throw new ArgumentNullException(nameof(options));

            this.userOperation = null;
            this.currentPolicy = identificationPolicy;
            this.authenticationPolicyFactory = authenticationPolicyFactory;
            this.options = options;

            authenticationState.UserName = options.DefaultUserName;
            authenticationState.UserOperation = null;

            CredentialAreaHeight = 180;
        }

        public IUserOperation GetUserOperation()
        {
            return userOperation;
        }

        protected override void OnInitialize()
        {
            using (Trace.Hdr(this))
            {
                base.OnInitialize();
                // The child scope must exist before LoadPages, which resolves every extension from
                // it, so those extensions can receive this screen and the shared state.
                childLifetimeScope = lifetimeScope.BeginLifetimeScope(builder =>
                {
                    builder.RegisterInstance(this).As<INavigationManager>();
                    builder.RegisterInstance(authenticationState).As<IAuthenticationState>();
                });
                // options is dereferenced here, so one of the configure methods must have run
                // first.
                if (!string.IsNullOrEmpty(options.Title)) DisplayName = options.Title;
                LoadPages();
            }
        }

        protected override void OnActivate()
        {
            using (Trace.Hdr(this))
            {
                base.OnActivate();

                // The user operation's events are wired only when one already exists; in
                // identification mode OnIdentified subscribes them later.
                authenticationState.UserIdentified += OnIdentifiedThreadUnsafe;

                if (userOperation != null)
                {
                    userOperation.VerifiedCredentialsChanged += OnAuthenticatedThreadUnsafe;
                    userOperation.StateChanged += OnStateChangedThreadUnsafe;
                    // Runs the normal state check at once, so a policy that changed since
                    // configuration reloads the items and an already satisfied state can close the
                    // screen.
                    OnStateChanged(new StateChangedArgs { IsPolicyChanged = true });
                }
            }
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Clearing the selection first lets OnSelectedItemChanged deselect the credential on
            // the user operation before the handlers are removed.
            SelectedItem = null;

            authenticationState.UserIdentified -= OnIdentifiedThreadUnsafe;

            if (userOperation != null)
            {
                userOperation.VerifiedCredentialsChanged -= OnAuthenticatedThreadUnsafe;
                userOperation.StateChanged -= OnStateChangedThreadUnsafe;
            }

            if (close) childLifetimeScope.Dispose();
        }

        protected override void OnViewLoaded(object view)
        {
            base.OnViewLoaded(view);
            isLoaded = true;
            // In authentication mode the user operation suggests the credential; Select ignores 0,
            // leaving nothing selected. In identification mode the first item is chosen.
            if (userOperation != null) Select(userOperation.GetNextCredential());
            else SelectedItem = Items.FirstOrDefault();
        }

        /// <summary>
        /// Rebuilds Items from currentPolicy and swaps the conductors' tiles and pages. A policy
        /// appears only if the user has enrolled all of its flags and every flag has both a page
        /// and a tile registration; otherwise the whole policy is dropped.
        /// </summary>
        private void LoadPages()
        {
            using (Trace.Hdr(this))
            {
                SelectedItem = null;
                Items.Clear();

                // Of the two parent ids kept here, the first marks page registrations and the
                // second marks tile registrations, as the lookups below use them.
                var viewRegistrations = childLifetimeScope.Resolve<IList<Lazy<IExtension, CredentialExtensionMetadata>>>()
                    .Where(t => t.Metadata.CredentialTypes != 0L)
                    .Where(t => t.Metadata.ParentId == "31183B31-37D0-4AFA-B581-FDAC3E3A239D" || t.Metadata.ParentId == "5DCAE828-9F33-4B7B-9E49-E26FC79961FB")
                    .ToArray();

                Trace.Message($"currentPolicy: {string.Join("; ", currentPolicy)}");
                Trace.Message($"reactivateOnLoad: {reactivateOnLoad}");
                if (userOperation != null) Trace.Message($"userOperation.EnrolledCredentials: {userOperation.EnrolledCredentials}");

                var itemsToSort = new List<CredentialItem>();
                foreach (var policy in currentPolicy.Distinct())
                {
                    // HasFlag(policy) requires every bit of the policy, so with enrolled flags
                    // 0b011 a policy 0b101 is skipped, while 0b001 is kept.
                    if (userOperation != null && !userOperation.EnrolledCredentials.HasFlag(policy))
                    {
                        Trace.Message($"policy {policy} is not enrolled -> skip");
                        continue;
                    }
                    var policyItems = new List<CredentialItem>();
                    foreach (var credentialType in policy.ToArray())
                    {
                        // FirstOrDefault takes the first matching registration, so registration
                        // order decides between extensions that cover the same credential type.
                        var pageRegistration = viewRegistrations.FirstOrDefault(p => p.Metadata.CredentialTypes.HasFlag(credentialType) && p.Metadata.ParentId == "31183B31-37D0-4AFA-B581-FDAC3E3A239D");
                        var tileRegistration = viewRegistrations.FirstOrDefault(p => p.Metadata.CredentialTypes.HasFlag(credentialType) && p.Metadata.ParentId == "5DCAE828-9F33-4B7B-9E49-E26FC79961FB");
                        if (pageRegistration == null || tileRegistration == null)
                        {
                            Trace.Message($"page or tile for {credentialType} not found -> skip");
                            // Clearing and breaking discards the partly built policy, so a policy
                            // never shows with only some of its credentials.
                            policyItems.Clear();
                            break;
                        }
                        var item = new CredentialItem
                        {
                            CredentialType = credentialType,
                            Policy = policy,
                            Order = tileRegistration.Metadata.Order,
                            PageRegistration = pageRegistration,
                            TileRegistration = tileRegistration
                        };
                        if (userOperation != null) item.IsAuthenticated = userOperation.VerifiedCredentials.HasFlag(credentialType);
                        policyItems.Add(item);
                    }
                    // Values are created only after the whole policy has passed its checks, so no
                    // extension is constructed for a dropped policy. Items that share a
                    // registration share its cached Lazy value.
                    foreach (var item in policyItems)
                    {
                        item.Page = item.PageRegistration.Value;
                        item.Tile = item.TileRegistration.Value;
                    }
                    itemsToSort.AddRange(policyItems);
                }

                // Sorted by policy, then by credential type within it; for example, policies 0b110
                // and 0b001 give the items 0b001, then 0b010, then 0b100.
                foreach (var item in itemsToSort.OrderBy(p => p.Policy).ThenBy(p => p.CredentialType)) Items.Add(item);
                foreach (var group in itemsToSort.GroupBy(p => p.Policy))
                {
                    // A policy's display name is the DisplayName of each of its tiles, joined with
                    // spaces; tiles without IHaveDisplayName add nothing.
                    var policyDisplayName = string.Join(" ", group.Select(p => p.Tile).OfType<IHaveDisplayName>().Select(p => p.DisplayName));
                    foreach (var item in group) item.PolicyDisplayName = policyDisplayName;
                }

                var oldTiles = tilesConductor.Items.ToArray();
                var oldPages = pagesConductor.Items.ToArray();

                tilesConductor.Items.Clear();
                pagesConductor.Items.Clear();

                // This path closes all old tiles and pages, even ones still in use, before the new
                // ones are activated.
                if (reactivateOnLoad)
                {
                    foreach (var tile in oldTiles) tile.TryDeactivate(close: true);
                    foreach (var page in oldPages) page.TryDeactivate(close: true);
                    foreach (var tile in Items.Select(p => p.Tile).Distinct()) tilesConductor.ActivateItem(tile);
                    // Pages are only added, not activated; SelectedItem activates one at a time.
                    pagesConductor.Items.AddRange(Items.Select(p => p.Page).Distinct());
                }
                else
                {
                    // This path activates the new tiles first, then closes only those old tiles
                    // and pages that are absent from the new set, so shared objects stay open.
                    foreach (var tile in Items.Select(p => p.Tile).Distinct()) tilesConductor.ActivateItem(tile);
                    pagesConductor.Items.AddRange(Items.Select(p => p.Page).Distinct());
                    foreach (var tile in oldTiles.Except(tilesConductor.Items)) tile.TryDeactivate(close: true);
                    foreach (var page in oldPages.Except(pagesConductor.Items)) page.TryDeactivate(close: true);
                }

                foreach (var item in itemsToSort)
                {
                    Trace.Message($"item: {item.CredentialType} / {item.Policy}");
                    Trace.Message($"item.Page: {item.PageRegistration.Metadata.Id} {item.Page.GetType().FullName}");
                    Trace.Message($"item.Tile: {item.TileRegistration.Metadata.Id} {item.Tile.GetType().FullName} {item.TileRegistration.Metadata.Order}");
                    Trace.Message($"item.IsAuthenticated: {item.IsAuthenticated}");
                }
            }
        }

        /// <summary>
        /// The checks run in order: no operation or nothing enrolled means not authenticated; an
        /// empty or all-zero policy then counts as satisfied; otherwise the operation's own
        /// IsAuthenticated decides.
        /// </summary>
        private bool IsAuthenticatedCore()
        {
            using (Trace.Hdr(this))
            {
                if (userOperation == null)
                {
                    Trace.Message("userOperation: null");
                    return false;
                }
                if (userOperation.EnrolledCredentials == 0L)
                {
                    Trace.Message("userOperation.EnrolledCredentials: None");
                    return false;
                }
                if (currentPolicy.Length == 0 || currentPolicy.All(p => p == 0L))
                {
                    Trace.Message("currentPolicy is empty");
                    return true;
                }
                if (userOperation.IsAuthenticated)
                {
                    Trace.Message("Authenticated");
                    return true;
                }
                Trace.Message("Not authenticated");
                return false;
            }
        }

        /// <summary>
        /// These three handlers may be raised off the UI thread, so each only queues the real
        /// handler through platformProvider.BeginOnUIThread.
        /// </summary>
        private void OnIdentifiedThreadUnsafe(object sender, UserIdentifiedEventArgs e)
        {
            platformProvider.BeginOnUIThread(() => OnIdentified(e));
        }

        private void OnAuthenticatedThreadUnsafe(object sender, CredentialsChangedEventArgs e)
        {
            platformProvider.BeginOnUIThread(() => OnAuthenticated(e));
        }

        private void OnStateChangedThreadUnsafe(object sender, StateChangedArgs e)
        {
            platformProvider.BeginOnUIThread(() => OnStateChanged(e));
        }

        /// <summary>
        /// Adopts the identified user's operation and subscribes to its events. It then selects the
        /// identifying credential without telling the operation, refreshes the marks, and reloads
        /// with full reactivation.
        /// </summary>
        private void OnIdentified(UserIdentifiedEventArgs e)
        {
            if (!IsActive) return;
            using (Trace.Hdr(this))
            {
                Trace.Message($"e.CredentialType: {e.CredentialType}");
                Trace.Message($"e.UserOperation.UserName: {e.UserOperation.UserName}");
                Trace.Message($"e.UserOperation.EnrolledCredentials: {e.UserOperation.EnrolledCredentials}");
                Trace.Message($"e.UserOperation.VerifiedCredentials: {e.UserOperation.VerifiedCredentials}");

                userOperation = (IIntelUserOperationCore)e.UserOperation;
                userOperation.VerifiedCredentialsChanged += OnAuthenticatedThreadUnsafe;
                userOperation.StateChanged += OnStateChangedThreadUnsafe;
                authenticationState.UserOperation = userOperation;

                // The selection is changed only when the identifying credential differs from the
                // current one.
                if (SelectedItem == null || SelectedItem.CredentialType != e.CredentialType)
                {
                    isSilentSelection = true;
                    Select(e.CredentialType);
                    isSilentSelection = false;
                }
                RefreshMarks();

                reactivateOnLoad = true;
                OnStateChanged(new StateChangedArgs { IsPolicyChanged = true });
                reactivateOnLoad = false;
            }
        }

        private void OnAuthenticated(CredentialsChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs the whole state check: refresh the marks, close on success, reload pages when the
        /// policy really changed, then move the selection to the next credential.
        /// </summary>
        private async void OnStateChanged(StateChangedArgs e)
        {
            using (Trace.Hdr(this))
            {
                if (!IsActive) return;
                RefreshMarks();
                if (IsAuthenticatedCore())
                {
                    // Unsubscribing before the one-second delay stops further state changes from
                    // starting a second close; IsActive is checked again because the screen may
                    // close during the wait.
                    userOperation.StateChanged -= OnStateChangedThreadUnsafe;
                    await Task.Delay(1000);
                    if (!IsActive) return;
                    IsAuthenticated = true;
                    // PrepareForClose writes the selected policy into options before
                    // TryClose(true) ends the screen.
                    PrepareForClose();
                    TryClose(true);
                    return;
                }

                // Captured before LoadPages, which clears SelectedItem, so the previous choice can
                // be restored below.
                var selectedCredentialType = SelectedItem?.CredentialType ?? 0L;

                if (e.IsPolicyChanged)
                {
                    Trace.Message("policy has changed");
                    var policy = userOperation.AuthenticationPolicy;
                    Trace.Message($"policy: {string.Join("; ", policy)}");
                    Trace.Message($"currentPolicy: {string.Join("; ", currentPolicy)}");
                    // SequenceEqual also compares order, so a reordered policy list triggers a
                    // reload.
                    if (!policy.SequenceEqual(currentPolicy))
                    {
                        Trace.Message("policy has really changed");
                        currentPolicy = policy;
                        LoadPages();
                    }
                }

                if (isLoaded)
                {
                    var nextCredentialType = userOperation.GetNextCredential();
                    // A next credential of 0 falls back to the earlier selection; for example,
                    // with 0b010 selected and no suggestion, the item for 0b010 is selected again
                    // after a reload.
                    Select(nextCredentialType == 0 ? selectedCredentialType : nextCredentialType);
                }
            }
        }

        private void OnSelectedItemChanged(CredentialItem oldValue, CredentialItem newValue)
        {
            using (Trace.Hdr(this))
            {
                // Silent selections and identification mode before any user is known leave the
                // user operation untouched.
                if (isSilentSelection || userOperation == null) return;
                if (oldValue != null)
                {
                    // Failures from the user operation are traced and dropped, so the UI selection
                    // stays as set even if the call throws.
                    try
                    {
                        Trace.Message($"IAuthOperation.DeselectCredential({oldValue.CredentialType})");
                        userOperation.DeselectCredential();
                    }
                    catch (Exception ex)
                    {
                        Trace.Error(ex);
                    }
                }
                if (SelectedItem == null) return;
                try
                {
                    Trace.Message($"IAuthOperation.SelectCredential({SelectedItem.CredentialType})");
                    userOperation.SelectCredential(SelectedItem.CredentialType);
                }
                catch (Exception ex)
                {
                    Trace.Error(ex);
                }
            }
        }

        /// <summary>
        /// Maps a credential value to the best matching item; 0 leaves the selection unchanged.
        /// </summary>
        private void Select(CredentialTypes credentialType)
        {
            using (Trace.Hdr(this))
            {
                Trace.Message($"Update selection: credentialType={credentialType}");
                if (credentialType == 0L)
                {
                    Trace.Message($"skip");
                    return;
                }
                // Only the first flag of a combined value is used, so 0b110 is treated as
                // whichever flag ToArray returns first.
                credentialType = credentialType.ToArray().FirstOrDefault();
                if (SelectedItem != null && SelectedItem.CredentialType == credentialType)
                {
                    Trace.Message("already selected");
                    return;
                }

                // Ranking: items in the current selection's policy come first (all items tie when
                // nothing is selected), then unverified before verified, since false sorts first,
                // then higher tile Order.
                var item = Items
                    .Where(p => p.CredentialType == credentialType)
                    .OrderByDescending(p => SelectedItem == null || p.Policy == SelectedItem.Policy)
                    .ThenBy(p => userOperation.VerifiedCredentials.HasFlag(p.CredentialType))
                    .ThenByDescending(p => p.TileRegistration.Metadata.Order)
                    .FirstOrDefault();

                if (item != null)
                {
                    Trace.Message($"SelectedItem: {item.CredentialType} / {item.Policy}");
                    SelectedItem = item;
                }
                else
                {
                    Trace.Message("Item to select not found. Select first.");
                    // When no item has this credential type, the first item is selected, or null
                    // when Items is empty.
                    SelectedItem = Items.FirstOrDefault();
                }
            }
        }

        private void RefreshMarks()
        {
            // Without a user operation every item's mark is cleared.
            var verifiedCredentials = userOperation?.VerifiedCredentials ?? 0L;
            foreach (var item in Items) item.IsAuthenticated = verifiedCredentials.HasFlag(item.CredentialType);
        }

        /// <summary>
        /// Reports the result through options: the selected item's policy and that policy's first
        /// flag, which need not be the selected credential itself.
        /// </summary>
        private void PrepareForClose()
        {
            if (SelectedItem == null) return;
            options.SelectedPolicy = SelectedItem.Policy;
            options.SelectedCredential = SelectedItem.Policy.ToArray().FirstOrDefault();
        }

        /// <summary>
        /// Starts the console executable from the directory of this assembly and closes the screen
        /// only if the start succeeded; any failure is traced and passed to HandleException.
        /// </summary>
        public void OpenConsole()
        {
            using (Trace.Hdr(this))
            {
                try
                {
                    Process.Start(new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(typeof(AuthenticationShellViewModel).Assembly.Location), "NorteNor.OBVIZA.Console.exe")));
                    TryClose();
                }
                catch (Exception ex)
                {
                    Trace.Error(ex);
                    ex.HandleException();
                }
            }
        }

        /// <summary>
        /// Looks up the extension id among pages first, then among tiles, and selects the item
        /// showing that object, preferring the current policy. Handled is set only on success; the
        /// result is always already completed.
        /// </summary>
        Task<bool> INavigationManager.NavigateToAsync(NavigationArgs navigationArgs)
        {
            var item = Items.Where(p => p.PageRegistration.Metadata.Id == navigationArgs.ExtensionId).Select(p => p.Page).FirstOrDefault() ?? Items.Where(p => p.TileRegistration.Metadata.Id == navigationArgs.ExtensionId).Select(p => p.Tile).FirstOrDefault();
            if (item == null) return Task.FromResult(false);
            CredentialItem itemToSelect = null;
            if (SelectedItem != null) itemToSelect = Items.FirstOrDefault(p => p.Policy == SelectedItem.Policy && (p.Tile == item || p.Page == item));
            if (itemToSelect == null) itemToSelect = Items.FirstOrDefault(p => p.Tile == item || p.Page == item);
            if (itemToSelect != null) SelectedItem = itemToSelect;
            else return Task.FromResult(false);
            navigationArgs.Handled = true;
            return Task.FromResult(true);
        }
    }
}
