using System;
using System.Security;

namespace NorteNor.Interop.Core
{
    public static class ValidationExtensions
    {
        /// <summary>
        /// Accepts only operations that also implement IUserOperationCore, the type the factory
        /// produces, and that carry a user name.
        /// </summary>
        public static IUserOperationCore ValidateUserOperationCore(this IUserOperation userOperation)
        {
            if (userOperation == null)
                throw new ArgumentNullException("userOperation");

            DP.Trace.Message("Validation user operations");
            IUserOperationCore core = userOperation as IUserOperationCore;
            if (core == null)
                throw new ArgumentException(string.Format("UserOperation should be provided by {0}", typeof(UserOperationFactory)), "userOperation");
            if (core.UserName == null)
                throw new System.ArgumentException("UserOperation has empty UserName", "userOperation");
            // The trace reads the name from the public interface, although the null check above
            // was done on the core view of the same object.
            DP.Trace.Message("Validated for user " + userOperation.UserName.GetFullSamName());
            DP.Trace.Message("Operation handle: " + core.OperationHandle);
            return core;
        }

        /// <summary>
        /// Checks argument as initializable for initialization.
        /// </summary>
        /// <param name="validatedObject">Object, which validated.</param>
        /// <param name="isInitialized">Whether object is already initialized.</param>
        /// <exception cref="System.ArgumentNullException">Validated object is null, so it need to check for state.</exception>
        /// <exception cref="System.InvalidOperationException">Validated object not initialized.</exception>
        public static void ValidateInitialized(this object validatedObject, bool isInitialized)
        {
            if (validatedObject == null)
                throw new ArgumentNullException("validatedObject");

            if (!isInitialized)
                throw new System.InvalidOperationException("Object " + validatedObject.GetType() + " not initialized.");
        }

        /// <summary>
        /// Checks validatedObject for initialization.
        /// </summary>
        /// <param name="validatedObject">Object which validate, on initialization.</param>
        /// <exception cref="System.ArgumentNullException">Validated object argument is null.</exception>
        /// <exception cref="System.InvalidOperationException">Validated object not initialized.</exception>
        public static void ValidateInitialized(this IInitializable validatedObject)
        {
            if (validatedObject == null)
                throw new ArgumentNullException("validatedObject");

            ValidateInitialized(validatedObject, validatedObject.IsInitialized);
        }

        /// <summary>
        /// Checks argument as non initialized for some operation, which only
        /// works with not initialized objects. 
        /// </summary>
        /// <param name="validatedObject">Validated object.</param>
        /// <param name="isInitialized">State of IsInitialized in validated object.</param>
        /// <exception cref="System.ArgumentNullException">Validated object is null.</exception>
        /// <exception cref="System.InvalidOperationException">Validated object already initialized.</exception>
        public static void ValidateNotInitialized(this object validatedObject, bool isInitialized)
        {
            if (validatedObject == null)
                throw new ArgumentNullException("validatedObject");

            if (isInitialized)
                throw new System.InvalidOperationException("Object " + validatedObject.GetType() + " already initialized.");
        }

        /// <summary>
        /// Checks argument as non initialized for some operation, which only
        /// works with not initialized objects. 
        /// </summary>
        /// <param name="validatedObject">Object, which validate.</param>
        /// <exception cref="System.ArgumentNullException">Validated object is null.</exception>
        /// <exception cref="System.InvalidOperationException">Validated object already initialized.</exception>
        public static void ValidateNotInitialized(this IInitializable validatedObject)
        {
            if (validatedObject == null)
                throw new ArgumentNullException("validatedObject");

            ValidateNotInitialized(validatedObject, validatedObject.IsInitialized);
        }

        /// <summary>
        /// Check instance on not disposing.
        /// </summary>
        /// <param name="validatedObject">Validated object.</param>
        /// <param name="disposed">Whether object is disposed.</param>
        /// <exception cref="System.ArgumentNullException">Validated object has null value.</exception>
        /// <exception cref="System.ObjectDisposedException">Validated object is disposed.</exception>
        public static void ValidateNotDisposed(this object validatedObject, bool disposed)
        {
            if (validatedObject == null)
                throw new ArgumentNullException("validatedObject");

            if (disposed)
                throw new System.ObjectDisposedException(validatedObject.GetType().ToString());
        }

        public static void ValidateActivated(this object validatedObject, bool isActivated)
        {
            if (validatedObject == null)
                throw new ArgumentNullException("validatedObject");

            if (!isActivated)
                throw new System.InvalidOperationException("Object " + validatedObject.GetType() + " not activated.");
        }

        public static void ValidateNotActivated(this object validatedObject, bool isActivated)
        {
            if (validatedObject == null)
                throw new ArgumentNullException("validatedObject");

            if (isActivated)
                throw new System.InvalidOperationException("Object already " + validatedObject.GetType() + " activated.");
        }

        /// <summary>
        /// Accepts a password of 1 to 255 characters. Null and empty are rejected separately so the
        /// caller gets a distinct exception type.
        /// </summary>
        internal static void Validate(this SecureString password)
        {
            if (password == null)
                throw new ArgumentNullException("password");

            if (password.Length == 0)
                throw new ArgumentException("Password is empty", "password");

            if (password.Length > 255)
                throw new ArgumentException("Password length more than 255 chars", "password");
        }

        /// <summary>
        /// Validation works by construction, so it throws the same exceptions as the UserNameCore
        /// constructor.
        /// </summary>
        internal static UserNameCore Validate(this IUserName userName)
        {
            return new UserNameCore(userName);
        }
    }
}
