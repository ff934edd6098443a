using System.ComponentModel;

namespace NorteNor.Interop.RecoveryQuestions
{
    /// <summary>
    /// Defines the policy administrator's setting for the recovery question.
    /// </summary>
    public interface IRecoveryQuestionSetting : IRecoveryQuestion, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether the recovery question is enabled.
        /// </summary>
        bool IsEnabled { get; set; }
    }
}
