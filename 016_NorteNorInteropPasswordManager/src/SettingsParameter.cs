namespace NorteNor.Interop.PasswordManager
{
	public enum SettingsParameterName
	{
		ShowTrainingPrompt,
		UseStorageForCreds,
		OpenCredentialsManager,
		OTSQuickActionFinger,
		OTSQuickActionCtrl,
		OTSQuickActionShift,
		Values,
		Synchronization,
		IsManagedV1,
		Hotkey,
		QuickLaunch0,
		QuickLaunch1,
		QuickLaunch2,
		QuickLaunch3,
		PwmPolicyCompromisedThresholdInDays,
		PwmPolicyMinimumPasswordLength,
		PwmPolicyRequireLowerCaseCharacters,
		PwmPolicyRequireNumericCharacters,
		PwmPolicyRequireSpecialCharacters,
		PwmPolicyRequireUpperCaseCharacters
	}

	public enum QuickAction
	{
		None,
		Otp,
		FastConnect,
		LockWorkstation,
		FastSwitch
	}

	/// <summary>
	/// Password manager setting.
	/// </summary>
	/// <version>2.0.0</version>
	public class SettingsParameter : DataObject
	{
		private object value;

		public SettingsParameterName Name { get; protected set; }

		public object Value { get { return value; } set { SetValue(ref this.value, value); } }

		public bool IsEnabled { get; protected set; }
	}
}
