using System;
using System.Collections.Generic;
using System.Linq;
using NorteNor.Interop.Core;
using NorteNor.Interop.Core.Policy;

namespace NorteNor.Interop.RecoveryQuestions
{
    public static class PolicyRegistrationExtension
    {
        public static void RegisterPolicyRecoveryQuestions(this IDPApiCore coreInstance)
        {
            if (coreInstance == null)
            {
                throw new ArgumentNullException("coreInstance");
            }

            coreInstance.RegisterPolicy(PolicyKeysRecoveryQuestions.IsCustomUserQuestionAllowed, new SimplePolicy<bool>("PolicyKeysRecoveryQuestionsIsCustomUserQuestionAllowed", "SpareKeyCustomUserQuestionsAllowed", PolicyEditRights.Full, false));
            coreInstance.RegisterPolicy(PolicyKeysRecoveryQuestions.PredefinedQuestions, new QuestionsPolicy("PolicyKeysRecoveryQuestionsPredefinedQuestions", "SpareKeyQuestions",
                "What was the name of your first pet?",
                "What is the name of the town where you were born?",
                "What was the name of your first school?",
                "What is your mother's maiden name?",
                "What was the make of your first car?"));
            coreInstance.RegisterPolicy(PolicyKeysRecoveryQuestions.CustomQuestions, new QuestionsPolicy("PolicyKeysRecoveryQuestionsCustomQuestions", "SpareKeyCustomQuestions", "", "", ""));
        }

        /// <summary>
        /// A list of questions kept as text, one a line: "1" (enabled) or "0", a tab, the question.
        /// By default the given questions are enabled and empty ones are not.
        /// </summary>
        class QuestionsPolicy : SimplePolicy<string>
        {
            public QuestionsPolicy(string policyName, string policyKey, params string[] defaultQuestions)
                : base(policyName, policyKey, PolicyEditRights.Full, string.Join("\n", defaultQuestions.Select(p => (p.Length > 0 ? "1\t" : "0\t") + p)))
            {
            }

            public override object Read(PolicySource policySource)
            {
                return ((string)base.Read(policySource)).Split('\n')
                    .Where(p => p.Length > 1 && p[1] == '\t')
                    .Select(p => (IRecoveryQuestionSetting)new RecoveryQuestion { IsEnabled = p[0] == '1', Text = p.Substring(2) })
                    .ToList();
            }

            public override void Write(object value)
            {
                var questions = value as IEnumerable<IRecoveryQuestionSetting>;
                if (questions == null)
                {
                    throw new ArgumentException(string.Format("Expected type is {0} instead {1}", typeof(IReadOnlyList<IRecoveryQuestionSetting>), value), "value");
                }
                base.Write(string.Join("\n", questions.Select(p => (p.IsEnabled ? "1\t" : "0\t") + p.Text)));
            }
        }
    }
}
