// Stands in for Unity's UnityEngine.GameObject: components, active state, tags and lookups.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal int _scene;
        internal bool _active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            _name = name;
            _scene = SceneManager.activeHandle;
            var outer = World.Creating;
            World.Creating = this;
            // Every object gets a RectTransform as its first component, where Unity gives a plain
            // Transform. The transform property casts components[0], so this slot must stay first.
            this.components.Add(new RectTransform());
            World.Creating = outer;
            World.objects.Add(this);
            foreach (var t in components) AddComponent(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when a tag that is not defined
        /// in the project is set.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Scene scene => new Scene(transform.root.gameObject._scene);
        public bool CompareTag(string t) => tag == t;

        public void SetActive(bool value)
        {
            if (_active == value || destroyed) return;
            bool was = activeInHierarchy;
            _active = value;
            if (was != activeInHierarchy) World.ActiveChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => World.Add(this, type);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public Component[] GetComponents(Type type) => components.Where(c => type.IsInstanceOfType(c) && !c.destroyed).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => World.InChildren(this, typeof(T), includeInactive).Cast<T>().ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false) => World.InParent(this, typeof(T), includeInactive).Cast<T>().FirstOrDefault();

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                var path = name.TrimStart('/');
                foreach (var root in World.Roots())
                {
                    var go = root.name == path ? root : path.StartsWith(root.name + "/") ? root.transform.Find(path.Substring(root.name.Length + 1))?.gameObject : null;
                    if (go != null && go.activeInHierarchy) return go;
                }
                return null;
            }
            return World.objects.FirstOrDefault(g => g._name == name && g.activeInHierarchy);
        }

        public static GameObject FindGameObjectWithTag(string tag) => World.objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
    }
}
