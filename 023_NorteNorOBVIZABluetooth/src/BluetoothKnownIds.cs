/*
 * Identifier that SettingsViewModel passes as the second argument of its Extension attribute.
 */
namespace NorteNor.OBVIZA.Bluetooth
{
    public static class BluetoothKnownIds
    {
        public const string TabScreen = "0184670A-39BC-4E32-B56B-56CA0603DB06";
    }
}
