/*
 * Recycles MonoBehaviours instead of destroying them. Destroy deactivates an object, parks it
 * under a hidden holder and queues it. Instantiate returns a queued object, or clones the template
 * when the queue is empty, and reattaches it active at unit scale. The queue is static, so all
 * pools of one T share it, while each instance creates its own holder.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelraRa.Utils
{
    public class ObjectPool<T> where T : MonoBehaviour
    {
        private static readonly Dictionary<Type, Queue<T>> _pools = new Dictionary<Type, Queue<T>>();

        private Transform _parent;
        private string name;
        public ObjectPool(string name)
        {
            this.name = name;
        }

        public T Instantiate(T o, Transform parent)
        {
            T newObject;
            var type = typeof(T);

            if (!_pools.ContainsKey(type))
            {
                _pools[type] = new Queue<T>();
            }

            if (_pools[type].Count > 0)
            {
                // A reused object ignores the template o and keeps whatever state it had when
                // pooled.
                newObject = _pools[type].Dequeue();
            }
            else
            {
                newObject = MonoBehaviour.Instantiate(o);
            }

            newObject.transform.SetParent(parent);
            newObject.transform.localScale = Vector3.one;
            newObject.gameObject.SetActive(true);
            return newObject;
        }

        public void Destroy(T o)
        {
            if (_parent == null)
            {
                // The holder is created on the first Destroy and kept inactive, so parked objects
                // stay hidden.
                _parent = new GameObject(name + "_pool").transform;
                _parent.gameObject.SetActive(false);
            }

            var type = typeof(T);

            if (!_pools.ContainsKey(type))
            {
                _pools[type] = new Queue<T>();
            }

            _pools[type].Enqueue(o);
            o.gameObject.SetActive(false);
            o.transform.SetParent(_parent);
        }

        internal void DestroyChildAt<T1>(RectTransform transform, int index) 
        {
            if (index < transform.childCount)
            {
                Destroy(transform.GetChild(index).GetComponent<T>());    
            }
        }

        internal void DestroyAllToPool(RectTransform transform)
        {
            // Passing true includes inactive children and the transform itself.
            foreach (var item in transform.GetComponentsInChildren<T>(true))
            {
                Destroy(item);
            }
        }
    }
}
