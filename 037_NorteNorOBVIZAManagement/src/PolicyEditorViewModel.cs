using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using NorteNor.Interop;
using NorteNor.Interop.Core;

namespace NorteNor.OBVIZA.Management
{
    /// <summary>
    /// The policy editor page: the logon and session policies of administrators, of users or of
    /// the agent engine, as the module configures it. Items are built with the item editor dialog
    /// from the credential tiles, and saved through the elevated policy saver.
    /// </summary>
    public class PolicyEditorViewModel : Screen, IExtension, INavigationExtension
    {
        private const string CredentialTilesId = "4E05B933-90A5-42B5-AA08-8922A752973E";
        private const string LogonAdminPolicyKey = "C091A9B6-8BAA-4379-85E5-C5AD112BF085";
        private const string SessionAdminPolicyKey = "2AFAD9D6-6879-46EF-96C6-1F3FDA898564";
        private const string LogonUserPolicyKey = "56E81269-9504-412E-ABE5-71A1CA576EE4";
        private const string SessionUserPolicyKey = "559FCB1B-5483-42BF-9B70-2664C3AAA858";
        private readonly IWindowManager windowManager;
        private readonly IElevationMoniker<IPolicySaver> policySaverMoniker;
        private readonly Lazy<IExtension, CredentialExtensionMetadata>[] credentials;
        private string logonPolicyKey;
        private string sessionPolicyKey;
        private bool isIaPolicy;

        public PolicyEditorViewModel(IWindowManager windowManager, IElevationMoniker<IPolicySaver> policySaverMoniker, IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>> extensions)
        {
            this.windowManager = windowManager;
            this.policySaverMoniker = policySaverMoniker;
            credentials = extensions.Where(p => p.Metadata.ParentId == CredentialTilesId && p.Metadata.CredentialTypes != CredentialTypes.None).ToArray();
        }

        public string Description { get; private set; }

        public BindableCollection<PolicyItemViewModel> LogonPolicy { get; } = new BindableCollection<PolicyItemViewModel>();

        public BindableCollection<PolicyItemViewModel> SessionPolicy { get; } = new BindableCollection<PolicyItemViewModel>();

        public void ConfigureForAdminPolicy() => Configure(Properties.Resources.AdminPolicies_DisplayName, Properties.Resources.AdminPolicies_Description, LogonAdminPolicyKey, SessionAdminPolicyKey, false);

        public void ConfigureForUserPolicy() => Configure(Properties.Resources.UserPolicies_DisplayName, Properties.Resources.UserPolicies_Description, LogonUserPolicyKey, SessionUserPolicyKey, false);

        public void ConfigureForIaPolicy() => Configure(Properties.Resources.IaPolicies_DisplayName, Properties.Resources.IaPolicies_Description, "OSLogin", "SessLogin", true);

        private void Configure(string displayName, string description, string logonKey, string sessionKey, bool isIa)
        {
            DisplayName = displayName;
            Description = description;
            logonPolicyKey = logonKey;
            sessionPolicyKey = sessionKey;
            isIaPolicy = isIa;
        }

        /// <summary>Loads the saved policies (the engine's policy starts from the user policies).</summary>
        public Task<bool> NavigateToAsync(NavigationArgs navigationArgs)
        {
            Load(LogonPolicy, isIaPolicy ? LogonUserPolicyKey : logonPolicyKey);
            Load(SessionPolicy, isIaPolicy ? SessionUserPolicyKey : sessionPolicyKey);
            return Task.FromResult(true);
        }

        public void AddLogonItem() => AddItem(LogonPolicy, true);

        public void AddSessionItem() => AddItem(SessionPolicy, false);

        public void DeleteItem(PolicyItemViewModel item)
        {
            var result = new MessageBoxViewModel(windowManager)
            {
                Content = string.Format(Properties.Resources.PolicyEditor_Message_DeleteConfirmation, item.DisplayName),
                Commands = { Properties.Resources.Button_Yes, Properties.Resources.Button_No },
                CancelIndex = 1
            }.ShowDialog();
            if (result != 0) return;
            LogonPolicy.Remove(item);
            SessionPolicy.Remove(item);
        }

        public void Save()
        {
            if (LogonPolicy.Count == 0)
            {
                new MessageBoxViewModel(windowManager) { Content = Properties.Resources.PolicyEditor_Message_LogonPolicyEmpty, Commands = { Properties.Resources.Button_OK } }.ShowDialog();
                return;
            }
            try
            {
                using (var policySaver = policySaverMoniker.Create())
                {
                    policySaver.Instance.SetPolicy(logonPolicyKey, LogonPolicy.Select(p => (ulong)p.CredentialTypes).ToArray());
                    policySaver.Instance.SetPolicy(sessionPolicyKey, SessionPolicy.Select(p => (ulong)p.CredentialTypes).ToArray());
                    policySaver.Instance.Save();
                }
                new MessageBoxViewModel(windowManager) { Content = Properties.Resources.PolicyEditor_Message_Saved, Commands = { Properties.Resources.Button_OK } }.ShowDialog();
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                ex.HandleException();
            }
        }

        private void Load(BindableCollection<PolicyItemViewModel> items, string key)
        {
            items.Clear();
            items.AddRange(DPEnvironment.DPApiCore.GetPolicyValue(key, new CredentialTypes[0]).Where(p => p != CredentialTypes.None).Select(CreateItem));
        }

        private void AddItem(BindableCollection<PolicyItemViewModel> items, bool onlyPrimary)
        {
            var editor = new PolicyItemEditorViewModel(onlyPrimary, items.Select(p => p.CredentialTypes).ToArray(), credentials, windowManager)
            {
                DisplayName = Properties.Resources.PolicyEditorDialog_TitleAdd
            };
            if (windowManager.ShowDialog(editor) != true) return;
            foreach (var item in items.Where(p => editor.PoliciesToDelete.Contains(p.CredentialTypes)).ToArray())
                items.Remove(item);
            items.Add(new PolicyItemViewModel(editor.GetCurrentPolicy(), editor.GetCurrentPolicyMetadata()));
        }

        private PolicyItemViewModel CreateItem(CredentialTypes policy)
        {
            return new PolicyItemViewModel(policy, credentials.Where(p => policy.HasFlag(p.Metadata.CredentialTypes)));
        }
    }
}
