/*
 * Feeds a list to the virtual list. Count is 0 for a null list, and SetItem passes the item at the
 * given index to the view's TView component. The list reference is kept, so later changes to it
 * show through.
 */
using System.Collections.Generic;
using UnityEngine;
using VirtualList;

namespace Bank
{
    internal class ProductSource<TData, TView> : IListSource where TView : Component, IViewFor<TData>
    {
        private readonly List<TData> _list;

        public ProductSource(List<TData> list)
        {
            _list = list;
        }

        int IListSource.Count => _list?.Count ?? 0;

        void IListSource.SetItem(GameObject view, int index)
        {
            view.GetComponent<TView>().Set(_list[index]);
        }
    }
}
