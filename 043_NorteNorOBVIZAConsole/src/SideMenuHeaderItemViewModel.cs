using Caliburn.Micro;

namespace NorteNor.OBVIZA.Console
{
    /// <summary>A top entry of the side menu: a name and an icon; its sub-items are the entries filed under its id.</summary>
    public class SideMenuHeaderItemViewModel : Screen, IExtension
    {
        public string IconResourceKey { get; private set; }

        public void Configure(string displayName, string iconResourceKey)
        {
            DisplayName = displayName;
            IconResourceKey = iconResourceKey;
        }
    }
}
