/*
 * Applies recovery-question edits to policy values as a COM-visible object. Callers queue each
 * question with AddModifiedQuestion, then call Save once. Save merges the queued state into the
 * stored predefined and custom question lists and writes them back, together with the
 * custom-questions flag. Predefined questions are matched by text and custom ones by position,
 * while RestoreDefaults deletes the three policy values instead. Save and RestoreDefaults both
 * empty the queues afterwards, so each save needs a fresh round of AddModifiedQuestion calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Linq;
using NorteNor.Interop.Core;
using NorteNor.Interop.RecoveryQuestions;

namespace NorteNor.OBVIZA.RecoveryQuestions
{
    [ComVisible(true), Guid("65FD3D86-3A3F-4BC3-9882-99334A52827F")]
    public class RecoveryQuestionsElevatedSettings : ElevationMonikerBase, IRecoveryQuestionsElevatedSettings
    {
        /// <summary>
        /// Queued edits, filled by AddModifiedQuestion and kept in call order; the order of the
        /// custom list decides which stored slot each entry lands in.
        /// </summary>
        readonly List<RecoveryQuestionContainer> predefinedQuestions;
        readonly List<RecoveryQuestionContainer> customQuestions;
        /// <summary>
        /// Static, so policy registration runs once for all instances rather than once per object.
        /// </summary>
        static bool isInitialized;

        public RecoveryQuestionsElevatedSettings()
        {
            predefinedQuestions = new List<RecoveryQuestionContainer>();
            customQuestions = new List<RecoveryQuestionContainer>();
            // Creates the shared API core only when nothing has set it yet, so an existing
            // instance is reused.
            if (DPEnvironment.DPApiCore == null)
            {
                DPEnvironment.DPApiCore = new DPApiCore();
            }
            if(!isInitialized)
            {
                DPEnvironment.DPApiCore.RegisterPolicyRecoveryQuestions();
                isInitialized = true;
            }
        }

        public void AddModifiedQuestion(string questionText, bool isEnabled, bool isCustom)
        {
            if (isCustom)
            {
                customQuestions.Add(new RecoveryQuestionContainer { Text = questionText, IsEnabled = isEnabled });
            }
            else
            {
                predefinedQuestions.Add(new RecoveryQuestionContainer { Text = questionText, IsEnabled = isEnabled });
            }
        }
        public void Save(bool isCustomUserQuestionAllowed)
        {
            var recoveryQuestionsProvider = new RecoveryQuestionsProvider();
            recoveryQuestionsProvider.Initialize();

            DPEnvironment.DPApiCore.TrySetPolicyValue("C77066C6-C7A4-4887-9BF6-4A73D202F58C", isCustomUserQuestionAllowed);

            var loadedPredefinedRecoveryQuestions = DPEnvironment.DPApiCore.GetPolicyValue<IReadOnlyList<IRecoveryQuestionSetting>>(
                "133D6508-3DB2-40B1-A194-F3F8593713C2", null);

            foreach (var preQuestion in predefinedQuestions)
            {
                // Matching uses exact, case-sensitive text, so a queued question whose text is not
                // in the stored list is ignored. Stored questions with no queued match keep their
                // current state.
                var question = loadedPredefinedRecoveryQuestions.FirstOrDefault(
                    pq => pq.Text.Equals(preQuestion.Text));

                if (question != null)
                {
                    question.IsEnabled = preQuestion.IsEnabled;
                }
            }

            DPEnvironment.DPApiCore.TrySetPolicyValue("133D6508-3DB2-40B1-A194-F3F8593713C2", loadedPredefinedRecoveryQuestions);


            var loadedCustomRecoveryQuestions = DPEnvironment.DPApiCore.GetPolicyValue<IReadOnlyList<IRecoveryQuestionSetting>>(
             "F20B3AAD-5BBC-4216-AEA8-66C6BCA34325", null);

            // Custom questions map by index. Example: with 3 stored slots and 2 queued entries,
            // slots 0 and 1 take the queued text and flag, and slot 2 is blanked and disabled.
            // Queued entries beyond the stored count are not written.
            for (var i = 0; i < loadedCustomRecoveryQuestions.Count; i++)
            {
                var question = loadedCustomRecoveryQuestions[i];
                if (i < customQuestions.Count)
                {
                    var newQuestion = customQuestions[i];
                    question.IsEnabled = newQuestion.IsEnabled;
                    question.Text = newQuestion.Text;
                }
                else // empty question_text
                {
                    question.Text = "";
                    question.IsEnabled = false; // not enabled
                }
            }
            DPEnvironment.DPApiCore.TrySetPolicyValue("F20B3AAD-5BBC-4216-AEA8-66C6BCA34325", loadedCustomRecoveryQuestions);

            // remove cached settings
            predefinedQuestions.Clear();
            customQuestions.Clear();
        }

        /// <summary>
        /// Deletes the stored values for both question lists and the custom-question flag, then
        /// discards any queued edits that were never saved.
        /// </summary>
        public void RestoreDefaults()
        {
            DPEnvironment.DPApiCore.TryDeletePolicyValue("F20B3AAD-5BBC-4216-AEA8-66C6BCA34325");
            DPEnvironment.DPApiCore.TryDeletePolicyValue("C77066C6-C7A4-4887-9BF6-4A73D202F58C");
            DPEnvironment.DPApiCore.TryDeletePolicyValue("133D6508-3DB2-40B1-A194-F3F8593713C2");

            // remove saved changes
            predefinedQuestions.Clear();
            customQuestions.Clear();
        }

        public class RecoveryQuestionContainer
        {
            public string Text { get; set; }
            public bool IsEnabled { get; set; }
        }
    }
}
