using System;
using NorteNor.Interop.RecoveryQuestions;

namespace NorteNor.Interop.RecoveryQuestions
{
    /// <summary>
    /// The recovery question and answer.
    /// </summary>
    public class RecoveryAnswer
    {
        /// <summary>
        /// Gets the text of the answer.
        /// </summary>
        public string Text { get; protected set; }

        /// <summary>
        /// Gets the <see cref="IRecoveryQuestion"/>.
        /// </summary>
        public IRecoveryQuestion Question { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecoveryAnswer" /> class.
        /// </summary>
        /// <param name="text">The answer text.</param>
        /// <param name="question">The recovery question.</param>
        /// <exception cref="ArgumentException">The text cannot be null or empty. - text</exception>
        /// <exception cref="System.ArgumentNullException">question</exception>
        public RecoveryAnswer(string text, IRecoveryQuestion question)
        {
            // An answer must carry non-empty text; whitespace-only text still passes this check,
            // since only null and the empty string are rejected.
            if (string.IsNullOrEmpty(text))
                throw new ArgumentException("Value cannot be null or empty.", nameof(text));
            // Each answer must name the question it belongs to, so a null question is rejected
            // before any property is set.
            if (question == null)
                throw new ArgumentNullException(nameof(question));

            // Both values are set only after validation, so a constructed answer never holds
            // invalid text or a null question.
            Text = text;
            Question = question;
        }
    }
}
