namespace NorteNor.Interop.Fingerprint
{
    /// <summary>
    /// Location of the storage
    /// </summary>
    public enum StorageType
  {
        /// <summary>
        /// Engine is not initialized properly.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// The database.
        /// </summary>
        Database,

        /// <summary>
        /// The reader.
        /// </summary>
        Reader,
    }
}
