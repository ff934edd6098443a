using System;
using System.Collections.Generic;
using NorteNor.Interop.PasswordManager.Abstractions.Data;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Represents a settings parameter for in-memory work. 
    /// </summary>
    internal class SettingsParameterPrivate : SettingsParameter, IPrivateObject<SettingsParameterJson>
    {
        #region Constants

        /// <summary>
        /// The serialized default value for <see cref="SettingsParameterName.Hotkey"/>.
        /// </summary>
        public const string DefaultHotkey = "Ctrl+Win+H";

        #endregion

        #region Interface implementations

        /// <summary>
        /// Determines whether the current instance is not serialized yet.
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Gets the original serialized object.
        /// </summary>
        public SettingsParameterJson OriginalValue { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Maps each quick action to its serialized string both ways; lookups by enum or by string
        /// go through this one table, so a name missing here fails both reading and writing.
        /// </summary>
        private readonly EnumMapCollection<QuickAction> quickActionMapping =
            new EnumMapCollection<QuickAction>
            {
                {QuickAction.None, "NONE"},
                {QuickAction.Otp, "OTI"},
                {QuickAction.FastConnect, "FASTCONNECT"},
                {QuickAction.LockWorkstation, "LOCKWORKSTATION"},
                {QuickAction.FastSwitch, "FASTSWITCH"}
            };

        #endregion

        #region Constructor

        /// <summary>
        /// Used for items that are not serialized yet; the empty JSON object gives ToNewJsonObject
        /// something to clone.
        /// </summary>
        public SettingsParameterPrivate()
        {
            IsNew = true;
            OriginalValue = new SettingsParameterJson();
        }

        /// <summary>
        /// Builds the default for a parameter that has no stored value. IsNew is left false here,
        /// unlike the parameterless constructor.
        /// </summary>
        public SettingsParameterPrivate(SettingsParameterName parameterName)
        {
            OriginalValue = new SettingsParameterJson();
            OriginalValue.Name = parameterName;
            // Any name without a case here is rejected, so a new parameter name needs its own
            // default.
            switch (parameterName)
            {
                case SettingsParameterName.Synchronization:
                case SettingsParameterName.IsManagedV1:
                case SettingsParameterName.ShowTrainingPrompt:
                case SettingsParameterName.PwmPolicyRequireLowerCaseCharacters:
                case SettingsParameterName.PwmPolicyRequireNumericCharacters:
                case SettingsParameterName.PwmPolicyRequireSpecialCharacters:
                case SettingsParameterName.PwmPolicyRequireUpperCaseCharacters:
                    OriginalValue.Type = SettingsType.Bool;
                    OriginalValue.Value = false;

                    IsEnabled = true;
                    Value = false;
                    break;
                case SettingsParameterName.PwmPolicyCompromisedThresholdInDays:
                case SettingsParameterName.PwmPolicyMinimumPasswordLength:
                    OriginalValue.Type = SettingsType.Integer;
                    OriginalValue.Value = 0;

                    IsEnabled = true;
                    Value = 0;
                    break;
                case SettingsParameterName.Hotkey:
                    Value = DefaultHotkey;

                    OriginalValue.Value = DefaultHotkey;
                    OriginalValue.Type = SettingsType.String;

                    IsEnabled = true;
                    break;
                case SettingsParameterName.QuickLaunch1:
                case SettingsParameterName.QuickLaunch2:
                case SettingsParameterName.QuickLaunch3:
                    OriginalValue.Type = SettingsType.String;
                    // The stored default is the serialized string for None, while Value holds the
                    // enum itself.
                    OriginalValue.Value = quickActionMapping[QuickAction.None];

                    IsEnabled = true;
                    Value = QuickAction.None;
                    break;
                // QuickLaunch0 lists the available actions. It is read-only and disabled, and it
                // has no JSON type or value, which matches ToNewJsonObject refusing to write it.
                case SettingsParameterName.QuickLaunch0:
                    Value = new List<QuickAction>
                    {
                        QuickAction.Otp,
                        QuickAction.FastConnect,
                        QuickAction.LockWorkstation,
                        QuickAction.None
                    }.AsReadOnly();

                    IsEnabled = false;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("parameterName", parameterName, null);
            }
        }

        #endregion

        #region IPrivateObject methods

        /// <summary>
        /// Replaces the in-memory state with a loaded object and marks it as already serialized.
        /// </summary>
        public void Initialize(SettingsParameterJson settingsParameter)
        {
            if (settingsParameter == null)
            {
                throw new ArgumentNullException("settingsParameter");
            }

            IsNew = false;
            OriginalValue = settingsParameter;
            IsEnabled = settingsParameter.IsEnabled;
            Name = settingsParameter.Name;
            switch (settingsParameter.Name)
            {
                case SettingsParameterName.Synchronization:
                case SettingsParameterName.IsManagedV1:
                case SettingsParameterName.Hotkey:
                case SettingsParameterName.ShowTrainingPrompt:
                case SettingsParameterName.PwmPolicyCompromisedThresholdInDays:
                case SettingsParameterName.PwmPolicyMinimumPasswordLength:
                case SettingsParameterName.PwmPolicyRequireLowerCaseCharacters:
                case SettingsParameterName.PwmPolicyRequireNumericCharacters:
                case SettingsParameterName.PwmPolicyRequireSpecialCharacters:
                case SettingsParameterName.PwmPolicyRequireUpperCaseCharacters:
                    Value = settingsParameter.Value;
                    break;
                case SettingsParameterName.QuickLaunch1:
                case SettingsParameterName.QuickLaunch2:
                case SettingsParameterName.QuickLaunch3:
                    // The stored string must be a key of quickActionMapping; the cast fails if the
                    // value is not a string.
                    Value = quickActionMapping[(string)settingsParameter.Value];
                    break;
                case SettingsParameterName.QuickLaunch0:
                    var value = new List<QuickAction>();
                    // If the value is not a string sequence, Value becomes an empty list rather
                    // than null.
                    var jsonMappedValue = settingsParameter.Value as IEnumerable<string>;
                    if (jsonMappedValue != null)
                    {
                        // None always goes first, and any None in the data is dropped, so it
                        // appears exactly once; e.g. ["OTI","NONE"] gives [None, Otp].
                        value.Add(QuickAction.None);
                        foreach (var item in jsonMappedValue)
                        {
                            var selectedQuickAction = quickActionMapping[item];
                            if (selectedQuickAction != QuickAction.None)
                            {
                                value.Add(selectedQuickAction);
                            }
                        }
                    }
                    Value = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("settingsParameter");
            }
        }

        /// <summary>
        /// Produces a copy of the original JSON with the current value; the source object is never
        /// changed.
        /// </summary>
        public SettingsParameterJson ToNewJsonObject()
        {
            if (Value == null)
            {
                throw new InvalidOperationException("Value should be specified.");
            }

            if (Name == SettingsParameterName.QuickLaunch0)
            {
                throw new InvalidOperationException("Can not change quick actions values.");
            }

            var result = OriginalValue.Clone();
            // Quick action values are written back as their mapped strings; any other value is
            // stored as is.
            var quickActionValue = Value as QuickAction?;
            if (quickActionValue != null)
            {
                var selectedQuickAction = quickActionMapping[quickActionValue.Value];
                result.Value = selectedQuickAction;
            }
            else
            {
                result.Value = this.Value;
            }

            return result;
        }

        #endregion
    }
}
