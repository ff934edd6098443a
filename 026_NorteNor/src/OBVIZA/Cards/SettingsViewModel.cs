/*
 * Lists enrolled cards whose data can be cleared, and edits one policy flag that locks on smart
 * card removal. On activation the screen reads the policy and its edit rights, opens an enrollment
 * scope and subscribes to its card added and removed events. Those events are moved to the UI
 * thread and wrapped in CardViewModel instances kept in allCards. Cards is the subset whose
 * CanClearData is true. Navigation creates the elevated settings object that Save and
 * RestoreDefaults call through, so both depend on NavigateToAsync having succeeded. Deactivation
 * disposes the elevated object and the scope, and isChanged drives the unsaved-changes prompt in
 * CanClose.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using Caliburn.Micro;
using static NorteNor.DP;
using NorteNor.OBVIZA.Cards.Properties;
using NorteNor.Interop;
using NorteNor.Interop.Cards;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Cards
{
    /// <summary>
    /// Attaches this screen under the tab screen id from CardsKnownIds, with order 2 among its
    /// siblings.
    /// </summary>
    [Extension("88C196D0-545E-4192-BBD0-E447D3165EC2", CardsKnownIds.TabScreen, Order = 2)]
    public class SettingsViewModel : Screen, IExtension, INavigationExtension
    {

        /// <summary>
        /// Wraps one IEnrollmentCard, mirrors its reader and connection state into Reader and
        /// CanClearData, and holds the PIN a user types for smart cards.
        /// </summary>
        public class CardViewModel : ScreenWithValidation, IValidatableObject
        {
            private string _automationName;
            private CredentialTypes _credentialType;
            private string _reader;
            private SecureString _pin;
            private bool _canClearData;

            public string AutomationName
            {
                get => _automationName;
                internal set
                {
                    if (_automationName == value) return;
                    _automationName = value;
                    NotifyOfPropertyChange(nameof(AutomationName));
                }
            }

            public CredentialTypes CredentialType
            {
                get => _credentialType;
                internal set
                {
                    if (_credentialType == value) return;
                    _credentialType = value;
                    NotifyOfPropertyChange(nameof(CredentialType));
                }
            }

            public string Reader
            {
                get => _reader;
                internal set
                {
                    if (_reader == value) return;
                    _reader = value;
                    NotifyOfPropertyChange(nameof(Reader));
                }
            }

            public SecureString Pin
            {
                get => _pin;
                set
                {
                    if (_pin == value) return;
                    _pin = value;
                    NotifyOfPropertyChange(nameof(Pin));
                    // Drops earlier validation results, so a stale PIN-required error goes away
                    // once the PIN changes; ClearData validates again before acting.
                    Validator.ResetAll();
                }
            }

            public bool CanClearData
            {
                get => _canClearData;
                internal set
                {
                    if (_canClearData == value) return;
                    _canClearData = value;
                    NotifyOfPropertyChange(nameof(CanClearData));
                }
            }

            internal IEnrollmentCard Card { get; private set; }

            public CardViewModel(IEnrollmentCard card)
            {
                Card = card;
                Card.PropertyChanged += Card_PropertyChanged;

                CredentialType = card.CardType;
                DisplayName = card.Name;
                // A null or empty card name falls back to the untitled resource string.
                if(string.IsNullOrEmpty(DisplayName))
                {
                    DisplayName = Properties.Resources.Enrollment_UntitledCard;
                }
                // Combines the type's display name and the card name, such as the smart card type
                // name followed by the untitled text.
                AutomationName = $"{CredentialType.ToDisplayName()} {DisplayName}";
                // Sets the initial Reader and CanClearData before any card event arrives.
                RefreshState();
            }

            private void RefreshState()
            {
                Reader = Card.ReaderName;
                // Clearing is offered only for connected cards of type ctNorteNorCard or
                // ctSmartCard (which needs its PIN). Other types, or a disconnected card, give
                // false.
                CanClearData = Card.IsConnected && (CredentialType == CredentialTypes.ctNorteNorCard || CredentialType == CredentialTypes.ctSmartCard);
            }

            /// <summary>
            /// Card events may be raised off the UI thread, so the refresh is marshalled there.
            /// Only ReaderName and IsConnected changes matter, and both rerun the same refresh.
            /// </summary>
            private void Card_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                Execute.OnUIThread(() =>
                {
                    if (e.PropertyName == nameof(IEnrollmentCard.ReaderName))
                    {
                        RefreshState();
                    }
                    else if (e.PropertyName == nameof(IEnrollmentCard.IsConnected))
                    {
                        RefreshState();
                    }
                });
            }

            /// <summary>
            /// Yields nothing for non-smart-card types. For ctSmartCard, a null or zero-length PIN
            /// yields exactly one result bound to Pin.
            /// </summary>
            public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
            {
                if (CredentialType == CredentialTypes.ctSmartCard)
                {
                    if (Pin == null || Pin.Length == 0)
                    {
                        yield return new ValidationResult(Properties.Resources.Settings_Validation_PinRequired, new[] { nameof(Pin) });
                    }
                }
            }
        }

        private readonly IWindowManager windowManager;
        private readonly IBusyManager busyManager;
        private readonly Interop.Cards.ICardsTokenProvider cardsTokenProvider;
        private readonly IApplicationContext applicationContext;
        /// <summary>
        /// Used by NavigateToAsync to create elevatedSettings each time the screen is navigated to.
        /// </summary>
        private readonly IElevationMoniker<ICardsElevatedSettings> elevatedSettingsMoniker;

        private ICollection<CardViewModel> _cards;
        private bool _lockOnSmartCardRemove;
        private bool _isLockOnSmartCardRemoveReadOnly;

        public SettingsViewModel(IWindowManager windowManager,
            IBusyManager busyManager,
            Interop.Cards.ICardsTokenProvider cardsTokenProvider,
            IApplicationContext applicationContext,
            IElevationMoniker<ICardsElevatedSettings> elevatedSettingsMoniker)
        {
            this.windowManager = windowManager;
            this.busyManager = busyManager;
            this.cardsTokenProvider = cardsTokenProvider;
            this.applicationContext = applicationContext;
            this.elevatedSettingsMoniker = elevatedSettingsMoniker;

            // Sets up allCards before any activation, so OnDeactivate and the card handlers can
            // rely on it being non-null.
            Ctor();
        }

        public ICollection<CardViewModel> Cards
        {
            get => _cards;
            private set
            {
                if (_cards == value) return;
                _cards = value;
                NotifyOfPropertyChange(nameof(Cards));
            }
        }

        /// <summary>
        /// isChanged is set only when the value really changes. OnActivate and RestoreDefaults also
        /// go through this setter, so each resets isChanged afterwards.
        /// </summary>
        public bool LockOnSmartCardRemove
        {
            get => _lockOnSmartCardRemove;
            set
            {
                if (_lockOnSmartCardRemove == value) return;
                _lockOnSmartCardRemove = value;
                NotifyOfPropertyChange(nameof(LockOnSmartCardRemove));
                isChanged = true;
            }
        }

        public bool IsLockOnSmartCardRemoveReadOnly
        {
            get => _isLockOnSmartCardRemoveReadOnly;
            private set
            {
                if (_isLockOnSmartCardRemoveReadOnly == value) return;
                _isLockOnSmartCardRemoveReadOnly = value;
                NotifyOfPropertyChange(nameof(IsLockOnSmartCardRemoveReadOnly));
            }
        }

        /// <summary>
        /// Created in NavigateToAsync and disposed in OnDeactivate; it stays null if creation
        /// failed.
        /// </summary>
        private IElevated<ICardsElevatedSettings> elevatedSettings;
        /// <summary>
        /// Every card reported by the scope, including those that cannot be cleared; Cards is
        /// filtered from it.
        /// </summary>
        private IList<CardViewModel> allCards;
        private Interop.Cards.IEnrollmentScope enrollmentScope;
        private bool isChanged;

        private void Ctor()
        {
            allCards = new List<CardViewModel>();

            DisplayName = Properties.Resources.Settings_DisplayName;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            // Reads the same policy id that RestoreDefaults reads back after restoring.
            var policy = Interop.Core.DPEnvironment.DPApiCore.GetPolicy("A5CC6FBE-77AD-4C45-81C1-74A2344D1667");
            // The effective value must be a boxed bool. Any other type throws InvalidCastException
            // here.
            LockOnSmartCardRemove = (bool)policy.Read(Interop.Core.PolicySource.Effective);
            // Without write rights the flag is read-only, and CanSave and CanRestoreDefaults both
            // become false.
            IsLockOnSmartCardRemoveReadOnly =
                !policy.EditRights.HasFlag(Interop.Core.PolicyEditRights.perWrite);

            // Handlers are attached before Activate, so cards the scope reports once it is active
            // reach OnCardAdded.
            enrollmentScope = cardsTokenProvider.GetEnrollmentScope(applicationContext.UserOperation);
            enrollmentScope.CardAdded += Scope_CardAdded;
            enrollmentScope.CardRemoved += Scope_CardRemoved;
            enrollmentScope.Activate();

            // Assigning LockOnSmartCardRemove above marked the screen changed, so the flag is
            // reset here.
            isChanged = false;
        }
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);

            // Released here so that the next navigation creates a fresh elevated instance.
            if (elevatedSettings != null)
            {
                elevatedSettings.Dispose();
                elevatedSettings = null;
            }

            // Detaches the handlers first so no card event reaches this screen while the scope is
            // shutting down.
            if (enrollmentScope != null)
            {
                enrollmentScope.CardAdded -= Scope_CardAdded;
                enrollmentScope.CardRemoved -= Scope_CardRemoved;
                enrollmentScope.Deactivate();
                enrollmentScope.Dispose();
                enrollmentScope = null;
            }

            // Only this screen's own handler is removed from each card view model before the list
            // is emptied.
            foreach (var card in allCards)
            {
                card.PropertyChanged -= OnCardPropertyChanged;
            }
            allCards.Clear();

            isChanged = false;
        }

        /// <summary>
        /// With unsaved changes, the result of the unsaved-changes dialog decides whether closing
        /// proceeds; otherwise the base behaviour applies.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            if (isChanged)
            {
                var unsavedChangedViewModel = new UnsavedChangedViewModel(windowManager);
                callback(unsavedChangedViewModel.ShowDialog());
            }
            else
            {
                base.CanClose(callback);
            }
        }

        /// <summary>
        /// Returns true only when the elevated instance was created. OperationCanceledException
        /// returns false silently, and any other exception is handled first and then also returns
        /// false.
        /// </summary>
        Task<bool> INavigationExtension.NavigateToAsync(NavigationArgs navigationArgs)
        {
            try
            {
                elevatedSettings = elevatedSettingsMoniker.Create();
                return Task.FromResult(true);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
            return Task.FromResult(false);
        }

        private void OnCardAdded(IEnrollmentCard card)
        {
            using (Trace.Hdr(this))
            {
                Trace.Message("ReaderName: {0}", card.ReaderName);
                Trace.Message("Name: {0}", card.Name);
                Trace.Message("IsEnrolled: {0}", card.IsEnrolled);
                Trace.Message("IsConnected: {0}", card.IsConnected);

                // The view model subscribes to the card itself; this screen only listens for its
                // CanClearData changes.
                var cardModel = new CardViewModel(card);
                cardModel.PropertyChanged += OnCardPropertyChanged;
                allCards.Add(cardModel);
                RefreshCollections();
            }
        }

        private void OnCardRemoved(IEnrollmentCard card)
        {
            using (Trace.Hdr(this))
            {
                Trace.Message("ReaderName: {0}", card.ReaderName);
                Trace.Message("Name: {0}", card.Name);
                Trace.Message("IsEnrolled: {0}", card.IsEnrolled);
                Trace.Message("IsConnected: {0}", card.IsConnected);

                // ToArray copies the matches first, because removing from allCards while
                // enumerating the Where query would throw InvalidOperationException. Matching is
                // by reference, so only the wrapper of this exact card object is removed.
                foreach (var cardModel in allCards.Where(p => ReferenceEquals(p.Card, card)).ToArray())
                {
                    cardModel.PropertyChanged -= OnCardPropertyChanged;
                    allCards.Remove(cardModel);
                }
                RefreshCollections();
            }
        }

        private void OnCardPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only CanClearData affects membership in Cards, so other property changes are
            // ignored.
            if(e.PropertyName == nameof(CardViewModel.CanClearData))
            {
                RefreshCollections();
            }
        }

        private void Scope_CardAdded(object sender, Interop.Cards.CardEventArgs e)
        {
            Execute.OnUIThread(() =>
            {
                // The cast throws InvalidCastException if the scope reports a card that is not an
                // IEnrollmentCard.
                OnCardAdded((IEnrollmentCard)e.Card);
            });
        }

        private void Scope_CardRemoved(object sender, Interop.Cards.CardEventArgs e)
        {
            Execute.OnUIThread(() =>
            {
                OnCardRemoved((IEnrollmentCard)e.Card);
            });
        }
        private void RefreshCollections()
        {
            // A new array every time, so the setter's reference check always notifies. For
            // example, three cards with one connected ctNorteNorCard give a list of one.
            Cards = allCards.Where(p => p.CanClearData).ToArray();
        }

        /// <summary>
        /// On success isChanged is cleared and a confirmation popup is shown. On failure the error
        /// is traced and rethrown, and isChanged stays true.
        /// </summary>
        public void Save()
        {
            using (Trace.Hdr(this))
            {
                try
                {
                    elevatedSettings.Instance.Save(LockOnSmartCardRemove);
                    isChanged = false;

                    var popupMessage = new PopupMessageViewModel(windowManager);
                    popupMessage.ConductWith(this);
                    popupMessage.Content = Properties.Resources.Settings_Message_Saved;
                    popupMessage.Show();
                }
                catch (Exception ex)
                {
                    Trace.Error(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Caliburn.Micro uses a Can-prefixed property as the guard for the action of the same
        /// name.
        /// </summary>
        public bool CanSave => !IsLockOnSmartCardRemoveReadOnly;

        public void RestoreDefaults()
        {
            using (Trace.Hdr(this))
            {
                try
                {
                    elevatedSettings.Instance.RestoreDefaults();
                    // Reads the restored effective value back, with false as the fallback. The
                    // setter marks a change, which the next line clears.
                    LockOnSmartCardRemove = Interop.Core.DPEnvironment.DPApiCore.GetPolicyValue<bool>("A5CC6FBE-77AD-4C45-81C1-74A2344D1667", false);
                    isChanged = false;

                    var popupMessage = new PopupMessageViewModel(windowManager);
                    popupMessage.ConductWith(this);
                    popupMessage.Content = Properties.Resources.Settings_Message_Restored;
                    popupMessage.Show();
                }
                catch (Exception ex)
                {
                    Trace.Error(ex);
                    throw;
                }
            }
        }

        public bool CanRestoreDefaults => !IsLockOnSmartCardRemoveReadOnly;

        public void Cancel()
        {
            TryClose();
        }

        /// <summary>
        /// Checks validation (the PIN for smart cards) and asks for confirmation. It then clears
        /// the card's data on a worker thread inside a busy scope, passing the PIN only for
        /// ctSmartCard.
        /// </summary>
        public async Task ClearData(CardViewModel cardViewModel)
        {
            if(!cardViewModel.Validator.ValidateAll())
            {
                return;
            }

            var messageBox = new MessageBoxViewModel(windowManager){
                Content = Properties.Resources.Settings_Message_ClearDataConfirm,
                Commands = {Properties.Resources.Button_Delete, Properties.Resources.Button_Cancel},
                CancelIndex = 1,
                IsDanger = true,
            };
            // ShowDialog gives the index of the chosen command: 0 is Delete, and Cancel (index 1)
            // or any other result stops here.
            if (messageBox.ShowDialog() != 0) return;

            try
            {
                // The busy scope ends before the popup is shown, so the busy state covers only the
                // clearing work.
                using (busyManager.GetBusyScope())
                {
                    if (cardViewModel.CredentialType == CredentialTypes.ctSmartCard)
                    {
                        await Task.Run(() => enrollmentScope.ClearData(cardViewModel.Card, cardViewModel.Pin));
                    }
                    else
                    {
                        await Task.Run(() => enrollmentScope.ClearData(cardViewModel.Card));
                    }
                }
                // The PIN is cleared only after a successful clear; the setter also resets
                // validation. After a failure the entered PIN is kept.
                cardViewModel.Pin = null;

                var popupMessage = new PopupMessageViewModel(windowManager);
                popupMessage.ConductWith(this);
                popupMessage.Content = Properties.Resources.Settings_Message_ClearDataSuccess;
                popupMessage.Show();
            }
            catch (Exception ex)
            {
                // Unlike Save and RestoreDefaults, errors here are handled and not rethrown to the
                // caller.
                ex.HandleException();
            }
        }
    }
}
