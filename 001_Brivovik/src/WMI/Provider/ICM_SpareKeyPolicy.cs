namespace Brivovik.WMI.Provider
{
    /// <summary>
    /// Spare key members are exposed as strings; the numbered members match the question text in
    /// their summaries.
    /// </summary>
    public interface ICM_SpareKeyPolicy
    {
        /// <summary>
        /// Allow users to create spare keys.
        /// </summary>
        string SpareKeyEnabled { get; set; }

        /// <summary>
        /// Allow users to create custom spare keys.
        /// </summary>
        string SpareKeyCustomQuestionsEnabled { get; set; }

        /// <summary>
        /// Allow users to reset their Windows logon credentials using a configured spare key.
        /// </summary>
        string SpareKeyOnWindowsLogonEnabled { get; set; }

        /// <summary>
        ///  Allow users to reset their pre-boot logon credentials using a configured spare key.
        /// </summary>
        string SpareKeyOnPreBootLogonEnabled { get; set; }

        /// <summary>
        /// What is the first school you attended?
        /// </summary>
        string SpareKeyQuestion1Enabled { get; set; }

        /// <summary>
        /// What is the first name of the boy or girl you first kissed?
        /// </summary>
        string SpareKeyQuestion2Enabled { get; set; }

        /// <summary>
        /// What is the first name of the boy or girl you first kissed?
        /// </summary>
        string SpareKeyQuestion3Enabled { get; set; }

        /// <summary>
        /// What is the first name of the oldest child in your family?
        /// </summary>
        string SpareKeyQuestion4Enabled { get; set; }

        /// <summary>
        /// What school did you attend for sixth grade?
        /// </summary>
        string SpareKeyQuestion5Enabled { get; set; }

        /// <summary>
        /// What is your childhood nickname?
        /// </summary>
        string SpareKeyQuestion6Enabled { get; set; }

        /// <summary>
        /// What was your first pet's name?
        /// </summary>
        string SpareKeyQuestion7Enabled { get; set; }

        /// <summary>
        /// What is your maternal grandmother's first name?
        /// </summary>
        string SpareKeyQuestion8Enabled { get; set; }

        /// <summary>
        /// In what city were your grandparents married?
        /// </summary>
        string SpareKeyQuestion9Enabled { get; set; }

        /// <summary>
        /// What is your spouse's or partner's birth date?
        /// </summary>
        string SpareKeyQuestion10Enabled { get; set; }

        /// <summary>
        /// Custom recovery question 1.
        /// </summary>
        string SpareKeyCustomQuestion1 { get; set; }

        /// <summary>
        /// Custom recovery question 2.
        /// </summary>
        string SpareKeyCustomQuestion2 { get; set; }

        /// <summary>
        /// Custom recovery question 3.
        /// </summary>
        string SpareKeyCustomQuestion3 { get; set; }
    }
}
