using System.ComponentModel;

namespace NorteNor.Interop.RecoveryQuestions
{
    /// <summary>
    /// Defines a recovery question
    /// </summary>
    public interface IRecoveryQuestion : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the text of the recovery question.
        /// </summary>
        string Text { get; set; }
    }
}
