namespace Brivovik.WMI.Provider
{
    /// <summary>
    /// Smart card options are exposed as strings and converted only when stored.
    /// </summary>
    public interface ICM_SmartcardPolicy
    {
        /// <summary>
        /// Support Microsoft Smart Cards.
        /// </summary>
        string SmartcardMSSupportEnabled { get; set; }

        /// <summary>
        /// Logout All User Applications when Smart Card is Removed.
        /// </summary>
        string SmartcardLockUponRemoval { get; set; }

        /// <summary>
        /// Specifies a user authentication factor that can be authenticated with a smart card.
        /// </summary>
        string SmartcardRemovalBehavior { get; set; }
    }
}
