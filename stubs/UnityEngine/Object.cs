// Stand-in for the Unity engine (not the engine itself): the object model the app's scripts use.
// GameObjects, components, the transform hierarchy, activation and the messages the engine sends.
// No rendering, physics or sound. See the README.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override string ToString()
        {
            // Gives the short type name, as in Player (GameObject), whereas Unity prints the
            // namespace-qualified name, as in Player (UnityEngine.GameObject).
            return name + " (" + GetType().Name + ")";
        }

        // The engine's null: a destroyed object compares equal to null.
        static bool Alive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (!Alive(a)) return !Alive(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && !Alive(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static implicit operator bool(Object o)
        {
            return Alive(o);
        }

        /// <summary>Destroyed at the end of the frame, as the engine does.</summary>
        public static void Destroy(Object obj, float delay = 0f)
        {
            if (Alive(obj))
                EngineLoop.ScheduleDestroy(obj, Time.time + delay);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject go)
                go.DestroyNow();
            else if (obj is Component c)
                c.DestroyNow();
            else if (!ReferenceEquals(obj, null))
                obj.destroyed = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)EngineLoop.Clone(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)EngineLoop.Clone(original, parent);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            // The worldPositionStays flag is ignored here, unlike Unity, where true keeps the
            // clone's world position and false keeps its local values under the new parent.
            return (T)EngineLoop.Clone(original, parent);
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type == typeof(GameObject)) return go;
                Component c = go.Lookup(type);
                if (c != null) return c;
            }
            return null;
        }

        /// <summary>
        /// Does nothing in this stub, unlike Unity, which keeps the object and its hierarchy alive
        /// across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        // A blank prefab placeholder: outside the scene, so never active in it.
        internal bool asset;
        // A blank placeholder for a serialized reference: it carries whatever component is asked of it.
        internal bool placeholder;
        readonly Transform _transform;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _transform = new RectTransform();
            _transform.Attach(this);
            this.components.Add(_transform);
            EngineLoop.AddRoot(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t))
                    AddComponent(t);
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public GameObject gameObject
        {
            get { return this; }
        }

        public bool activeSelf
        {
            get { return activeSelfValue; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !activeSelfValue || asset) return false;
                Transform p = _transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (destroyed || activeSelfValue == value) return;
            activeSelfValue = value;
            EngineLoop.ApplyActivation(this);
        }

        public bool CompareTag(string t)
        {
            return tag == t;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return _transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type required in r.types)
                    if (Lookup(required) == null && !required.IsAbstract) AddComponent(required);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.Attach(this);
            components.Add(c);
            Serialization.FillSerializedFields(c);
            EngineLoop.ApplyActivation(this);
            return c;
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            Component found = Lookup(type);
            // The scene would have given the object this component; the blank placeholder gets a blank one.
            if (found == null && placeholder && !destroyed && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
                return AddComponent(type);
            return found;
        }

        internal Component Lookup(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => !c.destroyed && c is T).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T found = GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
            if (found != null || !placeholder || destroyed || !typeof(Component).IsAssignableFrom(typeof(T)) || typeof(T).IsAbstract) return found;
            // A blank object stands for art the scene would hold: a blank child of its carries the part.
            var child = EngineLoop.Blank(new GameObject(typeof(T).Name));
            child.transform.SetParent(_transform, false);
            return (T)(object)child.AddComponent(typeof(T));
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children.ToArray())
                Collect(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            // Walks inactive ancestors as well, unlike Unity, whose GetComponentInParent skips
            // components on inactive objects by default.
            for (Transform t = _transform; t != null; t = t.parent)
            {
                T c = (T)(object)t.gameObject.Lookup(typeof(T));
                if (c != null) return c;
            }
            return default(T);
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform t = _transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        /// <summary>Finds an active object by name, or by a path of names.</summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.AllGameObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go.name == name) return go;
            }
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split(new[] { '/' }, 2);
                foreach (GameObject root in EngineLoop.Roots())
                    if (root.name == parts[0] && root.activeInHierarchy)
                    {
                        Transform t = root.transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
            }
            return null;
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return EngineLoop.AllGameObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        }

        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb)
                    EngineLoop.Call(mb, methodName, value == null ? new object[0] : new[] { value });
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (Transform child in _transform.children.ToArray())
                child.gameObject.DestroyNow();
            // The last component added goes first: the scene's start script before what it reads.
            foreach (Component c in components.ToArray().Reverse())
                c.DestroyNow();
            destroyed = true;
            _transform.DetachFromParent();
            EngineLoop.RemoveRoot(this);
        }
    }

    public class Component : Object
    {
        GameObject _gameObject;

        internal void Attach(GameObject go)
        {
            _gameObject = go;
        }

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject.transform; }
        }

        public override string name
        {
            get { return _gameObject.name; }
            set { _gameObject.name = value; }
        }

        public string tag
        {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public Component GetComponent(Type type)
        {
            return _gameObject.GetComponent(type);
        }

        public T[] GetComponents<T>()
        {
            return _gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return _gameObject.GetComponentInParent<T>();
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            return _gameObject.GetComponentsInParent<T>(includeInactive);
        }

        public bool CompareTag(string t)
        {
            return _gameObject.CompareTag(t);
        }

        internal virtual void DestroyNow()
        {
            if (destroyed) return;
            if (this is Behaviour b && b.enableNotified)
                EngineLoop.Disable(b);
            if (this is MonoBehaviour mb && mb.awoken)
                EngineLoop.Call(mb, "OnDestroy");
            destroyed = true;
            if (!(this is Transform))
                _gameObject.components.Remove(this);
            if (this is MonoBehaviour gone)
                EngineLoop.Forget(gone);
        }
    }

    public class Transform : Component, IEnumerable<Transform>
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;

        // Plain stored values: a world value is the parent's plus the local one (no rotation or scale is applied).
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        public Quaternion localRotation = Quaternion.identity;

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.position + localPosition; }
            set { localPosition = _parent == null ? value : value - _parent.position; }
        }

        public Quaternion rotation
        {
            // Get and set both use the local rotation and ignore the parents', unlike Unity, where
            // the world rotation combines every ancestor's rotation.
            get { return localRotation; }
            set { localRotation = value; }
        }

        public Vector3 eulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        internal virtual void CopyValues(Transform from)
        {
            localPosition = from.localPosition;
            localScale = from.localScale;
            localRotation = from.localRotation;
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform root
        {
            get { return _parent == null ? this : _parent.root; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            // worldPositionStays is ignored and localPosition is kept, so the world position
            // shifts with the new parent, whereas Unity's SetParent(parent) and parent setter keep
            // the world position.
            if (ReferenceEquals(newParent, _parent)) return;
            DetachFromParent();
            if (newParent == null)
                EngineLoop.AddRoot(gameObject);
            else
            {
                EngineLoop.RemoveRoot(gameObject);
                _parent = newParent;
                newParent.children.Add(this);
            }
            EngineLoop.ApplyActivation(gameObject);
        }

        internal void DetachFromParent()
        {
            if (_parent != null)
                _parent.children.Remove(this);
            _parent = null;
        }

        /// <summary>Finds a child by name, or by a path of names such as "a/b".</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform parent = current;
                current = current.children.FirstOrDefault(c => c.name == part);
                // A blank object stands for art the scene would hold: its named parts are blank too.
                if (current == null && parent.gameObject.placeholder)
                {
                    current = EngineLoop.Blank(new GameObject(part)).transform;
                    current.SetParent(parent, false);
                }
                if (current == null) return null;
            }
            return current;
        }

        public int GetSiblingIndex()
        {
            return _parent == null ? 0 : _parent.children.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent.children.Remove(this);
            _parent.children.Insert(Math.Max(0, Math.Min(index, _parent.children.Count)), this);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t._parent)
                if (t == other) return true;
            return false;
        }

        public IEnumerator<Transform> GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Every object of the stand-in carries one, so UI code finds its RectTransform anywhere. Plain
    /// stored values: anchoredPosition is the local position's x and y; the rect's size is the
    /// parent's size between the anchors plus sizeDelta (a root canvas is the screen).
    /// </summary>
    public class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Scale(offset, pivot);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size;
                if (parent is RectTransform p)
                    size = Scale(p.rect.size, anchorMax - anchorMin) + sizeDelta;
                else if (gameObject.Lookup(typeof(Canvas)) != null)
                    size = new Vector2(Screen.width, Screen.height);
                else
                    size = sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right, in the rect's local space.</summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            Vector3 at = position;
            // Corners are only offset by position, unlike Unity, which also applies the
            // hierarchy's rotation and scale.
            for (int i = 0; i < 4; i++) fourCornersArray[i] = fourCornersArray[i] + at;
        }

        internal override void CopyValues(Transform from)
        {
            base.CopyValues(from);
            if (!(from is RectTransform r)) return;
            anchorMin = r.anchorMin;
            anchorMax = r.anchorMax;
            pivot = r.pivot;
            sizeDelta = r.sizeDelta;
        }

        static Vector2 Scale(Vector2 a, Vector2 b)
        {
            return new Vector2(a.x * b.x, a.y * b.y);
        }
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        internal bool enableNotified;

        public bool enabled
        {
            get { return enabledValue; }
            set
            {
                enabledValue = value;
                EngineLoop.Refresh(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return enabledValue && !destroyed && gameObject.activeInHierarchy; }
        }
    }
}
