using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Cards;
using NorteNor.Interop.Core;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.Cards;
using TalleLia;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;
using static Security.Tests.Wait;

namespace Security.Tests.Cards
{
    /// <summary>
    /// The cards plug-in (026): its sign-in panes and settings page on the cards token provider,
    /// over the card engine stand-in (TalleLia) and the DPFPApi stand-in.
    /// </summary>
    [Collection("DPApiCore")]
    public class CardsTests : IDisposable
    {
        private const string Reader = "Reader 0";
        private readonly IDPApiCore core;
        private readonly IUserOperation operation;
        private readonly ModuleContext context = new ModuleContext();
        private readonly CardsTokenProvider provider = new CardsTokenProvider();

        public CardsTests()
        {
            Fresh();
            core = DPEnvironment.DPApiCore = new DPApiCore();
            DPEnvironment.UserOperationFactory = new UserOperationFactory();
            core.RegisterPolicyCards();
            operation = core.CreateUser(NewUserName(), Secure(Password));
            ExceptionHandlingExtensions.WindowManager = context;
            CardReader.Connect(Reader);
        }

        public void Dispose()
        {
            CardReader.Disconnect(Reader);
            CardReader.Disconnect("Reader 1");
            ExceptionHandlingExtensions.WindowManager = null;
            operation.Dispose();
            core.Dispose();
            DPEnvironment.DPApiCore = null;
            DPEnvironment.UserOperationFactory = null;
        }

        /// <summary>A card of the kind, enrolled for the test's user, then taken out.</summary>
        private Card Enrolled(CredentialTypes kind, string pin)
        {
            var card = new Card((uint)kind, Guid.NewGuid().ToByteArray(), pin);
            using (var scope = provider.GetEnrollmentScope(operation))
            {
                scope.Activate();
                CardReader.Insert(Reader, card);
                scope.Enroll(scope.Cards.Single(), pin == null ? null : Secure(pin));
            }
            CardReader.Remove(Reader);
            return card;
        }

        [Fact]
        public async Task SmartCardSignsInWithItsPinOnlyAndLeavesWhenRemoved()
        {
            var card = Enrolled(CredentialTypes.SmartCard, "2468");
            var tile = new AuthenticationTileViewModel(null);
            var pane = new AuthenticationSmartViewModel(context, null, provider, new DefaultPlatformProvider(), context, new UserOperationFactory(), tile);
            ((IActivate)tile).Activate();
            ((IActivate)pane).Activate();
            Assert.Equal(AuthenticationViewModelBase.IdentifyState, pane.State);
            CardReader.Insert(Reader, card);
            Assert.NotNull(pane.SelectedCard);

            pane.UserName = operation.UserName.DomainName + "\\";
            pane.Pin = Secure("2468");
            await pane.EnterPin();
            Assert.NotEmpty(pane.GetErrors(nameof(pane.UserName)).Cast<object>());

            pane.UserName = operation.UserName.GetFullSamName();
            pane.Pin = Secure("1357");
            await pane.EnterPin();
            Assert.NotEmpty(pane.GetErrors(nameof(pane.Pin)).Cast<object>());
            Assert.Null(context.UserOperation);

            pane.Pin = Secure("2468");
            await pane.EnterPin();
            Assert.Equal(AuthenticationViewModelBase.SuccessState, pane.State);
            Assert.True(context.UserOperation.VerifiedCredentials.HasFlag(CredentialTypes.SmartCard));

            CardReader.Remove(Reader);
            Assert.Empty(pane.Cards);
            Assert.Null(pane.SelectedCard);
            Assert.False(pane.CanEnterPin);
        }

        [Fact]
        public void SmartCardLeftInTheReaderIsSelectedAgainWhenTheTileReopens()
        {
            var card = Enrolled(CredentialTypes.SmartCard, "2468");
            var tile = new AuthenticationTileViewModel(null);
            var pane = new AuthenticationSmartViewModel(context, null, provider, new DefaultPlatformProvider(), context, new UserOperationFactory(), tile);
            ((IActivate)tile).Activate();
            ((IActivate)pane).Activate();
            CardReader.Insert(Reader, card);
            Assert.NotNull(pane.SelectedCard);

            ((IDeactivate)tile).Deactivate(false);
            ((IActivate)tile).Activate();

            Assert.Same(pane.Cards.Single(), pane.SelectedCard);
        }

