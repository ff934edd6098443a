// Stand-in for the SyvaLor COM type library: the spare-key provider class and the question and
// answer model types that 015's ISpareKeyProvider names. There is no COM here, so they are .NET
// classes. The spare key is the recovery-questions credential of the DPFPApi stand-in, enrolled with
// the answers as its data; the questions offered and the custom-question switch are the service's
// recovery-questions policies, read through the interop core (DPEnvironment.DPApiCore).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using NorteNor.Interop.Core;
using NorteNor.Interop.RecoveryQuestions;

namespace SyvaLor
{
    /// <summary>
    /// Shadows the embedded-type marker on 015's ISpareKeyProvider compiled here, so it is a plain
    /// interop type (the compiler hides embedded types of a referenced assembly, and Mono has no
    /// type equivalence).
    /// </summary>
    [AttributeUsage(AttributeTargets.All)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
    }

    public class SpareKeyQuestionModel
    {
        public string Text { get; set; }
    }

    public class SpareKeyAnswerModel
    {
        public string Question { get; set; }
        public string Answer { get; set; }
        /// <summary>A question the user wrote, not one of <see cref="SpareKeyProvider.Questions"/>.</summary>
        public bool IsCustom { get; set; }
    }

    public class SpareKeyProvider : ISpareKeyProvider
    {
        private const ulong SpareKey = 0x100;
        private const int InvalidArgument = unchecked((int)0x80070057), AccessDenied = unchecked((int)0x80070005);
        private static Guid spareKeyToken = new Guid("1EA3F6F4-2C39-45B3-971F-E7C282D0F13E");

        /// <summary>The enabled predefined and administrator's custom questions that have a text.</summary>
        public SpareKeyQuestionModel[] Questions =>
            new[] { PolicyKeysRecoveryQuestions.PredefinedQuestions, PolicyKeysRecoveryQuestions.CustomQuestions }
                .SelectMany(key => DPEnvironment.DPApiCore.GetPolicyValue<IReadOnlyList<IRecoveryQuestionSetting>>(key, new IRecoveryQuestionSetting[0]))
                .Where(p => p.IsEnabled && !string.IsNullOrWhiteSpace(p.Text))
                .Select(p => new SpareKeyQuestionModel { Text = p.Text })
                .ToArray();

        public bool IsCustomQuestionsAllowed => DPEnvironment.DPApiCore.GetPolicyValue(PolicyKeysRecoveryQuestions.IsCustomUserQuestionAllowed, false);

        /// <summary>A spare key resets a password, so the user needs one enrolled.</summary>
        public bool IsAllowed(RenvaRa.IDPUserOperation userOperation)
        {
            return userOperation is RenvaRa.IDPUserOperationEx operation && (operation.EnrolledCredentials & 1) != 0;
        }

        /// <summary>
        /// Each answer needs a text and its own question: one offered, or one the user wrote where
        /// custom questions are allowed. The answers become the spare key's data.
        /// </summary>
        public void Enroll(RenvaRa.IDPUserOperation userOperation, uint threadId, SpareKeyAnswerModel[] answers)
        {
            if (userOperation == null || answers == null || answers.Length == 0)
                throw new COMException("No answers to enroll.", InvalidArgument);
            var offered = Questions.Select(p => p.Text).ToList();
            foreach (var answer in answers)
            {
                if (string.IsNullOrWhiteSpace(answer.Question) || string.IsNullOrWhiteSpace(answer.Answer))
                    throw new COMException("A question and its answer must not be empty.", InvalidArgument);
                if (answer.IsCustom && !IsCustomQuestionsAllowed)
                    throw new COMException("Custom questions are not allowed.", AccessDenied);
                if (!answer.IsCustom && !offered.Contains(answer.Question))
                    throw new COMException("The question is not available.", InvalidArgument);
            }
            if (answers.Select(p => p.Question).Distinct(StringComparer.CurrentCultureIgnoreCase).Count() != answers.Length)
                throw new COMException("Each answer needs its own question.", InvalidArgument);

            var data = Encoding.Unicode.GetBytes(string.Join("\0", answers.Select(p => p.Question + "\0" + p.Answer)));
            RenvaRa.TokenCall.Enroll(spareKeyToken, userOperation.Operation, data);
        }

        /// <summary>Deletes the operation user's spare key.</summary>
        public void Delete(RenvaRa.IDPUserOperation userOperation)
        {
            RenvaRa.TokenDeletion.Delete(userOperation, SpareKey);
        }
    }
}
