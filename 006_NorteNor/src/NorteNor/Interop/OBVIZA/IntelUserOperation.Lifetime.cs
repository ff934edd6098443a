using System;
using NorteNor.Interop.Core;
using RenvaRa;

namespace NorteNor.Interop.OBVIZA
{
    /// <summary>
    /// The other half of IntelUserOperation: it wraps an operation of the base factory and its
    /// agent object, and hears the agent's state changes until disposed.
    /// </summary>
    partial class IntelUserOperation
    {
        private readonly IUserOperationCore userOperationCore;

        public IntelUserOperation(IUserOperation userOperation)
        {
            userOperationCore = userOperation.ValidateUserOperationCore();
            authOperationCom = (IAuthOperation2)userOperationCore.ComOperation;
            authOperationComEvents = (_IAuthOperationEventsEx_Event)userOperationCore.ComOperation;
            authOperationComEvents.StateChangedEx += AuthOperationComEvents_StateChangedEx;
        }

        public void Dispose()
        {
            authOperationComEvents.StateChangedEx -= AuthOperationComEvents_StateChangedEx;
            userOperationCore.Dispose();
        }
    }
}