        [Fact]
        public async Task ContactlessCardIdentifiesItsUserAndProximityBadgeOfNobodyIsRefused()
        {
            var card = Enrolled(CredentialTypes.ContactlessCard, null);
            var tile = new AuthenticationTileViewModel(null);
            var pane = new AuthenticationContactlessViewModel(context, null, provider, new DefaultPlatformProvider(), context, tile);
            ((IActivate)pane).Activate();
            ((IActivate)tile).Activate();
            CardReader.Insert(Reader, card);
            await Until(() => pane.State == AuthenticationViewModelBase.SuccessState);
            Assert.Equal(AuthenticationViewModelBase.SuccessState, pane.State);
            Assert.Equal(operation.UserName.GetFullSamName(), context.UserOperation.UserName.GetFullSamName(), ignoreCase: true);
            Assert.True(context.UserOperation.VerifiedCredentials.HasFlag(CredentialTypes.ContactlessCard));
            CardReader.Remove(Reader);

            context.UserOperation = null;
            var badgeTile = new AuthenticationTileViewModel(null);
            var badgePane = new AuthenticationProximityViewModel(context, null, provider, new DefaultPlatformProvider(), context, badgeTile);
            ((IActivate)badgePane).Activate();
            ((IActivate)badgeTile).Activate();
            CardReader.Insert(Reader, new Card((uint)CredentialTypes.ProximityCard, Guid.NewGuid().ToByteArray(), null));
            await Until(() => context.Dialogs.Count > 0);
            Assert.Contains("Card does not identify the user", ((MessageBoxViewModel)context.Dialogs.Single()).Content);
            Assert.Null(context.UserOperation);
            Assert.Equal(AuthenticationViewModelBase.IdentifyState, badgePane.State);
        }

        [Fact]
        public async Task LockOnRemovalIsSavedAndAVendorOrSmartCardIsCleared()
        {
            var card = Enrolled(CredentialTypes.ctNorteNorCard, null);
            var smartCard = Enrolled(CredentialTypes.SmartCard, "1111");
            context.UserOperation = operation;
            var page = new SettingsViewModel(context, context, provider, context, ModuleContext.Moniker<ICardsElevatedSettings, CardsElevatedSettings>());
            Assert.True(await ((INavigationExtension)page).NavigateToAsync(null));
            ((IActivate)page).Activate();
            Assert.False(page.LockOnSmartCardRemove);
            Assert.True(page.CanSave);

            page.LockOnSmartCardRemove = true;
            page.Save();
            Assert.Equal("Settings saved.", context.Shown);
            Assert.True(core.GetPolicyValue(PolicyKeysCards.LockOnSmartCardRemove, false));
            page.RestoreDefaults();
            Assert.False(page.LockOnSmartCardRemove);
            Assert.False(core.GetPolicyValue(PolicyKeysCards.LockOnSmartCardRemove, true));

            CardReader.Insert(Reader, card);
            CardReader.Insert("Reader 1", smartCard);
            Assert.Equal(2, page.Cards.Count);
            var vendor = page.Cards.Single(c => c.CredentialType == CredentialTypes.ctNorteNorCard);
            Assert.NotNull(card.UserName);
            context.Confirm = false;
            await page.ClearData(vendor);
            Assert.NotNull(card.UserName);
            context.Confirm = true;
            await page.ClearData(vendor);
            Assert.Null(card.UserName);
            Assert.Equal("The card content was deleted.", context.Shown);

            // A smart card is cleared only with its PIN.
            var smart = page.Cards.Single(c => c.CredentialType == CredentialTypes.SmartCard);
            await page.ClearData(smart);
            Assert.NotNull(smartCard.UserName);
            smart.Pin = Secure("1111");
            await page.ClearData(smart);
            Assert.Null(smartCard.UserName);
        }

        [Fact]
        public void ReadOnlyOrTakenOutCardsAreNotEnrolled()
        {
            using (var scope = provider.GetEnrollmentScope(operation))
            {
                Assert.Throws<InvalidOperationException>(() => scope.Enroll(null));
                scope.Activate();
                CardReader.Insert(Reader, new Card((uint)CredentialTypes.SmartCard, Guid.NewGuid().ToByteArray(), null, readOnly: true));
                var card = scope.Cards.Single();
                Assert.False(card.CanEnroll);
                Assert.Throws<System.Runtime.InteropServices.COMException>(() => scope.Enroll(card));

                IEnrollmentCard removed = null;
                scope.CardRemoved += (s, e) => removed = (IEnrollmentCard)e.Card;
                CardReader.Remove(Reader);
                Assert.Same(card, removed);
                Assert.False(card.IsConnected);
                Assert.Throws<ArgumentException>(() => scope.Enroll(card));
                Assert.False(operation.EnrolledCredentials.HasFlag(CredentialTypes.SmartCard));
            }
        }
    }
}
