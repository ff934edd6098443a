using System.Collections.Generic;
using Caliburn.Micro;

namespace NorteNor.OBVIZA.Console.Extensions
{
    /// <summary>A group of the setup review: its description and the tiles filed under the group's id.</summary>
    public class ReviewGroupViewModel : Conductor<IExtension>.Collection.AllActive, IExtension
    {
        public string Description { get; private set; }

        public void Configure(string description, IEnumerable<IExtension> children)
        {
            Description = description;
            Items.AddRange(children);
        }
    }
}
