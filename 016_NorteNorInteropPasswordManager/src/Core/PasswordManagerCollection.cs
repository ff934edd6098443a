/*
 * Observable collection of data objects with an AddRange that adds items one at a time, so
 * watchers get one change notification per item.
 */
namespace NorteNor.Interop.PasswordManager.Core
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    internal class PasswordManagerCollection<T> : ObservableCollection<T>, IPasswordManagerCollection<T> where T : DataObject
    {
        public void AddRange(IEnumerable<T> list)
        {
            foreach (var item in list)
            {
                Add(item);
            }
        }
    }
}
