/*
 * Wraps one add, update or remove of a DataObject as a PasswordManagerOperation carried out by an
 * IEditor. The constructor fixes the kind of change and checks that the editor permits it. Commit
 * dispatches to the matching editor call, and Rollback asks the editor to reset the item.
 * Subclasses can override Update, Remove or Add to change how each kind runs.
 */
namespace NorteNor.Interop.PasswordManager.Core.Operations
{
    using System;
    using System.Threading.Tasks;

    // Операции над элементами, управляемыми с помощью IEditor
    internal class DataObjectOperation<T> : PasswordManagerOperation where T : DataObject
    {
        public DataObjectOperation(T item, OperationType operationType, IEditor<T> editor)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (editor == null)
            {
                throw new ArgumentNullException("editor");
            }

            // Only a single defined value passes: All and undefined numbers are refused, and a
            // combination of flags passes only if the enum names that exact combination.
            if (!Enum.IsDefined(typeof(OperationType), operationType) || operationType == OperationType.All)
            {
                throw new ArgumentOutOfRangeException("operationType");
            }

            // For example, an editor allowing Update and Remove accepts Remove but makes Add throw
            // here.
            if (!editor.AllowedOperations.HasFlag(operationType))
            {
                throw new InvalidOperationException("You can not " + operationType + " " + typeof(T));
            }

            this.OperationType = operationType;
            this.Editor = editor;
            this.Item = item;
        }

        public T Item { get; private set; }

        public OperationType OperationType { get; private set; }

        public IEditor<T> Editor { get; private set; }

        protected override async Task CommitCore()
        {
            switch (this.OperationType)
            {
                case OperationType.Update:
                    await this.Update();
                    break;
                case OperationType.Remove:
                    await this.Remove();
                    break;
                case OperationType.Add:
                    await this.Add();
                    break;
                default:
                    // Reached for any defined kind other than Update, Remove and Add that the
                    // constructor let through.
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void RollbackCore()
        {
            this.Editor.Reset(Item);
        }

        #region Protected methods

        protected virtual Task Update()
        {
            return this.Editor.Update(this.Item);
        }

        protected virtual Task Remove()
        {
            return this.Editor.Remove(this.Item);
        }

        protected virtual Task Add()
        {
            return this.Editor.Add(this.Item);
        }

        #endregion
    }
}
