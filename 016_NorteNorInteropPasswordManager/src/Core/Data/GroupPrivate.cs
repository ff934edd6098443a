/*
 * Edits a GroupJson through the Group base: Initialize loads an existing group, and
 * ToNewJsonObject returns a copy carrying the edited name.
 */
using System;
using NorteNor.Interop.PasswordManager.Abstractions.Services.CredentialsManagement;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    internal class GroupPrivate : Group, IPrivateObject<GroupJson>
    {
        public bool IsNew { get; set; }

        public GroupJson OriginalValue { get; set; }

        public GroupPrivate()
        {
            IsNew = true;
            // A new group's OriginalName stays empty, and the comparer uses that value as the
            // group's identity.
            OriginalValue = new GroupJson
            {
                OriginalName = string.Empty,
                Name = string.Empty
            };
        }

        public void Initialize(GroupJson originalGroup)
        {
            if (originalGroup == null)
            {
                throw new ArgumentNullException("originalGroup");
            }

            IsNew = false;
            Name = originalGroup.Name;
            OriginalValue = originalGroup;
        }

        public GroupJson ToNewJsonObject()
        {
            // There is no IsNew check here, so new groups can also be converted, but only with a
            // non-blank name.
            if (string.IsNullOrWhiteSpace(Name))
            {
                throw new InvalidOperationException("Group name value should be non empty.");
            }

            var img = OriginalValue.Clone();

            img.Name = Name;

            return img;
        }
    }
}
