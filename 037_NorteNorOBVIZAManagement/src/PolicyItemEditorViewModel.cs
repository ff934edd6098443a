/*
 * Backs a dialog that builds one credential policy from three chained selections: a first
 * credential and up to two extra ones. The three collection views hold the same credential items.
 * The filters on the second and third lists read the current items of the lists before them, and
 * the CurrentChanged handlers reset and refresh the later lists whenever an earlier choice
 * changes. The selected types are OR-ed into the new policy. Save checks that policy against the
 * existing ones, may ask to replace overlapping policies, and closes the dialog with true or
 * false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using Caliburn.Micro;
using NorteNor.Interop;

namespace NorteNor.OBVIZA.Management
{
    public class PolicyItemEditorViewModel : Screen
    {
        /// <summary>
        /// Wraps one credential extension for binding; the "no other credential" item has no
        /// Metadata, and GetCurrentPolicyMetadata relies on that null to leave it out.
        /// </summary>
        public class CredentialItem
        {
            public string DisplayName { get; set; }
            public CredentialTypes CredentialType { get; set; }
            internal Lazy<IExtension, CredentialExtensionMetadata> Metadata { get; set; }
            public override string ToString()
            {
                return DisplayName;
            }
        }

        private readonly IWindowManager windowManager;
        private readonly bool onlyPrimary;
        /// <summary>
        /// Existing policies, used to find duplicates and overlaps with the new selection.
        /// </summary>
        private readonly CredentialTypes[] currentPolicy;
        private readonly Lazy<IExtension, CredentialExtensionMetadata>[] credentials;

        /// <summary>
        /// 01 holds the first credential and has no empty item; 02 and 03 start with the "no other
        /// credential" item and are narrowed by Filter02 and Filter03.
        /// </summary>
        public ICollectionView Credentials01 { get; }
        public ICollectionView Credentials02 { get; }
        public ICollectionView Credentials03 { get; }

        public PolicyItemEditorViewModel(bool onlyPrimary, CredentialTypes[] currentPolicy, Lazy<IExtension, CredentialExtensionMetadata>[] credentials, IWindowManager windowManager)
        {
            this.windowManager = windowManager;
            this.onlyPrimary = onlyPrimary;
            this.currentPolicy = currentPolicy;
            this.credentials = credentials;
            Credentials01 = new ListCollectionView(GetCredentials(credentials, onlyPrimary, false));
            Credentials02 = new ListCollectionView(GetCredentials(credentials, false, true));
            Credentials03 = new ListCollectionView(GetCredentials(credentials, false, true));
            // The handlers and filters are attached before the lists are moved to their first
            // items, so the later lists are narrowed against the starting first choice.
            Credentials01.CurrentChanged += OnCurrentChanged01;
            Credentials02.CurrentChanged += OnCurrentChanged02;
            Credentials02.Filter = Filter02;
            Credentials03.Filter = Filter03;
            Credentials01.MoveCurrentToFirst();
            Credentials02.MoveCurrentToFirst();
            Credentials03.MoveCurrentToFirst();
            // Starts empty and is set only when the user confirms replacing conflicting policies
            // in Save.
            PoliciesToDelete = new CredentialTypes[0];
        }

        /// <summary>
        /// Read by the caller after the dialog closes with true, to remove the policies the new one
        /// replaces.
        /// </summary>
        public CredentialTypes[] PoliciesToDelete { get; private set; }

        public void Save()
        {
            var policyName = GetPolicyName(GetCurrentPolicy());
            // CheckForExistsPolicyItem returns false when an identical policy already exists; the
            // user is told, and the dialog stays open.
            if (!CheckForExistsPolicyItem())
            {
                new MessageBoxViewModel(windowManager)
                { 
                    Content = string.Format(Properties.Resources.PolicyEditor_Message_ConflictExists, policyName),
                    Commands = {  Properties.Resources.Button_OK }
                }.ShowDialog();
                return;
            }

            CredentialTypes[] conflictPolicies;
            // A conflict is an existing policy whose flags contain the new one or are contained by
            // it.
            if (!CheckForConflictPolicyItem(out conflictPolicies))
            {
                var conflictWith = string.Join("\r\n", conflictPolicies.Select(GetPolicyName));
                var result = new MessageBoxViewModel(windowManager)
                    {
                        Content = string.Format(Properties.Resources.PolicyEditor_Message_ConflictWith, policyName, conflictWith),
                        Commands =
                        {
                            Properties.Resources.Button_Yes,
                            Properties.Resources.Button_Cancel
                        },
                        CancelIndex = 1
                    }.ShowDialog();
                // Only the first button (Yes, index 0) goes on; Cancel or closing the box keeps
                // the dialog open and PoliciesToDelete unchanged.
                if (result != 0) return;
                PoliciesToDelete = conflictPolicies;
            }
            TryClose(true);
        }

        public void Cancel()
        {
            TryClose(false);
        }

        public CredentialTypes GetCurrentPolicy()
        {
            // Every list always has a current item, because each handler moves lists to their
            // first item instead of clearing the selection; the empty item's type is OR-ed in
            // along with the others.
            return ((CredentialItem)Credentials01.CurrentItem).CredentialType | ((CredentialItem)Credentials02.CurrentItem).CredentialType | ((CredentialItem)Credentials03.CurrentItem).CredentialType;
        }

        public IList<Lazy<IExtension, CredentialExtensionMetadata>> GetCurrentPolicyMetadata()
        {
            // Nulls come from the "no other credential" item, so the result has one to three
            // entries.
            return new Lazy<IExtension, CredentialExtensionMetadata>[] { ((CredentialItem)Credentials01.CurrentItem).Metadata, ((CredentialItem)Credentials02.CurrentItem).Metadata, ((CredentialItem)Credentials03.CurrentItem).Metadata }
                .Where(p => p != null)
                .ToArray();
        }

        private void OnCurrentChanged01(object sender, EventArgs e)
        {
            // When the first choice equals a later list's choice, that list goes back to its first
            // item, so no credential is picked twice.
            var p1 = ((CredentialItem)Credentials01.CurrentItem).CredentialType;
            var p2 = ((CredentialItem)Credentials02.CurrentItem).CredentialType;
            var p3 = ((CredentialItem)Credentials03.CurrentItem).CredentialType;
            if (p1 == p2) Credentials02.MoveCurrentToFirst();
            if (p1 == p3) Credentials03.MoveCurrentToFirst();
            // With onlyPrimary, Password as the first choice, and IntelAuthenticate off, the
            // second credential is forced to Fingerprint and the third to its first item. The
            // refresh comes first so that the filtered view holds the Fingerprint item before
            // MoveCurrentTo is called.
            if (p1 == CredentialTypes.Password && onlyPrimary && !SynoVex.IsIntelAuthenticateEnabled)
            {
                Credentials02.Refresh();
                Credentials02.MoveCurrentTo(Credentials02.Cast<CredentialItem>().First(p => p.CredentialType == CredentialTypes.Fingerprint));
                Credentials03.MoveCurrentToFirst();
            }
            Credentials02.Refresh();
            Credentials03.Refresh();
        }

        private void OnCurrentChanged02(object sender, EventArgs e)
        {
            var p2 = ((CredentialItem)Credentials02.CurrentItem).CredentialType;
            var p3 = ((CredentialItem)Credentials03.CurrentItem).CredentialType;
            if (p2 == p3) Credentials03.MoveCurrentToFirst();
            // With no second credential, the third list is reset too, so a third choice cannot
            // stand without a second.
            if (p2 == CredentialTypes.None) Credentials03.MoveCurrentToFirst();
            Credentials03.Refresh();
        }

        private bool Filter02(object p)
        {
            var item = (CredentialItem)p;
            var p1 = ((CredentialItem)Credentials01.CurrentItem).CredentialType;
            // Matches the forced Password + Fingerprint case in OnCurrentChanged01: only
            // Fingerprint is offered here.
            if (p1 == CredentialTypes.Password && onlyPrimary && !SynoVex.IsIntelAuthenticateEnabled)
                return item.CredentialType == CredentialTypes.Fingerprint;
            // The empty item always stays, so the list is never left without an item to move to.
            if (item.CredentialType == CredentialTypes.None) return true;
            if (p1 == CredentialTypes.Security) return false;
            return item.CredentialType != p1;
        }

        private bool Filter03(object p)
        {
            var item = (CredentialItem)p;
            var p1 = ((CredentialItem)Credentials01.CurrentItem).CredentialType;
            var p2 = ((CredentialItem)Credentials02.CurrentItem).CredentialType;
            // The empty item passes first, so in the forced Password case and the Security case
            // the third list shows only the empty item.
            if (item.CredentialType == CredentialTypes.None) return true;
            if (p1 == CredentialTypes.Security) return false;
            if (p1 == CredentialTypes.Password && onlyPrimary && !SynoVex.IsIntelAuthenticateEnabled) return false;
            return item.CredentialType != p1 && item.CredentialType != p2;
        }

        private bool CheckForExistsPolicyItem()
        {
            var newPolicy = GetCurrentPolicy();
            // True means the new policy is not yet present; an empty list of existing policies
            // always passes.
            return currentPolicy.Length == 0 || currentPolicy.All(p => p != newPolicy);
        }

        private bool CheckForConflictPolicyItem(out CredentialTypes[] conflictPolicies)
        {
            var newPolicy = GetCurrentPolicy();
            // Example: with an existing Password|Fingerprint, a new Password conflicts, because
            // the existing value has the new one's flag.
            conflictPolicies = currentPolicy.Where(p => p.HasFlag(newPolicy) || newPolicy.HasFlag(p)).ToArray();
            return conflictPolicies.Length == 0;
        }

        private string GetPolicyName(CredentialTypes policy)
        {
            // For each value that policy.ToArray() yields, the matching extensions are taken and
            // sorted by Order. Their display names are joined, and blanks are skipped, giving text
            // like "A + B".
            var entityNames = policy.ToArray()
                                    .SelectMany(p => credentials.Where(c => c.Metadata.CredentialTypes == p))
                                    .OrderBy(p => p.Metadata.Order)
                                    .Select(p => (p.Value as IHaveDisplayName)?.DisplayName)
                                    .Where(p => !string.IsNullOrEmpty(p))
                                    .ToArray();
            return string.Join(" + ", entityNames);
        }

        private static string GetDisplayName(object obj)
        {
            var displayName = obj as IHaveDisplayName;
            // Falls back to ToString when the extension has no display name.
            return displayName == null ? obj.ToString() : displayName.DisplayName;
        }

        private static List<CredentialItem> GetCredentials(IEnumerable<Lazy<IExtension, CredentialExtensionMetadata>> credentials, bool onlyPrimary, bool addEmpty)
        {
            // Items are created in Metadata.Order order, and the list-level overload keeps that
            // order.
            return GetCredentials(credentials.OrderBy(p => p.Metadata.Order).Select(p => new CredentialItem { DisplayName = GetDisplayName(p.Value), CredentialType = p.Metadata.CredentialTypes, Metadata = p }).ToList(), onlyPrimary, addEmpty);
        }

        private static List<CredentialItem> GetCredentials(IEnumerable<CredentialItem> credentials, bool onlyPrimary, bool addEmpty)
        {
            // Security credentials are never offered in any list.
            var result = credentials.Where(p => p.CredentialType != CredentialTypes.Security).ToList();
            // With onlyPrimary, only primary credentials and Password remain.
            if (onlyPrimary) result = result.Where(p => p.CredentialType.IsPrimary() || p.CredentialType == CredentialTypes.Password).ToList();
            // The empty item goes at index 0, so MoveCurrentToFirst selects it unless a filter
            // hides it.
            if (addEmpty) result.Insert(0, new CredentialItem { DisplayName = Properties.Resources.ComboItem_NoOtherCredential, CredentialType = CredentialTypes.None });
            return result;
        }
    }
}
