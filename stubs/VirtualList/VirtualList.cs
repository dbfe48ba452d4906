// Stands in for VirtualList: the list makes one row from its prefab for every item of its source and lets the source fill it.
using System.Collections.Generic;
using UnityEngine;

namespace VirtualList
{
    public interface IListSource
    {
        int Count { get; }
        void SetItem(GameObject view, int index);
    }

    public interface IViewFor<T>
    {
        void Set(T value);
    }

    // Not abstract here, so that a list field gets a list without scene data.
    public class AbstractVirtualList : MonoBehaviour
    {
        public GameObject prefab;

        readonly List<GameObject> rows = new List<GameObject>();

        void Awake()
        {
            if (prefab) prefab.SetActive(false);
        }

        public void SetSource(IListSource source)
        {
            rows.ForEach(r => Destroy(r));
            rows.Clear();
            if (source == null) return;
            if (!prefab)
            {
                prefab = new GameObject("Row");
                prefab.SetActive(false);
                prefab.transform.SetParent(transform, false);
            }
            // A row prefab in a scene carries the source's view; without one, the view type is read from the source's type arguments.
            foreach (var type in source.GetType().GetGenericArguments())
                if (typeof(Component).IsAssignableFrom(type) && !prefab.GetComponent(type)) prefab.AddComponent(type);
            for (int i = 0; i < source.Count; i++)
            {
                var row = Instantiate(prefab, transform);
                row.SetActive(true);
                rows.Add(row);
                source.SetItem(row, i);
            }
        }
    }
}
