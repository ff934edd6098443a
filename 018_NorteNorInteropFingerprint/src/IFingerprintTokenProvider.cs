namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Fingerprint token provider interface
    /// </summary>
    public interface IFingerprintTokenProvider : IFeatureSupport
    {
        /// <summary>
        /// Checks the reader connection.
        /// </summary>
        /// <returns><c>true</c> if reader is connected.</returns>
        bool IsReaderConnected();

        /// <summary>
        /// Gets the enrollment scope. For one finger per time enrollment: <see cref="ISingleFingerEnrollmentScope"/> else <see cref="IMultiFingerEnrollmentScope"/>
        /// </summary>
        /// <param name="userOperation">User operation interface</param>
        /// <returns>enrollment scope interface.</returns>
        IEnrollmentScope GetEnrollmentScope(IUserOperation userOperation);

        /// <summary>
        /// Gets the authentication scope.
        /// </summary>
        /// <returns>authenticatiton scope interface</returns>
        IAuthenticationScope GetAuthenticationScope();

        /// <summary>
        /// Cleanups the reader.
        /// </summary>
        void CleanupReader();

        /// <summary>
        /// Calibrates the reader.
        /// </summary>
        void CalibrateReader();
    }
}
