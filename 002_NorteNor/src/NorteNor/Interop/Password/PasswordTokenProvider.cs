using System;
using System.Linq;
using NorteNor.Interop;
using System.Runtime.InteropServices;
using NorteNor.Interop.Core;
using System.Security;

namespace NorteNor.Interop.Password
{
    /// <summary>
    /// Wraps the native password provider for managed callers. Every public member except
    /// Initialize requires that Initialize has created the provider, and each one converts
    /// SecureString input to a plain string only at the point of the COM call.
    /// </summary>
    public class PasswordTokenProvider : IPasswordTokenProvider
    {
        private DPTokens01Lib.IPasswordProvider2 passwordProvider;

        /// <summary>
        /// Passes the native thread id to the provider, which takes it as its first argument for
        /// authenticate, enroll, reset and restriction checks.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetCurrentThreadId();

        #region IPasswordTokenProvider Members

        /// <summary>
        /// Creates the provider only once, so repeated calls keep the first instance. A failure
        /// while creating it is logged and swallowed, so the field stays null and later calls fail
        /// in Validate with InvalidOperationException rather than here.
        /// </summary>
        public void Initialize()
        {
            using (DP.Trace.HdrWithHash<PasswordTokenProvider>(this,
                "Initialize"))
            {
                try
                {
                    if (passwordProvider == null)
                    {
                        passwordProvider = new DPTokens01Lib.PasswordProvider();
                    }
                }
                catch (Exception ex)
                {
                    DP.Trace.Error(ex);
                }
            }
        }

        /// <summary>
        /// Authenticates the user
        /// </summary>
        /// <param name="userOperation">User operation provides access to users credentials</param>
        /// <param name="password">User password</param>
        /// <exception cref="System.InvalidOperationException">Object not initialized</exception>
        /// <exception cref="System.ArgumentNullException">Provided parameter is null.</exception>
        /// <exception cref="System.ArgumentException">
        /// UserOperation should be provided by NorteNor.Interop.UserOperationFactory.CreateUserOperation()
        /// </exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Provider should be initialized.</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Provider is not registered.</exception>
        public void Authenticate(IUserOperation userOperation, SecureString password)
        {
            // Checks initialization first, so an uninitialized object reports that fault before
            // any argument errors.
            Validate();

            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            // The cast to IUserOperationCore is required, because only that interface exposes the
            // COM operation object the provider needs.
            IUserOperationCore userOperationCore = ValidateOperation(userOperation);

            uint threadId = GetCurrentThreadId();
            // The password leaves the SecureString here as an ordinary managed string, because the
            // COM method marshals it as a BSTR.
            string passwordString = password.ToUnicodeString();
            passwordProvider.Authenticate(threadId, passwordString, userOperationCore.ComOperation);

            // Raised only after the provider call returns. A failed authentication throws a
            // COMException from the call above, so no verified-credential change is reported.
            userOperationCore.RaiseVerifiedCredentialsChanged(CredentialTypes.Password);
        }

        /// <summary>
        /// Enrolls a user
        /// </summary>
        /// <param name="userOperation">User operation provides access to users credentials</param>
        /// <param name="oldPassword">User old password</param>
        /// <param name="newPassword">User new password</param>
        /// <exception cref="System.InvalidOperationException">Object not initialized</exception>
        /// <exception cref="System.ArgumentNullException">Provided parameter is null.</exception>
        /// <exception cref="System.ArgumentNullException">Password should be none empty.</exception>
        /// <exception cref="System.ArgumentException">
        /// UserOperation should be provided by NorteNor.Interop.UserOperationFactory.CreateUserOperation()
        /// </exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Provider should be initialized.</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Provider is not registered.</exception>
        public void Enroll(IUserOperation userOperation, SecureString oldPassword, SecureString newPassword)
        {
            Validate();

            // Only null is rejected for the old password, so an empty old password is allowed,
            // while the new one must also be non-empty.
            if (oldPassword == null)
            {
                throw new ArgumentNullException("oldPassword");
            }
            ValidatePassword(newPassword, "newPassword");

            IUserOperationCore userOperationCore = ValidateOperation(userOperation);

            uint threadId = GetCurrentThreadId();
            string oldPasswordString = oldPassword.ToUnicodeString();
            string newPasswordString = newPassword.ToUnicodeString();

            passwordProvider.Enroll(threadId, oldPasswordString, newPasswordString, userOperationCore.ComOperation);
            // Marks the password as enrolled only after the provider accepts the change, so a
            // provider exception leaves the enrollment state untouched.
            userOperationCore.SetCredentialEnrollmentState(CredentialTypes.Password, true);
        }

