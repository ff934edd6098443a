namespace Intel.Authenticate.PtdPin.Helpers
{
    /// <summary>
    /// The actions of the enrollment page on the MFA library.
    /// </summary>
    public enum IaAction
    {
        Check,
        Enroll,
        UnEnroll
    }

    /// <summary>
    /// The page that shows the result of an action; the page control hands each result to it.
    /// </summary>
    public interface IResultPage
    {
        void UpdatePage(ControlResponse response);
    }
}
