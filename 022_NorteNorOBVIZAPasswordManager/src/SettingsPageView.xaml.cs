/*
 * Turns key presses in a settings text box into hotkey text: the held modifiers and one held
 * letter are read from the keyboard state and written as, for example, "Shift+Ctrl+K" in place of
 * normal typing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NorteNor.OBVIZA.PasswordManager {
    public partial class SettingsPageView : UserControl {

        //
        //  public
        //

        public SettingsPageView() : base() {
            InitializeComponent();
        }

        //
        //  private
        //

        private void HotkeyTextBox_PreviewKeyDown(object sender, KeyEventArgs e) {
            var txtBox = (TextBox)sender;
            // List order sets text order, so Shift comes before Ctrl; holding both Shift keys
            // gives "Shift+Shift".
            var modifiers = new List<Key> { Key.LeftShift, Key.RightShift, Key.RightAlt, Key.LeftAlt, Key.LeftCtrl, Key.RightCtrl, Key.LWin, Key.RWin, Key.System };
            //keys 44-69 are the letters A-Z
            var symbols = Enumerable.Range(44,26).Select(p => (Key)p).ToArray();
            var hotkeys = new List<Key>();

            hotkeys.AddRange(modifiers.Where(p => e.KeyboardDevice.IsKeyDown(p)));//add key modifier alt, ctrl, shift etc.

            // Only the first held letter counts; Key.None, the default, lies outside the letters
            // and so means no letter.
            var pressedKey = symbols.FirstOrDefault(p => e.KeyboardDevice.IsKeyDown(p));//add pressed letter key
            if (pressedKey != default(Key))
                hotkeys.Add(pressedKey);

            // If nothing is recognised, the event is left unhandled and the key types normally.
            if (hotkeys.Count == 0) {
                return;
            }

            txtBox.Text = string.Join("+", hotkeys.Select(KeyToString));
            txtBox.SelectionStart = txtBox.Text.Length;
            txtBox.SelectionLength = 0;
            // Handling the event stops the raw key from also being typed.
            e.Handled = true;
        }

        private static string KeyToString(Key key) {
            switch (key) {
                case Key.LeftShift:
                case Key.RightShift:
                    return "Shift";
                case Key.RightAlt:
                case Key.LeftAlt:
                    return "Alt";
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    return "Ctrl";
                case Key.LWin:
                case Key.RWin:
                    return "Win";
                default:
                    // Letters and Key.System fall through to their enum names.
                    return key.ToString();
            }
        }

    }
}
