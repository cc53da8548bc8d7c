/*
 * A growable, unordered list of Unity objects. Removal fills the hole with the last element, so
 * nothing is shifted and the order is not kept. Count and Length both return the element count by
 * reference, All returns the backing array by reference, and the indexer returns a slot by
 * reference. Callers can therefore rewrite storage directly and must keep Count within the array
 * themselves. Capacity doubles when the array is full, and searches use Unity's == on Object.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class UnsortedArray<T> : IEnumerable<T>, IList<T> where T : UnityEngine.Object
{
    T[] array;
    int elements;

    public ref T[] All => ref array;
    public ref int Count => ref elements;
    public ref int Length => ref elements;

    public bool IsReadOnly => true;

    /// <summary>
    /// Only the array's own bounds are checked, so an index between Count and capacity reaches an
    /// unused slot.
    /// </summary>
    public ref T this[int index] => ref array[index];

    int ICollection<T>.Count => elements;
    T IList<T>.this[int index] { get => array[index]; set { } }

    public UnsortedArray(int initialSize)
    {
        array = new T[initialSize];
        elements = 0;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    void Extend()
    {
        // Capacity doubles; an empty array grows to a single slot.
        T[] tmp = new T[System.Math.Max(1, array.Length * 2)];
        array.CopyTo(tmp, 0);
        array = tmp;
    }

    public IEnumerator<T> GetEnumerator()
    {
        for (int i = 0; i < elements; i++)
        {
            yield return array[i];
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => array.GetEnumerator();

    public int IndexOf(T item)
    {
        for (int i = 0; i < elements; i++)
        {
            // Unity's == also treats destroyed objects as equal to null.
            if (array[i] == item)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Nothing is shifted: the element already at index moves to the end. Example: [A,B,C] after
    /// Insert(1,X) becomes [A,X,C,B].
    /// </summary>
    public void Insert(int index, T item)
    {
        if (elements == array.Length)
        {
            Extend();
        }
        array[elements] = array[index];
        array[index] = item;
        elements++;
    }

    /// <summary>
    /// The last element fills the hole. Example: [A,B,C,D] after RemoveAt(1) becomes [A,D,C]. The
    /// vacated slot is reset to default so it no longer holds the reference.
    /// </summary>
    public void RemoveAt(int index)
    {
        int last = elements - 1;
        if (index == last)
        {
            array[index] = default;
            elements--;
            return;
        }

        array[index] = array[last];
        array[last] = default;
        elements--;
    }

    public void Add(T item)
    {
        if (elements == array.Length)
        {
            Extend();
        }
        array[elements] = item;
        elements++;
    }

    public void Clear()
    {
        // Only the used slots are cleared; capacity stays the same.
        System.Array.Clear(array, 0, elements);
        elements = 0;
    }

    public bool Contains(T item)
    {
        for (int i = 0; i < elements; i++)
        {
            if (array[i] == item)
            {
                return true;
            }
        }
        return false;
    }

    public void CopyTo(T[] destination, int arrayIndex)
    {
        for (int i = 0; i < elements; i++)
        {
            destination[i] = array[i];
        }
    }

    /// <summary>
    /// Removes only the first match, by the same swap-with-last as RemoveAt, and returns false when
    /// the item is absent.
    /// </summary>
    public bool Remove(T item)
    {
        for (int i = 0; i < elements; i++)
        {
            if (array[i] == item)
            {
                int last = elements - 1;
                if (i == last)
                {
                    array[i] = default;
                }
                else
                {
                    array[i] = array[last];
                    array[last] = default;
                }
                elements--;
                return true;
            }
        }
        return false;
    }
}
