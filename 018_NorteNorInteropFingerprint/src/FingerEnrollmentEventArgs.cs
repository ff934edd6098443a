using System;

namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Provides access to the fingerprint operation.
    /// </summary>
    public class FingerEnrollmentEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the finger enrollment scope.
        /// </summary>
        /// <value>
        /// The finger enrollment scope.
        /// </value>
        public object FingerEnrollmentScope { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FingerEnrollmentEventArgs"/> class.
        /// </summary>
        /// <param name="fingerEnrollmentScope">The finger enrollment scope.</param>
        /// <exception cref="System.ArgumentNullException">fingerEnrollmentScope</exception>
        public FingerEnrollmentEventArgs(ISingleFingerEnrollmentScope fingerEnrollmentScope)
        {
            // Both constructors reject null, so FingerEnrollmentScope is never null once the args
            // are built; handlers can skip the null check.
            if (fingerEnrollmentScope == null)
            {
                throw new ArgumentNullException("fingerEnrollmentScope");
            }
            // Stored as object so one property can carry either scope type; handlers must test for
            // ISingleFingerEnrollmentScope or IMultiFingerEnrollmentScope before use.
            FingerEnrollmentScope = fingerEnrollmentScope;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FingerEnrollmentEventArgs"/> class.
        /// </summary>
        /// <param name="fingerEnrollmentScope">The finger enrollment scope.</param>
        /// <exception cref="System.ArgumentNullException">fingerEnrollmentScope</exception>
        public FingerEnrollmentEventArgs(IMultiFingerEnrollmentScope fingerEnrollmentScope)
        {
            if (fingerEnrollmentScope == null)
            {
                throw new ArgumentNullException("fingerEnrollmentScope");
            }
            // Same storage as the single-finger overload; the runtime type tells the multi-finger
            // flow apart.
            FingerEnrollmentScope = fingerEnrollmentScope;
        }
    }
}
