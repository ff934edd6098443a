using System;
using System.Collections.Generic;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.OBVIZA;

namespace Security.Tests
{
    /// <summary>
    /// What the console hands a module's pages: its application context, authentication state,
    /// busy manager and window manager (dialogs answered by Confirm, popups and errors recorded),
    /// and an elevation moniker that creates the elevated class in process.
    /// </summary>
    internal class ModuleContext : IApplicationContext, IAuthenticationState, IBusyManager, IWindowManager
    {
        public IUserOperation UserOperation { get; set; }
        public bool IsRebootRequired { get; set; }
        public string UserName { get; set; }
        public bool Confirm { get; set; } = true;
        public string Shown { get; private set; }
        public List<object> Dialogs { get; } = new List<object>();

        public void RebootRequired() { }
        public void SetIdentifiedUser(IUserOperation userOperation, CredentialTypes credentialType) => UserOperation = userOperation;
        public void Block() { }
        public void Unblock() { }

        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            Dialogs.Add(rootModel);
            if (rootModel is MessageBoxViewModel message && Confirm)
                message.Select(message.Commands[0]);
            return Confirm;
        }

        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) { }

        public void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null) => Shown = ((PopupMessageViewModel)rootModel).Content;

        public static IElevationMoniker<TInterface> Moniker<TInterface, TClass>() where TClass : TInterface, new()
        {
            return new InProcessMoniker<TInterface, TClass>();
        }

        private class InProcessMoniker<TInterface, TClass> : IElevationMoniker<TInterface>, IElevated<TInterface> where TClass : TInterface, new()
        {
            public TInterface Instance { get; private set; }
            public IElevated<TInterface> Create()
            {
                Instance = new TClass();
                return this;
            }
            public void Dispose() { }
        }
    }
}
