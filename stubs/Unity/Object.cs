// Stand-in for UnityEngine's object model: a registry of live objects, deferred Destroy with Unity's
// null test, GameObjects holding components, and the transform hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object : Il2CppSystem.Object
    {
        private static readonly List<Object> Live = new();
        private static readonly List<Object> Doomed = new();
        private static int _lastId;
        private int _id = ++_lastId;
        private string _name = "";

        public Object() => Live.Add(this);

        internal bool Destroyed { get; private set; }
        internal bool Persistent { get; private set; }

        public virtual string name { get => _name; set => _name = value ?? ""; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => _id;
        public override string ToString() => name;

        public static void Destroy(Object target)
        {
            if (target is not null && !target.Destroyed && !Doomed.Contains(target)) Doomed.Add(target);
        }

        /// <summary>
        /// Only sets a flag and leaves the scene as it was, while Unity moves the object's root
        /// GameObject into its DontDestroyOnLoad scene.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) => target.Persistent = true;

        /// <summary>Destroys what was marked during the frame, as Unity does at its end.</summary>
        internal static void DestroyMarked()
        {
            while (Doomed.Count > 0)
            {
                var target = Doomed[0];
                Doomed.RemoveAt(0);
                target.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            Destroyed = true;
            Live.Remove(this);
        }

        /// <summary>Forgets every object, as a new process of the game would start.</summary>
        internal static void ForgetAll()
        {
            foreach (var target in Live.ToList()) target.Destroyed = true;
            Live.Clear();
            Doomed.Clear();
        }

        internal static IEnumerable<Object> All => Live.ToList();

        /// <summary>
        /// An inactive GameObject itself passes when inactive objects are excluded, since only
        /// components are tested; Unity's FindObjectsOfType leaves inactive GameObjects out as
        /// well.
        /// </summary>
        private static Object[] Find(System.Type type, bool inactive) =>
            Live.Where(o => type.IsInstanceOfType(o)
                && (inactive || o is not Component component || component.gameObject.activeInHierarchy)).ToArray();

        public static Il2CppReferenceArray<Object> FindObjectsOfType(Il2CppSystem.Type type) =>
            new(Find(type.Wrapped, false));

        /// <summary>
        /// The sort mode is ignored: results keep the order objects were registered in, whereas
        /// Unity sorts by instance ID when InstanceID is asked.
        /// </summary>
        public static Il2CppReferenceArray<Object> FindObjectsByType(Il2CppSystem.Type type,
            FindObjectsInactive inactive, FindObjectsSortMode sort) =>
            new(Find(type.Wrapped, inactive == FindObjectsInactive.Include));

        public static T[] FindObjectsOfType<T>() where T : Object => Find(typeof(T), false).Cast<T>().ToArray();

        internal static Object[] FindAll(System.Type type) => Find(type, true);

        /// <summary>A copy of the object with its whole hierarchy, each component copied field by field.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var go = (original as GameObject) ?? ((Component)(object)original).gameObject;
            // The copy keeps the original's name; Unity appends "(Clone)" to the name of the
            // instantiated object.
            var copy = go.CloneTree(parent);
            return original is GameObject ? (T)(object)copy : (T)(object)copy.GetComponent(original.GetType());
        }

        /// <summary>A copy registered as a new live object.</summary>
        internal Object CopyAsNew()
        {
            var copy = (Object)MemberwiseClone();
            copy._id = ++_lastId;
            copy.Destroyed = false;
            Live.Add(copy);
            return copy;
        }

        private static bool Alive(Object o) => o is not null && !o.Destroyed;

        public static bool operator ==(Object a, Object b) =>
            Alive(a) ? Alive(b) && ReferenceEquals(a, b) : !Alive(b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => Alive(o);

        public override bool Equals(object other) => other is Object o ? this == o : other is null && !Alive(this);
        public override int GetHashCode() => _id;
    }

    public class ScriptableObject : Object { }

    public static class Resources
    {
        public static Il2CppReferenceArray<Object> FindObjectsOfTypeAll(Il2CppSystem.Type type) =>
            new(Object.FindAll(type.Wrapped));

        public static Il2CppArrayBase<T> FindObjectsOfTypeAll<T>() where T : Object =>
            new(Object.FindAll(typeof(T)).Cast<T>().ToArray());
    }

    public sealed class GameObject : Object
    {
        private List<Component> _components = new();
        private bool _active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params System.Type[] components)
        {
            this.name = name;
            scene = SceneManagement.SceneManager.GetActiveScene();
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public SceneManagement.Scene scene { get; internal set; }
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only flips the flag; Unity also sends OnEnable or OnDisable to the components whose
        /// active state changes.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        private void Attach(Component component)
        {
            component.gameObject = this;
            if (component is Transform t) transform = t;
            _components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(System.Type type)
        {
            if (type == typeof(RectTransform))
                return transform as RectTransform ?? ToRect();
            // UI components need a RectTransform, as Unity's RequireComponent gives them.
            if (typeof(UI.Graphic).IsAssignableFrom(type) || type == typeof(Canvas)) ToRect();
            var component = (Component)Activator.CreateInstance(type);
            Attach(component);
            // Awake runs at once even on an inactive GameObject; Unity holds it back until the
            // object first becomes active.
            component.Awake();
            return component;
        }

        private RectTransform ToRect()
        {
            if (transform is RectTransform rect) return rect;
            var old = transform;
            rect = new RectTransform();
            _components[_components.IndexOf(old)] = rect;
            rect.gameObject = this;
            transform = rect;
            rect.TakePlaceOf(old);
            return rect;
        }

        public T GetComponent<T>() where T : class => _components.OfType<T>().FirstOrDefault(c => (c as Object)!);

        internal Component GetComponent(System.Type type) => _components.FirstOrDefault(type.IsInstanceOfType);

        internal GameObject CloneTree(Transform parent)
        {
            var copies = new Dictionary<Object, Object>();
            var copy = CloneTree(parent, copies);
            // As Unity does, a reference inside the copied tree points at its copy.
            foreach (var made in copies.Values.OfType<Component>().Where(c => c is not Transform))
                for (var type = made.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.GetValue(made) is Object target && copies.TryGetValue(target, out var mapped))
                            field.SetValue(made, mapped);
            return copy;
        }

        private GameObject CloneTree(Transform parent, Dictionary<Object, Object> copies)
        {
            var copy = (GameObject)CopyAsNew();
            copies[this] = copy;
            copy._components = new List<Component>();
            foreach (var component in _components)
            {
                // Copies are not sent Awake, which Unity calls on the components of an
                // instantiated active object.
                var made = (Component)component.CopyAsNew();
                copies[component] = made;
                made.gameObject = copy;
                if (made is Transform t) { copy.transform = t; t.ClearHierarchy(); }
                copy._components.Add(made);
            }
            copy.transform.SetParent(parent, false);
            foreach (var child in transform.Children.ToList()) child.gameObject.CloneTree(copy.transform, copies);
            return copy;
        }

        internal IEnumerable<Component> Components => _components;

        internal override void DestroyNow()
        {
            if (Destroyed) return;
            transform.SetParent(null);
            foreach (var child in transform.Children.ToList()) child.gameObject.DestroyNow();
            foreach (var component in _components.ToList()) component.DestroyComponent();
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal virtual void Awake() { }

        internal void DestroyComponent() => base.DestroyNow();

        internal override void DestroyNow()
        {
            // Destroying a Transform takes its whole GameObject here; Unity refuses to destroy a
            // Transform and logs an error.
            if (this is Transform) { gameObject.DestroyNow(); return; }
            base.DestroyNow();
        }

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>() where T : class
        {
            // Inactive GameObjects are searched too; Unity's GetComponentInParent without
            // includeInactive skips them.
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return null;
        }

        public Il2CppArrayBase<T> GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            var found = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                found.AddRange(t.gameObject.Components.OfType<T>());
                foreach (var child in t.Children) Walk(child);
            }
            Walk(transform);
            return new(found.ToArray());
        }

        public Il2CppArrayBase<T> GetComponentsInChildren<T>() where T : class => GetComponentsInChildren<T>(false);
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        private List<Transform> _children = new();
        private Transform _parent;

        internal IReadOnlyList<Transform> Children => _children;

        // A copy starts with no parent and no children of its own.
        internal void ClearHierarchy()
        {
            _children = new List<Transform>();
            _parent = null;
        }

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => _children.Count;
        public Transform GetChild(int index) => _children[index];

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        /// <summary>World position: the parents' positions added up (no rotation or scale).</summary>
        public virtual Vector3 position
        {
            // Unity's position also runs through the parents' rotation and scale.
            get => _parent == null ? localPosition : _parent.position + localPosition;
            set => localPosition = _parent == null ? value : value - _parent.position;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            var world = position;
            _parent?._children.Remove(this);
            _parent = parent;
            parent?._children.Add(this);
            // A RectTransform never keeps its world position here; Unity adjusts its anchoring to
            // keep it when worldPositionStays is true.
            if (worldPositionStays && this is not RectTransform) position = world;
        }

        internal void TakePlaceOf(Transform old)
        {
            localPosition = old.localPosition;
            localScale = old.localScale;
            if (old._parent != null)
            {
                var siblings = old._parent._children;
                siblings[siblings.IndexOf(old)] = this;
                _parent = old._parent;
            }
            foreach (var child in old._children) { child._parent = this; _children.Add(child); }
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t._parent)
                if (t == parent) return true;
            return false;
        }

        public void SetAsLastSibling() => Move(_parent?._children.Count - 1 ?? 0);
        public void SetAsFirstSibling() => Move(0);
        public int GetSiblingIndex() => _parent?._children.IndexOf(this) ?? 0;

        private void Move(int index)
        {
            // Root objects are not moved and GetSiblingIndex gives 0 for them; Unity orders root
            // GameObjects within their scene.
            if (_parent == null) return;
            _parent._children.Remove(this);
            _parent._children.Insert(index, this);
        }

        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                t = t._children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }
}
