using System.Collections.Generic;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Represents a collection of changes made in a collection.
    /// </summary>
    /// <typeparam name="TPrivateItem">An item type the collection elements.</typeparam>
    /// <typeparam name="TJson">A serialized type.</typeparam>
    internal class MergeResult<TPrivateItem, TJson> 
        where TPrivateItem : DataObject, IPrivateObject<TJson>
    {
        #region Properties

        /// <summary>
        /// Gets a collections of new items.
        /// </summary>
        public IReadOnlyList<TPrivateItem> NewItems { get; private set; }

        /// <summary>
        /// Gets a collections of old items which were removed.
        /// </summary>
        public IReadOnlyCollection<TPrivateItem> RemovedItems { get; private set; }

        /// <summary>
        /// Gets a collections of items which were updated.
        /// </summary>
        public IReadOnlyCollection<UpdatedItem> UpdatedItems { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Any list left null becomes an empty read-only list, so callers never see null.
        /// </summary>
        public MergeResult(IReadOnlyList<TPrivateItem> newItems = null, IReadOnlyList<TPrivateItem> removedItems = null,
            IReadOnlyList<UpdatedItem> updatedItems = null)
        {
            NewItems = newItems ?? new List<TPrivateItem>().AsReadOnly();
            RemovedItems = removedItems ?? new List<TPrivateItem>().AsReadOnly();
            UpdatedItems = updatedItems ?? new List<UpdatedItem>().AsReadOnly();
        }

        #endregion

        #region Nested classes

        /// <summary>
        /// Represents a serialized information about updated object.
        /// </summary>
        public class UpdatedItem
        {
            /// <summary>
            /// Gets a new serialized value.
            /// </summary>
            public TJson NewItem { get; private set; }

            /// <summary>
            /// Gets a self-contained object.
            /// </summary>
            public TPrivateItem OldItem { get; private set; }

            /// <summary>
            /// NewItem is the incoming JSON, and OldItem is the existing object updated from it.
            /// </summary>
            public UpdatedItem(TJson newItem, TPrivateItem oldItem)
            {
                NewItem = newItem;
                OldItem = oldItem;
            }
        }

        #endregion
    }
}
