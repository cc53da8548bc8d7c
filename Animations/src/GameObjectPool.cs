/*
 * Pools instances of a prefab, keyed by component type T. Get reuses a released component that
 * passes IsReassignable, or else instantiates the prefab and adds T if it is missing. Every
 * created component stays in objects, while reservedObjects and unreservedObjects split them into
 * handed-out and waiting. Release moves a component back to waiting and deactivates it. Instance
 * ties one Get to an IDisposable release, and WeakOwnership lets only the newest owner of an
 * Instance dispose it. Subclasses can override the release hook, activation and reassignability.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;

public class GameObjectPool < T > where T : Component {
    public GameObject prefab;

    private bool initialized = false;
    private List < T > objects;
    private List < T > reservedObjects;
    private List < T > unreservedObjects;


    // Constructors ----------------------------------------------------------

    public GameObjectPool() {
        Initialize();
    }

    public GameObjectPool(GameObject prefab) : this() {
        this.prefab = prefab;
    }


    // Methods ---------------------------------------------------------------

    private void Initialize() {
        if (initialized) return;

        objects = new List < T >();
        reservedObjects = new List < T >();
        unreservedObjects = new List < T >();

        initialized = true;
    }

    public bool IsValid() {
        return prefab != null;
    }

    /// <summary>
    /// Destroys every created object, handed-out ones included. A later Release of such a component
    /// finds nothing in reservedObjects and is ignored.
    /// </summary>
    public void Clear() {
        if (objects == null) return;

        foreach (T piece in objects) {
            if (piece != null) {
                SetActive(piece, false);
                Object.Destroy(piece.gameObject);
            }
        }

        objects.Clear();
        reservedObjects.Clear();
        unreservedObjects.Clear();
    }


    // Gets ------------------------------------------------------------------

    public Instance Auto() {
        return new Instance(this);
    }

    public WeakOwnership Weak() {
        return new WeakOwnership(new Instance(this));
    }

    public T Get() {
        Initialize();

        T result;
        // Scanning from the end keeps RemoveAt from shifting entries that have not been visited
        // yet. A reassignable entry that is null or destroyed is dropped from the list without
        // being returned.
        for (int i = unreservedObjects.Count - 1; i >= 0; --i) {
            result = unreservedObjects[i];

            if (IsReassignable(result)) {
                unreservedObjects.RemoveAt(i);

                if (result != null) {
                    reservedObjects.Add(result);
                    SetActive(result, true);

                    return result;
                }
            }
        }

        // New instances skip SetActive and keep whatever active state the instantiated prefab has.
        GameObject instance = Object.Instantiate(prefab.gameObject);
        result = instance.GetComponent < T >();
        if (result == null) result = instance.AddComponent<T>();

        objects.Add(result);
        reservedObjects.Add(result);
        return result;
    }


    // Releases ------------------------------------------------------------

    public void Release(T component) {
        Initialize();

        // Components that are not reserved are ignored, so a second Release of the same component
        // does nothing. This also covers components from another pool.
        if (!reservedObjects.Remove(component)) return;
        OnRelease(component);

        unreservedObjects.Add(component);
        SetActive(component, false);
    }


    // Polymorphics ----------------------------------------------------------

    protected virtual void OnRelease(T component) { }

    protected virtual void SetActive(T component, bool active) {
        component.gameObject.SetActive(active);
    }

    /// <summary>
    /// An override that returns false leaves the component waiting in unreservedObjects, and Get
    /// instantiates a new one instead.
    /// </summary>
    protected virtual bool IsReassignable(T component) {
        return true;
    }


    // Classes -----------------------------------------------------------------

    public class Instance : IDisposable {
        private bool disposed = false;
        private GameObjectPool < T > pool;
        public readonly T value;
        public WeakOwnership owner = null;

        public Instance(GameObjectPool < T > pool) {
            this.pool = pool;
            disposed = false;
            value = pool.Get();
        }

        public void Dispose() {
            // The flag makes Dispose idempotent, so the value goes back to the pool at most once.
            if (disposed) return;
            disposed = true;

            pool.Release(value);
        }

        public bool IsFrom(GameObjectPool < T > pool) {
            return this.pool == pool;
        }
    }

    public class WeakOwnership : IDisposable {
        public readonly Instance instance;

        public WeakOwnership(Instance instance) {
            this.instance = instance;
            // Each new ownership overwrites instance.owner, which disables older owners. For
            // example, with a = pool.Weak() and b = a.Take(), a.Dispose() does nothing and
            // b.Dispose() releases the object.
            instance.owner = this;
        }

        public WeakOwnership Take() {
            return new WeakOwnership(instance);
        }

        public void Dispose() {
            if (instance.owner != this) return;
            instance.Dispose();
        }
    }
}
