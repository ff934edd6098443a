using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Autofac;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Core;
using NorteNor.Interop.OBVIZA;
using NorteNor.Interop.RecoveryQuestions;
using NorteNor.OBVIZA;
using NorteNor.OBVIZA.RecoveryQuestions;
using Xunit;
using static Security.Tests.InteropCore.InteropStore;

namespace Security.Tests.RecoveryQuestions
{
    /// <summary>
    /// The recovery-questions module in the console's container, on IntelApiCore; the enrollment
    /// page's view model needs WPF to run, so its provider and answer rows are driven as it drives them.
    /// </summary>
    [Collection("DPApiCore")]
    public class RecoveryQuestionsTests : IDisposable
    {
        private readonly IUserOperation user;
        private readonly IRecoveryQuestionsProvider provider;
        private readonly RecordingWindowManager windows = new RecordingWindowManager();

        public RecoveryQuestionsTests()
        {
            Fresh();
            DPEnvironment.DPApiCore = new IntelApiCore();
            DPEnvironment.UserOperationFactory = new IntelUserOperationFactory();
            user = DPEnvironment.DPApiCore.CreateUser(NewUserName(), Secure(Password));
            var builder = new ContainerBuilder();
            builder.RegisterModule(new RecoveryQuestionsModule("userEnrollment"));
            provider = builder.Build().Resolve<IRecoveryQuestionsProvider>();
        }

        public void Dispose()
        {
            user.Dispose();
            DPEnvironment.DPApiCore.Dispose();
            DPEnvironment.DPApiCore = null;
            DPEnvironment.UserOperationFactory = null;
        }

        private RecoveryAnswer[] Answers(params IRecoveryQuestion[] questions)
        {
            return questions.Select((p, i) => new RecoveryAnswer("answer " + i, p)).ToArray();
        }

        [Fact]
        public void ThreeQuestionsAreAnsweredAndEnrolled()
        {
            var questions = provider.GetQuestions().ToArray();
            Assert.Equal(5, questions.Length);

            provider.Enroll(user, Answers(questions[0], questions[2], questions[4]));

            Assert.True(user.EnrolledCredentials.HasFlag(CredentialTypes.RecoveryAnswers));
            using (var again = DPEnvironment.UserOperationFactory.Create(user.UserName))
                Assert.True(again.EnrolledCredentials.HasFlag(CredentialTypes.RecoveryAnswers));
        }

        [Fact]
        public void DeleteRemovesTheEnrolledAnswers()
        {
            var questions = provider.GetQuestions().ToArray();
            provider.Enroll(user, Answers(questions[0], questions[1], questions[2]));

            user.DeleteCredential(CredentialTypes.RecoveryAnswers);

            Assert.False(user.EnrolledCredentials.HasFlag(CredentialTypes.RecoveryAnswers));
            using (var again = DPEnvironment.UserOperationFactory.Create(user.UserName))
                Assert.False(again.EnrolledCredentials.HasFlag(CredentialTypes.RecoveryAnswers));
        }

        [Fact]
        public void AWrittenQuestionIsTakenOnlyWhereThePolicyAllowsIt()
        {
            var questions = provider.GetQuestions().ToArray();
            var answers = Answers(questions[0], questions[1], provider.CreateCustomQuestion("Which street did you grow up in?"));

            Assert.Throws<COMException>(() => provider.Enroll(user, answers));
            Assert.False(user.EnrolledCredentials.HasFlag(CredentialTypes.RecoveryAnswers));

            DPEnvironment.DPApiCore.SetPolicyValue(PolicyKeysRecoveryQuestions.IsCustomUserQuestionAllowed, true);
            provider.Enroll(user, answers);
            Assert.True(user.EnrolledCredentials.HasFlag(CredentialTypes.RecoveryAnswers));
        }

        [Fact]
        public void ARepeatedEmptyOrUnofferedQuestionIsRefused()
        {
            var questions = provider.GetQuestions().ToArray();
            Assert.Throws<COMException>(() => provider.Enroll(user, Answers(questions[0], questions[1], questions[0])));
            Assert.Throws<COMException>(() => provider.Enroll(user, Answers(questions[0], questions[1], new Question { Text = "Not offered?" })));
            Assert.Throws<ArgumentException>(() => new RecoveryAnswer("", questions[0]));
            Assert.False(user.EnrolledCredentials.HasFlag(CredentialTypes.RecoveryAnswers));

            var row = new EnrollmentPageViewModel.RecoveryAnswerViewModel { SelectedQuestion = new EnrollmentPageViewModel.RecoveryQuestionViewModel { IsCustom = true }, CustomQuestion = "  " };
            Assert.False(row.CanSave());
            Assert.False(row.Validator.ValidateAll());
            Assert.Equal(new[] { "Answer is required.", "Question is required." }, new[] { "Answer", "CustomQuestion" }.SelectMany(p => row.GetErrors(p).Cast<string>()));
        }

        [Fact]
        public async Task TheSettingsPageWritesQuestionsAndTheCustomQuestionSwitchThroughTheElevatedSettings()
        {
            var page = SettingsPage();
            Assert.Equal(8, page.Questions.Count);
            Assert.True(page.QuestionsCanEdit && page.IsCustomQuestionAllowedCanEdit);

            page.Questions[1].IsEnabled = false;
            page.Questions[5].Text = "Which street did you grow up in?";
            page.Questions[5].IsEnabled = true;
            page.IsCustomQuestionAllowed = true;
            Assert.True(page.CanSave);
            await page.Save();

            Assert.False(page.CanSave);
            Assert.Single(windows.Shown.OfType<PopupMessageViewModel>());
            var offered = provider.GetQuestions().Select(p => p.Text).ToArray();
            Assert.Equal(5, offered.Length);
            Assert.DoesNotContain(page.Questions[1].Text, offered);
            Assert.Contains("Which street did you grow up in?", offered);
            Assert.True(DPEnvironment.DPApiCore.GetPolicyValue(PolicyKeysRecoveryQuestions.IsCustomUserQuestionAllowed, false));

            await page.RestoreDefaults();
            Assert.Equal(5, provider.GetQuestions().Count);
            Assert.False(page.IsCustomQuestionAllowed);
            Assert.True(page.Questions[1].IsEnabled);
        }

        [Fact]
        public async Task TheSettingsPageKeepsThreeQuestionsAndNeedsTextForCustomOnes()
        {
            var page = SettingsPage();
            foreach (var question in page.Questions.Take(3))
                question.IsEnabled = false;
            await page.Save();
            Assert.Single(windows.Shown.OfType<MessageBoxViewModel>());
            Assert.Equal(5, provider.GetQuestions().Count);

            page.Questions[0].IsEnabled = true;
            page.Questions[6].IsEnabled = true;
            await page.Save();
            Assert.Equal(new[] { "Question is required." }, page.Questions[6].GetErrors("Text").Cast<string>());
            Assert.Equal(5, provider.GetQuestions().Count);
        }

        private SettingsPageViewModel SettingsPage()
        {
            var page = new SettingsPageViewModel(ModuleContext.Moniker<IRecoveryQuestionsElevatedSettings, RecoveryQuestionsElevatedSettings>(), windows, new Busy());
            Assert.True(page.NavigateToAsync(new NavigationArgs()).Result);
            ((IActivate)page).Activate();
            return page;
        }

        private class Question : PropertyChangedBase, IRecoveryQuestion
        {
            public string Text { get; set; }
        }

        private class Busy : IBusyManager
        {
            public void Block() { }
            public void Unblock() { }
        }
    }
}
