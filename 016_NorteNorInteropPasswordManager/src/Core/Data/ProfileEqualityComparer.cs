using System;
using System.Collections.Generic;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Implements comparison for the profile domain type. 
    /// </summary>
    internal class ProfileEqualityComparer : IEqualityComparer<ProfileJson>
    {
        /// <summary>
        /// One shared stateless instance, created by the static constructor.
        /// </summary>
        public static ProfileEqualityComparer Instance { get; private set; }

        static ProfileEqualityComparer()
        {
            Instance = new ProfileEqualityComparer();
        }
        
        /// <summary>
        /// Profiles are equal only by Id. Null arguments throw, so collections passed in must not
        /// contain null.
        /// </summary>
        public bool Equals(ProfileJson x, ProfileJson y)
        {
            if (x == null)
            {
                throw new ArgumentNullException("x");
            }
            if (y == null)
            {
                throw new ArgumentNullException("y");
            }
            
            return x.Id == y.Id;
        }

        /// <summary>
        /// Gets the profile unique identifier hash code.
        /// </summary>
        /// <param name="obj">A <see cref="ProfileJson"/> instance.</param>
        /// <returns>The profile ID hash code.</returns>
        public int GetHashCode(ProfileJson obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Throws NullReferenceException if Id is null.
            return obj.Id.GetHashCode();
        }
    }
}
