using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace NorteNor.OBVIZA
{
    /// <summary>
    /// A modal message with one button per command. ShowDialog returns the index of the chosen
    /// command, or CancelIndex when the dialog is closed without a choice.
    /// </summary>
    public class MessageBoxViewModel : Screen
    {
        private readonly IWindowManager windowManager;
        private int? selectedIndex;

        public MessageBoxViewModel(IWindowManager windowManager)
        {
            this.windowManager = windowManager ?? throw new ArgumentNullException(nameof(windowManager));
        }

        public string Content { get; set; }

        public IList<string> Commands { get; } = new List<string>();

        /// <summary>The result of closing the dialog without a choice (-1 unless set).</summary>
        public int CancelIndex { get; set; } = -1;

        /// <summary>The command that Enter chooses.</summary>
        public int DefaultIndex { get; set; }

        /// <summary>Marks a dialog that confirms a destructive action.</summary>
        public bool IsDanger { get; set; }

        public int ShowDialog()
        {
            selectedIndex = null;
            windowManager.ShowDialog(this);
            return selectedIndex ?? CancelIndex;
        }

        /// <summary>Chooses a command by its text and closes the dialog.</summary>
        public void Select(string command)
        {
            var index = Commands.IndexOf(command);
            if (index < 0) return;

            selectedIndex = index;
            TryClose(true);
        }
    }
}
