/*
 * Builds a short Profile view in one of two ways. From a bare name, it is not launchable and has
 * no Id. From a ProfileJson, it copies name, launch flag, Id, location and group, and derives the
 * web flag from the location.
 */
using System;
using NorteNor.Interop.PasswordManager.Abstractions.Data;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Represents short information about a profile. 
    /// </summary>
    internal class ProfileMini : Profile
    {
        /// <summary>
        /// Gets the profile unique identifier.
        /// </summary>
        public string Id { get; private set; }

        public ProfileMini(string profileName)
        {
            // Null or empty names are rejected with ArgumentException.
            if (string.IsNullOrEmpty(profileName))
            {
                throw new ArgumentException("Argument is null or empty", "profileName");
            }
            Name = profileName;
            CanLaunch = false;
        }

        public ProfileMini(ProfileJson profile)
        {
            if (profile == null)
            {
                throw new ArgumentNullException("profile");
            }

            Name = profile.Name;
            CanLaunch = profile.CanLogin;
            Id = profile.Id;
            Location = profile.Location;
            IsWeb = ProfilePrivate.IsWebProfile(profile.Location);
            // A null or empty group name leaves Group null; otherwise a GroupPrivate is built with
            // both Name and OriginalName set to that name.
            if (string.IsNullOrEmpty(profile.Group))
            {
                Group = null;
            }
            else
            {
                var group = new GroupPrivate();
                group.Initialize(new GroupJson { Name = profile.Group, OriginalName = profile.Group });
                Group = group;
            }
        }
    }
}