        /// <summary>
        /// Reset password for a user
        /// </summary>
        /// <param name="administratorOperation">Administrator operation provides access to administrator credentials</param>
        /// <param name="userOperation">User operation provides access to user credentials</param>
        /// <param name="newPassword">User new password</param>
        /// <exception cref="System.InvalidOperationException">You do not have necessary rights to perform this operation.</exception>
        /// <exception cref="System.InvalidOperationException">Object not initialized</exception>
        /// <exception cref="System.ArgumentNullException">Provided parameter is null.</exception>
        /// <exception cref="System.ArgumentNullException">Password should be none empty.</exception>
        /// <exception cref="System.ArgumentException">
        /// UserOperation should be provided by NorteNor.Interop.UserOperationFactory.CreateUserOperation()
        /// </exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Provider should be initialized.</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Provider is not registered.</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">No enrolled users in the token</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Not releveant alvailable token is present in slot</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Token selection is canceled</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Access to the object is denied</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Unable to access to login credentials</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Unknown exception</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Enrollment is canceled</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">The operation is failed. Please try again</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Invalid password</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">new password is not different from the current one</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">
        /// The password can not be blank or contain blanks at the beginning or the end
        /// </exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">
        /// The password doesnt match password policy. 
        /// A password should be at least 8 characters, contain both upper and lower case letters and at least one digit
        /// </exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Authentication factor is locked</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">PIN is expired and should be changed</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">This operation is not supported by NorteNor Privacy Protector</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Invalid parameter is passed into a method</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Sensor is not found</exception>        
        public void ResetPassword(IUserOperation administratorOperation, IUserOperation userOperation,
            SecureString newPassword)
        {
            // The order of checks is initialization, new password, administrator, rights, then
            // user operation. A null userOperation therefore fails with NullReferenceException
            // when CanEnroll reads UserName, before ValidateOperation can throw
            // ArgumentNullException.
            Validate();

            // Password cannot be empty
            ValidatePassword(newPassword, "password");
            ValidateAdministratorOperation(administratorOperation);
            // The rights check is made here on the managed side, before any call reaches the
            // provider.
            if (!administratorOperation.CanEnroll(userOperation.UserName))
            {
                throw new InvalidOperationException("You do not have necessary rights to perform this operation.");
            }

            IUserOperationCore userOperationCore = ValidateOperation(userOperation);

            uint threadId = GetCurrentThreadId();
            string newPasswordString = newPassword.ToUnicodeString();
            // Unlike Enroll, this call does not update the user's credential enrollment state.
            passwordProvider.ResetPassword(threadId, newPasswordString, userOperationCore.ComOperation);
        }

        /// <summary>
        /// Randomizes user password
        /// </summary>
        /// <param name="administratorOperation">Administrator operation provides access to administrator credentials</param>
        /// <param name="userOperation">User operation provides access to user credentials</param>
        /// <exception cref="System.InvalidOperationException">You do not have necessary rights to perform this operation.</exception>
        /// <exception cref="System.InvalidOperationException">Cannot randomize password</exception>        
        /// <exception cref="System.InvalidOperationException">Object not initialized</exception>
        /// <exception cref="System.ArgumentNullException">Provided parameter is null.</exception>
        /// <exception cref="System.ArgumentException">
        /// UserOperation should be provided by NorteNor.Interop.UserOperationFactory.CreateUserOperation()
        /// </exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Provider should be initialized.</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Provider is not registered.</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">No enrolled users in the token</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Not releveant alvailable token is present in slot</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Token selection is canceled</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Access to the object is denied</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Unable to access to login credentials</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Unknown exception</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Enrollment is canceled</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">The operation is failed. Please try again</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Invalid password</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">new password is not different from the current one</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">
        /// The password can not be blank or contain blanks at the beginning or the end
        /// </exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">
        /// The password doesnt match password policy. 
        /// A password should be at least 8 characters, contain both upper and lower case letters and at least one digit
        /// </exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Authentication factor is locked</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">PIN is expired and should be changed</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">This operation is not supported by NorteNor Privacy Protector</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Invalid parameter is passed into a method</exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Sensor is not found</exception>        
        public void RandomizePassword(IUserOperation administratorOperation, IUserOperation userOperation)
        {
            // The checks run in the same order as in ResetPassword, so a null userOperation fails
            // when UserName is read.
            Validate();
            ValidateAdministratorOperation(administratorOperation);
            if (!administratorOperation.CanEnroll(userOperation.UserName))
            {
                throw new InvalidOperationException("You do not have necessary rights to perform this operation.");
            }

            IUserOperationCore userOperationCore = ValidateOperation(userOperation);
            passwordProvider.RerandomizePassword(userOperationCore.ComOperation);
            // Since randomized password cannot be accessed from DPTokens01 it has to be checked that token is randomized
            if (!passwordProvider.IsRandomizedPassword(userOperationCore.ComOperation))
            {
                throw new InvalidOperationException("Cannot randomize password");
            }
        }

