/*
 * Sets registry flags as integer values under one shared subkey path: a per-user enrollment flag
 * in the current-user hive, set to 1 or reset to 0, and a machine-configured flag in the
 * local-machine hive. Each call opens or creates the key, writes one value and disposes the key.
 */
namespace NorteNor.OBVIZA
{
  using Microsoft.Win32;



  /******************************************************************************
  ** PURPOSE
  **      Records the user enrollment and machine configuration state in the registry.
  ******************************************************************************/
  public static class SecuritySetupInformation
  {
    #region Constants

    /// <summary>
    /// The same relative path is used under both hives.
    /// </summary>
    private const string regPath = "SOFTWARE\\NorteNor\\Applications\\OTAppSettings";

    #endregion

    #region Public Members

    public static void SetUserEnrollmentCompleted() {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regPath, RegistryKeyPermissionCheck.ReadWriteSubTree)) {
        // A null key means the key could not be opened, so the write is skipped and the caller
        // gets no signal.
        if (key == null) {
          return;
        }

        key.SetValue("UserEnrollmentComplete", 1);
      }
    }

    public static void ResetUserEnrollmentCompleted() {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(regPath, RegistryKeyPermissionCheck.ReadWriteSubTree)) {
        if (key == null) {
          return;
        }

        key.SetValue("UserEnrollmentComplete", 0);
      }
    }

    public static void SetMachineConfigured() {
      // Creating this key in the local-machine hive needs write access there. Without it, the call
      // throws instead of returning null.
      using (RegistryKey key = Registry.LocalMachine.CreateSubKey(regPath, RegistryKeyPermissionCheck.ReadWriteSubTree)) {
        if (key == null) {
          return;
        }

        key.SetValue("MachineConfigured", 1);
      }
    }

    #endregion
  }
}
