using System.Collections.Generic;
using NorteNor.OBVIZA.PasswordManager.Properties;

namespace NorteNor.OBVIZA.PasswordManager
{
    /// <summary>
    /// Lists a password field's previous values; the one the user picks is left in SelectedValue.
    /// </summary>
    public class PasswordHistoryViewModel : Caliburn.Micro.Screen
    {
        public PasswordHistoryViewModel()
        {
            DisplayName = Resources.PasswordHistory_DisplayName;
        }

        public IReadOnlyList<object> Values { get; set; }

        public object SelectedValue { get; set; }
    }
}