        /// <summary>
        /// Generates random password
        /// </summary>
        /// <returns>Genetated password</returns>
        /// <exception cref="System.InvalidOperationException">Object not initialized</exception>
        public SecureString GenerateRandomPassword()
        {
            // Builds the SecureString one character at a time from the provider's string. An empty
            // string from the provider yields an empty SecureString rather than an error.
            Validate();

            SecureString randomPassword = new SecureString();
            string passwordString = passwordProvider.CreateRandomPassword();
            for (int i = 0; i < passwordString.Length; i++)
            {
                randomPassword.AppendChar(passwordString[i]);                
            }
            return randomPassword;
        }

        /// <summary>
        /// Checks if user account is restricted
        /// </summary>
        /// <param name="userOperation">User operation provides access to user credentials</param>
        /// <returns>Returns true is current account is restricted</returns>
        /// <exception cref="System.InvalidOperationException">Object not initialized</exception>
        /// <exception cref="System.ArgumentNullException">Provided parameter is null.</exception>
        /// <exception cref="System.ArgumentException">
        /// UserOperation should be provided by NorteNor.Interop.UserOperationFactory.CreateUserOperation()
        /// </exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Access to the object is denied</exception>
        public bool IsAccountRestricted(IUserOperation userOperation)
        {
            // Uses the restriction query, which also takes the calling thread id.
            Validate();

            IUserOperationCore userOperationCore = ValidateOperation(userOperation);

            uint threadId = GetCurrentThreadId();
            return passwordProvider.IsAccountRestriction(threadId, userOperationCore.ComOperation);
        }

        /// <summary>
        /// Checks if user password is randomized
        /// </summary>
        /// <param name="userOperation">User operation provides access to user credentials</param>
        /// <returns>Returns true is password is randomized</returns>
        /// <exception cref="System.InvalidOperationException">Object not initialized</exception>
        /// <exception cref="System.ArgumentNullException">Provided parameter is null.</exception>
        /// <exception cref="System.ArgumentException">
        /// UserOperation should be provided by NorteNor.Interop.UserOperationFactory.CreateUserOperation()
        /// </exception>
        /// <exception cref="System.Runtime.InteropServices.COMException">Access to the object is denied</exception>        
        public bool IsPasswordRandomized(IUserOperation userOperation)
        {
            // Unlike the other provider queries, this one takes no thread id.
            Validate();

            IUserOperationCore userOperationCore = ValidateOperation(userOperation);
            return passwordProvider.IsRandomizedPassword(userOperationCore.ComOperation);
        }

        #endregion

        /// <summary>
        /// Validates that object is initialized.
        /// </summary>
        /// <exception cref="System.InvalidOperationException">Object not initialized.You can not perform
        /// any actions on uninitialized object. Initialize object using method Initialize().</exception>
        private void Validate()
        {
            // A null provider is the only sign of an uninitialized object, and Initialize leaves
            // it null when construction fails.
            if (passwordProvider == null)
            {
                throw new InvalidOperationException("Object not initialized." +
                    "You can not perform any actions on uninitialized object. Initialize object using method Initialize().");
            }
        }

        /// <summary>
        /// Validates the the password is correct
        /// </summary>
        /// <param name="password">Password to validate</param>
        /// <param name="parameterName">Parameter name which is validating. Used in exception as parameter name.</param>
        /// <exception cref="System.ArgumentNullException">Password can not be null.</exception>
        /// <exception cref="System.ArgumentNullException">Password should be none empty..</exception>
        private void ValidatePassword(SecureString password, String parameterName)
        {
            if (password == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            // An empty password is reported as ArgumentNullException, carrying the message and the
            // parameter name, rather than as ArgumentException. Callers catching ArgumentException
            // still receive it, because it derives from that type.
            if (password.Length == 0)
            {
                throw new ArgumentNullException("Password should be none empty.", parameterName);
            }
        }

        /// <summary>
        /// Validates that user operation is correct and converts it to IUserOperationCore
        /// </summary>
        /// <param name="userOperation">IUserOperation object to validate.</param>
        /// <returns>IUserOperation as IUserOperationCore object</returns>
        /// <exception cref="System.ArgumentNullException">userOperation is null.</exception>
        /// <exception cref="System.ArgumentException">userOperation is not IUserOperationCore.</exception>
        private IUserOperationCore ValidateOperation(IUserOperation userOperation)
        {
            if (userOperation == null)
            {
                throw new ArgumentNullException("userOperation");
            }

            // Any IUserOperation implementation that does not also implement IUserOperationCore is
            // rejected.
            if (!(userOperation is IUserOperationCore))
            {
                throw new ArgumentException("UserOperation should be provided by NorteNor.Interop.UserOperationFactory");
            }

            return (IUserOperationCore)userOperation;
        }

        /// <summary>
        /// Validates that administrator operation is correct
        /// </summary>
        /// <param name="administratorOperation">Administrator operation to validate</param>
        private void ValidateAdministratorOperation(IUserOperation administratorOperation)
        {
            // Checks only for null. The administrator's rights are checked separately by the
            // callers through CanEnroll.
            if (administratorOperation == null)
            {
                throw new ArgumentNullException("administratorOperation");
            }
        }
    }
}
