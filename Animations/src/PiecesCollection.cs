/*
 * Keeps every piece in one main list and also in a separate list for each PieceType, so callers
 * can fetch all pieces of one kind without scanning. Add, Insert and Remove update the main list
 * first and then the matching per-type element, which is found through a dictionary built on first
 * use. A second dictionary maps runtime classes to those same elements, which lets Get<T>() and
 * Get(Type) find the list for a Piece subclass. Indexers, Count and the typed getters return
 * references into the underlying lists rather than values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PiecesCollection : IEnumerable<Piece>, IList<Piece>
{
    /// <summary>
    /// Main list holding every piece; Get(typeof(Piece)) returns a reference to this field.
    /// </summary>
    private UnsortedArray<Piece> pieces;
    /// <summary>
    /// One bucket per PieceType value, holding the pieces whose type property equals pieceType.
    /// </summary>
    [Serializable]
    public class PiecesDictionaryElement
    {
        public PieceType pieceType;
        public UnsortedArray<Piece> pieces;

        public PiecesDictionaryElement(PieceType pieceType, int initialSize)
        {
            this.pieceType = pieceType;
            this.pieces = new UnsortedArray<Piece>(initialSize);
        }
    }
    
    /// <summary>
    /// One element per value of the PieceType enum, created in the constructor in enum order; both
    /// dictionaries point at these same objects.
    /// </summary>
    PiecesDictionaryElement[] elements;
    /// <summary>
    /// Left null by the constructor and built on first use by EnsureDictionaryExists.
    /// </summary>
    Dictionary<PieceType, PiecesDictionaryElement> pieceTypeToElement;
    /// <summary>
    /// Seeded from PieceType.ToType() and then extended with the runtime class of each piece passed
    /// to Add, Insert or Remove, so such a class resolves here even when ToType() gives null for
    /// its enum value.
    /// </summary>
    Dictionary<Type, PiecesDictionaryElement> typeToElement;
    
    /// <summary>
    /// initialSize is the starting capacity of the main list and also of every per-type list.
    /// </summary>
    public PiecesCollection(int initialSize)
    {
        pieces = new UnsortedArray<Piece>(initialSize);

        var pieceTypes = Enum.GetValues(typeof(PieceType));
        elements = new PiecesDictionaryElement[pieceTypes.Length];

        for (int i = 0; i < pieceTypes.Length; i++)
        {
            var pieceType = (PieceType)pieceTypes.GetValue(i);
            elements[i] = new PiecesDictionaryElement(pieceType, initialSize);
        }
    }

    public bool Contains(Piece piece)
    {
        return pieces.Contains(piece);
    }

    public int IndexOf(Piece piece)
    {
        return pieces.IndexOf(piece);
    }

    public void Add(Piece piece)
    {
        pieces.Add(piece);

        EnsureDictionaryExists();

        // The constructor made an element for every PieceType value, so this finds the bucket for
        // any defined enum value.
        var element = pieceTypeToElement[piece.type];
        // Records the concrete class, for example Rock, so that a later Get<Rock>() finds this
        // bucket.
        typeToElement[piece.GetType()] = element;
        element.pieces.Add(piece);
    }
    
    public void Insert(int index, Piece piece)
    {
        pieces.Insert(index, piece);

        EnsureDictionaryExists();
        var element = pieceTypeToElement[piece.type];
        typeToElement[piece.GetType()] = element;
        // The per-type index is the number of pieces of the same type before index in the main list.
        int typeIndex = 0;
        // Items before index are not moved by the insert above, so counting them now gives the
        // right slot. Example: main list [Rock, Tree, Rock] and Insert(2, rock) counts one Rock
        // before index 2, so the piece goes to slot 1 of the Rock list.
        for (int i = 0; i < index; i++)
        {
            if (pieces[i].type == piece.type)
            {
                typeIndex++;
            }
        }
        element.pieces.Insert(typeIndex, piece);
    }

    public bool RemoveAt(int index)
    {
        // An index out of range returns false instead of throwing; the IList RemoveAt wrapper
        // discards this result.
        if (index >= 0 && index < Count)
        {
            // The piece is read before removal so its type bucket can still be found afterwards.
            var piece = pieces[index];
            pieces.RemoveAt(index);

            EnsureDictionaryExists();
            var element = pieceTypeToElement[piece.type];
            typeToElement[piece.GetType()] = element;
            element.pieces.Remove(piece);

            return true;
        }
        return false;
    }

    public bool Remove(Piece piece)
    {
        // A piece not in the main list returns false, and the per-type lists are not touched.
        if (pieces.Contains(piece))
        {
            pieces.Remove(piece);

            EnsureDictionaryExists();
            var element = pieceTypeToElement[piece.type];
            typeToElement[piece.GetType()] = element;
            element.pieces.Remove(piece);

            return true;
        }
        return false;
    }

    public void Clear()
    {
        pieces.Clear();

        // The dictionaries are kept because they reference these same element objects, and those
        // elements stay valid once their lists are emptied.
        for (int i = 0; i < elements.Length; i++)
        {
            elements[i].pieces.Clear();
        }
    }

    /// <summary>
    /// Each dictionary is built only while it is null, so every later call costs just two null
    /// checks.
    /// </summary>
    void EnsureDictionaryExists()
    {
        if (pieceTypeToElement == null)
        {
            pieceTypeToElement = new Dictionary<PieceType, PiecesDictionaryElement>();

            for (int i = 0; i < elements.Length; i++)
            {
                var element = elements[i];
                pieceTypeToElement[element.pieceType] = element;
            }
        }
        
        if (typeToElement == null)
        {
            typeToElement = new Dictionary<Type, PiecesDictionaryElement>();
        
            for (int i = 0; i < elements.Length; i++)
            {
                var element = elements[i];
                var t = element.pieceType.ToType();
                // Enum values whose ToType() yields null get no class entry here; Add, Insert or
                // Remove supplies one later.
                if (t != null)
                {
                    typeToElement[t] = element;
                }
            }
        }
    }

    /// <summary>
    /// Returns a reference to the bucket's field, so the caller works on the live list for that
    /// type.
    /// </summary>
    public ref UnsortedArray<Piece> Get(PieceType pieceType)
    {
        this.EnsureDictionaryExists();
        return ref pieceTypeToElement[pieceType].pieces;
    }

    public ref UnsortedArray<Piece> Get(Type pieceType)
    {
        // The base class maps to the main list, since every stored piece is a Piece.
        if (pieceType == typeof(Piece))
        {
            return ref pieces;
        }

        this.EnsureDictionaryExists();
        // A class with no ToType() mapping that Add, Insert or Remove has never seen has no entry,
        // and this lookup throws.
        return ref typeToElement[pieceType].pieces;
    }

    public ref UnsortedArray<Piece> Get<T>() where T : Piece
    {
        return ref this.Get(typeof(T));
    }
    
    /// <summary>
    /// Both return references into the main list, so assigning through them changes its stored
    /// values.
    /// </summary>
    public ref int Count { get { return ref pieces.Count; } }
    public ref int Length { get { return ref pieces.Length; } }

    /// <summary>
    /// The interface view returns a plain copy of the count.
    /// </summary>
    int ICollection<Piece>.Count { get { return pieces.Count; } }

    public ref Piece this[int index] { get { return ref pieces[index]; } }

    public ref Piece[] All { get { return ref pieces.All; } }

    bool ICollection<Piece>.IsReadOnly { get { return true; } }

    Piece IList<Piece>.this[int index] { get { return pieces[index]; } set { } }
    
    IEnumerator<Piece> IEnumerable<Piece>.GetEnumerator()
    {
        return pieces.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return pieces.GetEnumerator();
    }

    /// <summary>
    /// The explicit interface members forward to the public methods so the per-type lists stay in
    /// step with the main list.
    /// </summary>
    void IList<Piece>.Insert(int index, Piece item)
    {
        Insert(index, item);
    }

    void IList<Piece>.RemoveAt(int index)
    {
        RemoveAt(index);
    }

    void ICollection<Piece>.CopyTo(Piece[] array, int arrayIndex)
    {
        pieces.CopyTo(array, arrayIndex);
    }

    bool ICollection<Piece>.Remove(Piece item)
    {
        return Remove(item);
    }
}
