/*
 * Stores items in insertion order and keys each one by its runtime type through KeyedCollection.
 * Lookup by exact type goes through the inherited indexer, while the generic methods here scan the
 * items and also match subclasses and interfaces. Because the key is the exact runtime type,
 * adding a second item of the same concrete type fails with KeyedCollection's duplicate-key error.
 * The remove methods return what they removed, or default values and empty collections when
 * nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TorroNor
{
    //
    // 概要:
    //     Provides a collection whose keys are the types of the items it holds.
    //
    // パラメーター:
    //   TItem:
    //     The type of items in the collection.
    public class DTKeyedByTypeCollection<TItem> : KeyedCollection<Type, TItem>
    {
        public DTKeyedByTypeCollection()
        {
        }

        /// <summary>
        /// Items are added one by one, so a duplicate runtime type throws partway through and
        /// leaves the earlier items in place.
        /// </summary>
        public DTKeyedByTypeCollection(IEnumerable<TItem> items)
        {
            foreach (TItem currentItem in items)
            {
                Add(currentItem);
            }
        }

        /// <summary>
        /// Returns the position of the first item assignable to T in insertion order, or -1 when
        /// none matches.
        /// </summary>
        public int GetIndexForKey<T>()
        {
            int iteration = 0;
            foreach (TItem currentItem in this)
            {
                if (currentItem is T)
                {
                    return iteration;
                }
                iteration++;
            }
            return -1;
        }

        public IDictionary<Type, TItem> GetDictionary()
        {
            // At the default threshold, KeyedCollection creates its lookup dictionary on the first
            // add, so this can be null while the collection has never held an item.
            return Dictionary;
        }

        //
        // 概要:
        //     When implemented in a derived class, extracts the key from the specified element.
        //
        // パラメーター:
        //   item:
        //     The element from which to extract the key.
        //
        // 戻り値:
        //     The key for the specified element.
        protected override Type GetKeyForItem(TItem item)
        {
            // The key is the runtime type, not TItem: items declared as a base type are still
            // keyed by their concrete class.
            return item.GetType();
        }

        //
        // 概要:
        //     Retrieves the first occurrence of a particular instance of a type.
        //
        // 型パラメーター:
        //   T:
        //
        // 戻り値:
        //     The desired object instance. 
        public T Find<T>()
        {


            foreach (TItem currentItem in this)
            {
                if (currentItem is T)
                {

                    // Casting through Object lets the compiler convert between the two unrelated
                    // type parameters; the is test above makes the cast succeed.
                    return (T)(Object)currentItem;
                }
            }
            return default(T);
        }

        //
        // 概要:
        //     Retrieves all occurrences of a particular instance of a type.
        //
        // 型パラメーター:
        //   T:
        //
        // 戻り値:
        //     An enumerable list of the requested type.
        public Collection<T> FindAll<T>()
        {
            Collection<T> collect = new Collection<T>();
            foreach (TItem currentItem in this)
            {
                if (currentItem is T)
                {
                    collect.Add((T)(Object)currentItem);
                }
            }
            return collect;
        }

        //
        // 概要:
        //     This method is overloaded by the children. Extending classes should run base.InsertItem(index,
        //     item) after any custom code.
        //
        // パラメーター:
        //   index:
        //     Where to insert the new item.
        //
        //   item:
        //     What the new item is.
        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
        }

        //
        // 概要:
        //     This is a strange method. This is required because not all items taken out of
        //     the keyed collection are of the same private class type.
        //
        // パラメーター:
        //   index:
        //     What index is being overwritten.
        //
        //   item:
        //     What is replacing the currently existing item.
        protected override void SetItem(int index, TItem item)
        {
            base.SetItem(index, item);
        }


        public T Remove<T>()
        {
  
            foreach (TItem currentItem in this)
            {
                if (currentItem is T)
                {
                    // Returning right after the removal means the foreach enumerator is never
                    // advanced over the changed collection.
                    Remove(currentItem);
                    return (T)(Object)currentItem;
                }
            }
            return default(T);
        }

        public Collection<T> RemoveAll<T>()
        {
            // Matches are gathered first so that removal does not modify the collection while it
            // is being enumerated.
            Collection<T> removed = FindAll<T>();
            foreach (T removedItem in removed)
            {
                Remove((TItem)(Object)removedItem);
            }
            return removed;
        }
        
    }
}
