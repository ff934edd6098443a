/*
 * Reconciles a mutable list of wrapper objects with a freshly read collection of serialized
 * records. Each record is matched to the wrapper whose OriginalValue the comparer finds equal.
 * Unmatched records are wrapped through ToPrivateObject and appended, wrappers with no matching
 * record are removed, and matched wrappers are reinitialized in place. The returned MergeResult
 * lists all three groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorteNor.Interop.PasswordManager.Core.Data
{
    /// <summary>
    /// Helps to merge collection of items and the original source.
    /// </summary>
    internal static class MergeHelper
    {
        public static MergeResult<TPrivateItem, TJson>
            Merge<TPrivateItem, TJson>(this IList<TPrivateItem> source, IReadOnlyCollection<TJson> mergeWith,
                IEqualityComparer<TJson> comparer) where TPrivateItem : DataObject, IPrivateObject<TJson>, new()
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            if (mergeWith == null)
            {
                throw new ArgumentNullException("mergeWith");
            }
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }

            // An empty new collection removes every item; the list is copied before Clear so the
            // result still holds them as removed.
            if (!mergeWith.Any())
            {
                var result = new MergeResult<TPrivateItem, TJson>(null, source.ToList().AsReadOnly(), null);
                source.Clear();
                return result;
            }

            // Materialized so the same new instances are both added to source and reported, since
            // the lazy ToPrivateObject would create fresh objects on each enumeration; Except also
            // drops duplicate records.
            var addedItems =
                mergeWith.Except(source.Select(p => p.OriginalValue), comparer).ToPrivateObject<TPrivateItem, TJson>().
                    ToArray();

            var removedItems = new List<TPrivateItem>();
            foreach (var privateItem in source)
            {
                if (!mergeWith.Contains(privateItem.OriginalValue, comparer))
                {
                    removedItems.Add(privateItem);
                }
            }

            // All three groups are computed before source changes, so the join sees only old
            // items. Example: source A,B and records A',C give added C, removed B, updated (A',A),
            // and source ends as A,C.
            var updatedItems =
                mergeWith.Join(source, p => p, p => p.OriginalValue,
                    (newItem, oldItem) => new MergeResult<TPrivateItem, TJson>.UpdatedItem(newItem, oldItem), comparer)
                    .ToArray();

            foreach (var dataObject in addedItems)
            {
                source.Add(dataObject);
            }
            foreach (var privateItem in removedItems)
            {
                source.Remove(privateItem);
            }
            foreach (var updatedItem in updatedItems)
            {
                updatedItem.OldItem.Initialize(updatedItem.NewItem);
            }

            return new MergeResult<TPrivateItem, TJson>(addedItems, removedItems, updatedItems);
        }

        /// <summary>
        /// Creates a sequence of <see cref="IPrivateObject&lt;T&gt;"/> from a specified <paramref name="source"/>.
        /// </summary>
        /// <param name="source">A sequence of objects to convert.</param>
        /// <typeparam name="T">The type of source elements.</typeparam>
        /// <returns>A sequence that contains elements from the input sequence.</returns>
        public static IEnumerable<TPrivateObject> ToPrivateObject<TPrivateObject, T>
            (this IEnumerable<T> source) where TPrivateObject : IPrivateObject<T>, new()
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // The null check runs at call time, but each object is created and initialized only
            // when the sequence is enumerated, and again on every enumeration.
            return source.Select(p =>
            {
                var privateObject = new TPrivateObject();
                privateObject.Initialize(p);
                return privateObject;
            });
        }
    }
}
