namespace Intel.Authenticate.Face
{
    /// <summary>
    /// Decides what the single action button does.
    /// </summary>
    public enum PageState
    {
        Enrollment, // On enrollment page 
        UnEnrollment, // User has already enrolled
        UnknownState // User can not be enrolled. ( Policy apply or some error )
    }
}
