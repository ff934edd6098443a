/*
 * Builds IntelUserOperation wrappers around operations made by a base UserOperationFactory. The
 * source can be a user name, a nonzero operation handle, or an existing operation that implements
 * IUserOperationCore. One base factory is kept per instance and used for every Create.
 */
using System;
using NorteNor.Interop.Core;

namespace NorteNor.Interop.OBVIZA
{
    public class IntelUserOperationFactory : IUserOperationFactory
    {
        private readonly UserOperationFactory userOperationFactoryBase;

        public IntelUserOperationFactory()
        {
            this.userOperationFactoryBase = new UserOperationFactory();
        }
        
        public IUserOperation Create(IUserName userName)
        {
            return new IntelUserOperation(this.userOperationFactoryBase.Create(userName));
        }

        public IUserOperation Create(uint userOperationHandle)
        {
            // A zero handle is rejected here, before it can reach the base factory.
            if (userOperationHandle == 0)
            {
                throw new ArgumentException("Operation handle cannot be 0.");
            }

            return new IntelUserOperation(this.userOperationFactoryBase.Create(userOperationHandle));
        }

        public IUserOperation Create(IUserOperation userOperation)
        {
            if (userOperation == null)
            {
                throw new ArgumentNullException(nameof(userOperation));
            }

            // Only instances that implement IUserOperationCore can be rewrapped; anything else
            // throws InvalidOperationException before the base factory is called.
            if (!(userOperation is IUserOperationCore))
            {
                throw new InvalidOperationException("Can not create user operation from instance, that created in another factory.");
            }

            return new IntelUserOperation(this.userOperationFactoryBase.Create(userOperation));
        }
    }
}
