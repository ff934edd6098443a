using System.Collections.Generic;
using Caliburn.Micro;

namespace Security.Tests
{
    /// <summary>Records what is shown; a message box is closed without a choice.</summary>
    internal class RecordingWindowManager : IWindowManager
    {
        public List<object> Shown { get; } = new List<object>();
        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null) { Shown.Add(rootModel); return false; }
        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null) => Shown.Add(rootModel);
        public void ShowPopup(object rootModel, object context = null, IDictionary<string, object> settings = null) => Shown.Add(rootModel);
    }
}
