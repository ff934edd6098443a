using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.Interop;

namespace NorteNor.OBVIZA.Management
{
    /// <summary>
    /// My policies: the signed-in user's logon, session and (with the agent engine) VPN policies,
    /// in the console or as the root page of user enrollment, where it closes only once the logon
    /// policy is enrolled. The view's reset link resets the agent engine.
    /// </summary>
    [Extension("40122CE7-9E34-4387-991E-B227DED693C5", "F06BF41A-882D-42B5-9C30-8948F62555F3")]
    public class MyPoliciesViewModel : Screen, IExtension
    {
        private readonly IApplicationContext applicationContext;
        private readonly IWindowManager windowManager;
        private readonly IElevationMoniker<IResetElevatedManager> resetManagerMoniker;
        private bool isExternal;

        public MyPoliciesViewModel(IApplicationContext applicationContext, IWindowManager windowManager, IElevationMoniker<IResetElevatedManager> resetManagerMoniker)
        {
            this.applicationContext = applicationContext;
            this.windowManager = windowManager;
            this.resetManagerMoniker = resetManagerMoniker;
        }

        public string DescriptionInstructions { get; private set; }

        public string Description { get; private set; }

        public string SessionPolicyElement { get; private set; }

        public string VpnPolicyElement { get; private set; }

        public void ConfigureDefault()
        {
            DisplayName = Properties.Resources.MyPolicies_DisplayName;
            isExternal = false;
        }

        public void ConfigureExternal()
        {
            DisplayName = Properties.Resources.MyPolicy_Text_UserEnrollmentTitle;
            DescriptionInstructions = Properties.Resources.MyPolicies_Description_Instructions;
            isExternal = true;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            var userOperation = applicationContext.UserOperation;
            Description = Properties.Resources.MyPolicy_LogonPolicy_Description + "\r\n" + ToText(userOperation.GetLogOnPolicy());
            var sessionPolicy = userOperation.GetSessionPolicy();
            SessionPolicyElement = sessionPolicy.Length == 0 ? Properties.Resources.MyPolicy_SessionPolicyEmpty : ToText(sessionPolicy);
            VpnPolicyElement = SynoVex.IsIntelAuthenticateEnabled ? ToText(((IIntelUserOperation)userOperation).GetUserVpnPolicy()) : null;
            NotifyOfPropertyChange(string.Empty);
        }

        /// <summary>In user enrollment the page closes only once the user holds a credential of the logon policy.</summary>
        public void CloseButton()
        {
            if (isExternal && PolicyValidator.HasUncompletedPolicy(applicationContext.UserOperation, applicationContext.UserOperation.GetLogOnPolicy()))
            {
                new MessageBoxViewModel(windowManager) { Content = Properties.Resources.MyPolicies_Message_QuitNotEnrolled, Commands = { Properties.Resources.Button_OK } }.ShowDialog();
                return;
            }
            TryClose();
        }

        public async void ResetSystem()
        {
            var selection = new MessageBoxViewModel(windowManager)
            {
                Content = Properties.Resources.PolicyEditor_Message_ResetIntelConfirm,
                Commands = { Properties.Resources.Button_Yes, Properties.Resources.Button_No },
                CancelIndex = 1,
                IsDanger = true
            }.ShowDialog();
            if (selection != 0) return;
            try
            {
                using (var resetManager = resetManagerMoniker.Create())
                    await Task.Run(() => resetManager.Instance.ResetIntelAuthenticate());
                new MessageBoxViewModel(windowManager) { Content = Properties.Resources.PolicyEditor_Message_ResetIntelSuccess, Commands = { Properties.Resources.Button_OK } }.ShowDialog();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private static string ToText(CredentialTypes[] policy)
        {
            return string.Join("\r\n", policy.Select(p => string.Join(" + ", p.ToArray())));
        }
    }
}
