namespace NorteNor.Interop.Cards
{
    /// <summary>
    /// Policy registry keys.
    /// </summary>
    public static class PolicyKeysCards
    {
        /// <summary>
        /// Lock system on smart card removal. Disabled by default.
        /// </summary>
        public const string LockOnSmartCardRemove = "A5CC6FBE-77AD-4C45-81C1-74A2344D1667";
    }
}
