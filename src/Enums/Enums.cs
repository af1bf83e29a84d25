namespace RalreRix.Enums
{
    /// <summary>
    /// Indicated the different states for an entity.
    /// </summary>
    public enum SyncActionEnum
    {
        /// <summary>
        /// These values are the ones exchanged with the server, so they must not be renumbered.
        /// </summary>
        Save = 1,
        Delete = -1
    }

    /// <summary>
    /// The numeric values may be stored or sent elsewhere, so do not renumber them.
    /// </summary>
    public enum UserTypeEnum { SuperAdmin=0, Admin=1, User=2, RestrictedUser=3 }
}
