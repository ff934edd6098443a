using System.Collections.Generic;


namespace NorteNor.Interop.RecoveryQuestions
{

    /// <summary>
    /// Defines an interface for the recovery questions.
    /// </summary>
    public interface IRecoveryQuestionsProvider
    {
        /// <summary>
        /// Returns true if the provided user operation can access the recovery questions.
        /// </summary>
        /// <param name="userOperation">The user operation for which to verify recovery questions are allowed.</param>
        /// <returns>True is allowed false if not.</returns>
        bool IsAllowed(IUserOperation userOperation);

        /// <summary>
        /// Gets the list of recover questions.
        /// </summary>
        /// <returns>A list of recovery questions.</returns>
        /// <exception cref="P:NorteNor.Interop.RecoveryQuestions.RecoveryQuestionError.RecoveryQuestionDomainRestricted">The recovery questions cannot be retrieved because the user is in the wrong domain.</exception>
        /// <exception cref="P:NorteNor.Interop.RecoveryQuestions.RecoveryQuestionError.RecoveryQuestionUserRestricted">The recovery questions cannot be retrieved because the user is restricted.</exception>
        IReadOnlyCollection<IRecoveryQuestion> GetQuestions();

        /// <summary>
        /// Enrolls the provided recovery answers for the user associated with the <paramref name="userOperation" />.
        /// </summary>
        /// <param name="userOperation">The user operation requestor.</param>
        /// <param name="recoveryAnswers">The recovery answers used to enroll the user.</param>
        /// <exception cref="P:NorteNor.Interop.RecoveryQuestions.RecoveryQuestionError.AnswerIncorrect">The answer is not correct.</exception>
        /// <exception cref="P:NorteNor.Interop.RecoveryQuestions.RecoveryQuestionError.CustomQuestionNotSupported">The answer does not contain a question defined as a custom question, unsupported.</exception>
        /// <exception cref="P:NorteNor.Interop.RecoveryQuestions.RecoveryQuestionError.QuestionUnavailable">The question is not available.</exception>
        void Enroll(IUserOperation userOperation, IEnumerable<RecoveryAnswer> recoveryAnswers);


        /// <summary>
        /// Creates a custom recovery question.
        /// </summary>
        /// <param name="question">The value for the question.</param>
        /// <returns>A custom recovery question.</returns>
        IRecoveryQuestion CreateCustomQuestion(string question);
    }
}
