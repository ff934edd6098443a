using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using NorteNor.Interop.Core;
using SyvaLor;

namespace NorteNor.Interop.RecoveryQuestions
{
    /// <summary>
    /// The recovery questions of the spare-key service: hands each call on to its COM class, which
    /// offers the questions and keeps the answers as the user's spare key.
    /// </summary>
    public class RecoveryQuestionsProvider : IRecoveryQuestionsProvider
    {
        private ISpareKeyProvider spareKeyProvider;

        public void Initialize()
        {
            if (spareKeyProvider == null)
            {
                spareKeyProvider = new SpareKeyProvider();
            }
        }

        public bool IsAllowed(IUserOperation userOperation)
        {
            return spareKeyProvider.IsAllowed(userOperation.ValidateUserOperationCore().ComOperation);
        }

        public IReadOnlyCollection<IRecoveryQuestion> GetQuestions()
        {
            return spareKeyProvider.Questions.Select(p => new RecoveryQuestion { Text = p.Text }).ToArray();
        }

        /// <summary>
        /// The service refuses an answer without text, a question given twice, a question it does
        /// not offer, and a written question where custom questions are not allowed.
        /// </summary>
        public void Enroll(IUserOperation userOperation, IEnumerable<RecoveryAnswer> recoveryAnswers)
        {
            if (recoveryAnswers == null)
            {
                throw new ArgumentNullException(nameof(recoveryAnswers));
            }

            var userOperationCore = userOperation.ValidateUserOperationCore();
            var answers = recoveryAnswers.Select(p => new SpareKeyAnswerModel
            {
                Question = p.Question.Text,
                Answer = p.Text,
                IsCustom = (p.Question as RecoveryQuestion)?.IsCustom ?? false
            }).ToArray();
            spareKeyProvider.Enroll(userOperationCore.ComOperation, (uint)AppDomain.GetCurrentThreadId(), answers);
            userOperationCore.SetCredentialEnrollmentState(CredentialTypes.RecoveryAnswers, true);
        }

        public IRecoveryQuestion CreateCustomQuestion(string question)
        {
            return new RecoveryQuestion { Text = question, IsCustom = true };
        }
    }

    /// <summary>A question, as offered, written by the user, or set in a policy.</summary>
    internal class RecoveryQuestion : PropertyChangedBase, IRecoveryQuestionSetting
    {
        private string text;
        private bool isEnabled;

        public string Text
        {
            get { return text; }
            set { Set(ref text, value); }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set { Set(ref isEnabled, value); }
        }

        public bool IsCustom { get; set; }
    }
}
