namespace NorteNor.Interop.Cards
{
    /// <summary>
    /// A token provider supporting smart cards.
    /// </summary>
    public interface ICardsTokenProvider
    {
        /// <summary>
        /// Returns an enrollment scope for a given operation. The operation's user is used to compare the card's 
        /// assigned security identifier.
        /// </summary>
        /// <param name="userOperation">An operation for the scope.</param>
        IEnrollmentScope GetEnrollmentScope(IUserOperation userOperation);

        /// <summary>
        /// Returns an authentication scope.
        /// </summary>
        IAuthenticationScope GetAuthenticationScope();
    }
}
