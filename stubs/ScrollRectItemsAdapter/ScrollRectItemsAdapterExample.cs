// Stand-in for the example list of the ScrollRect items adapter asset (ScrollRectItemsAdapterExample,
// used by ScrollToPanelUI): a plain stand-in written for this project, not the asset's code. Nothing is
// drawn; the list is its Data and a scroll position. Rule: Adapter.position is the index of the first
// item on screen, and the items from round(position) up to visibleCount of them are visible.
// SmoothScrollTo brings an item to the top (clamped so the last screenful stays full) over `duration`
// game seconds, calling onProgress once a frame with the progress, ending with exactly 1.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ScrollRectItemsAdapterExample : MonoBehaviour
{
    public List<string> Data = new List<string>();
    public int visibleCount = 5;
    ItemsAdapter adapter;

    public ItemsAdapter Adapter
    {
        get { return adapter ?? (adapter = new ItemsAdapter(this)); }
    }

    public class ItemsAdapter
    {
        readonly ScrollRectItemsAdapterExample list;
        readonly Dictionary<int, MyItemsViewHolder> holders = new Dictionary<int, MyItemsViewHolder>();
        Coroutine scrolling;
        public float position;

        public ItemsAdapter(ScrollRectItemsAdapterExample list)
        {
            this.list = list;
        }

        /// <summary>onProgress returning false stops the scroll where it is.</summary>
        public void SmoothScrollTo(int index, float duration, Func<float, bool> onProgress)
        {
            if (scrolling != null) list.StopCoroutine(scrolling);
            int target = Math.Max(0, Math.Min(index, list.Data.Count - list.visibleCount));
            scrolling = list.StartCoroutine(scroll(position, target, duration, onProgress));
        }

        IEnumerator scroll(float from, float to, float duration, Func<float, bool> onProgress)
        {
            float elapsed = 0;
            float progress = 0;
            while (progress < 1f)
            {
                yield return null;
                elapsed += Time.deltaTime;
                progress = duration > 0 ? Math.Min(1f, elapsed / duration) : 1f;
                position = from + (to - from) * progress;
                if (onProgress != null && !onProgress(progress)) break;
            }
            scrolling = null;
        }

        /// <summary>The item's view holder (the same one each time), or null when it is off screen.</summary>
        public MyItemsViewHolder GetItemViewsHolderIfVisible(int index)
        {
            int first = (int)Math.Round(position);
            if (index < first || index >= first + list.visibleCount || index >= list.Data.Count) return null;
            MyItemsViewHolder holder;
            if (!holders.TryGetValue(index, out holder))
                holders[index] = holder = new MyItemsViewHolder { itemIndex = index };
            return holder;
        }
    }

    public class MyItemsViewHolder
    {
        public int itemIndex;
        public ExpandCollapseOnClick expandOnCollapseComponent = new ExpandCollapseOnClick();
    }

    /// <summary>An item's expand toggle: each click expands a collapsed item or collapses an expanded one.</summary>
    public class ExpandCollapseOnClick
    {
        public bool expanded;

        public void OnClicked()
        {
            expanded = !expanded;
        }
    }
}
