using System.Collections.Generic;
using Caliburn.Micro;

namespace NorteNor.OBVIZA.Console
{
    /// <summary>A group of the home page: a name, an icon and the tiles filed under the group's id.</summary>
    public class HomeGroupViewModel : Conductor<IExtension>.Collection.AllActive, IExtension
    {
        public string IconResourceKey { get; private set; }

        public void Configure(string displayName, string iconResourceKey, IEnumerable<IExtension> children)
        {
            DisplayName = displayName;
            IconResourceKey = iconResourceKey;
            Items.AddRange(children);
        }
    }
}
