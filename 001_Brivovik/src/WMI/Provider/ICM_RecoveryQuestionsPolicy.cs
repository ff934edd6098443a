namespace Brivovik.WMI.Provider
{
    /// <summary>
    /// Each question member carries that question's policy value; the summaries hold the question
    /// text.
    /// </summary>
    public interface ICM_RecoveryQuestionsPolicy
    {
        /// <summary>
        /// Enable recovery questions authentication for the user.
        /// </summary>
        string RecoveryQuestionsEnabled { get; set; }

        /// <summary>
        /// What is the first school you attended? Leave blank.
        /// </summary>
        string RecoveryQuestion1 { get; set; }

        /// <summary>
        /// What is the first name of the boy or girl you first kissed? Leave blank.
        /// </summary>
        string RecoveryQuestion2 { get; set; }

        /// <summary>
        /// What is the first name of the boy or girl you first kissed?
        /// </summary>
        string RecoveryQuestion3 { get; set; }

        /// <summary>
        /// What is the first name of the oldest child in your family? Leave blank.
        /// </summary>
        string RecoveryQuestion4 { get; set; }

        /// <summary>
        /// What school did you attend for sixth grade? Leave blank.
        /// </summary>
        string RecoveryQuestion5 { get; set; }

        /// <summary>
        /// What is your childhood nickname? Leave blank.
        /// </summary>
        string RecoveryQuestion6 { get; set; }

        /// <summary>
        /// What was your first pet's name? Leave blank.
        /// </summary>
        string RecoveryQuestion7 { get; set; }

        /// <summary>
        /// What is your maternal grandmother's first name? Leave blank.
        /// </summary>
        string RecoveryQuestion8 { get; set; }

        /// <summary>
        /// In what city were your grandparents married? Leave blank.
        /// </summary>
        string RecoveryQuestion9 { get; set; }

        /// <summary>
        /// What is your spouse's or partner's birth date? Leave blank.
        /// </summary>
        string RecoveryQuestion10 { get; set; }

        /// <summary>
        /// What is the middle name of your oldest child? Leave blank.
        /// </summary>
        string RecoveryQuestion11 { get; set; }

        /// <summary>
        /// What was the first company that you worked for as an adult?
        /// </summary>
        string RecoveryQuestion12 { get; set; }

        /// <summary>
        /// What was your favorite place to visit as a child? Leave blank.
        /// </summary>
        string RecoveryQuestion13 { get; set; }

        /// <summary>
        /// Where did you go to high school or college? Leave blank.
        /// </summary>
        string RecoveryQuestion14 { get; set; }

        /// <summary>
        /// In what city or town did your mother and father meet? Leave blank.
        /// </summary>
        string RecoveryQuestion15 { get; set; }

        /// <summary>
        /// Where were you when you had your first kiss? Leave blank.
        /// </summary>
        string RecoveryQuestion16 { get; set; }

        /// <summary>
        /// What is the name of your favorite childhood toy? Leave blank.
        /// </summary>
        string RecoveryQuestion17 { get; set; }

        /// <summary>
        /// Which hospital were you born in? Leave blank.
        /// </summary>
        string RecoveryQuestion18 { get; set; }

        /// <summary>
        /// What country did your ancestors come from? Leave blank.
        /// </summary>
        string RecoveryQuestion19 { get; set; }

        /// <summary>
        /// Which do you prefer: coffee, tea or milk? Leave blank.
        /// </summary>
        string RecoveryQuestion20 { get; set; }

        /// <summary>
        /// What is your mother's birthplace? Leave blank.
        /// </summary>
        string RecoveryQuestion21 { get; set; }

        /// <summary>
        /// What is the name of a college you applied to but didn't attend? Leave blank.
        /// </summary>
        string RecoveryQuestion22 { get; set; }

        /// <summary>
        /// Custom recovery question 1.
        /// </summary>
        string RecoveryCustomQuestion1 { get; set; }

        /// <summary>
        /// Custom recovery question 2.
        /// </summary>
        string RecoveryCustomQuestion2 { get; set; }

        /// <summary>
        /// Custom recovery question 3.
        /// </summary>
        string RecoveryCustomQuestion3 { get; set; }
    }
}
