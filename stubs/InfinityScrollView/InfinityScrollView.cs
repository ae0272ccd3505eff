// Stand-in for the OneP InfinityScrollView asset (the song list): a plain stand-in written for this
// project, not the asset's code. Setup(total) makes one item per index from itemPrefab under the view
// and reloads each; nothing is recycled (nothing is drawn, so every row exists). skipObjects are the
// list's fixed extra rows (set by whoever builds the scene); removeSkipObjectAt removes one by its place.
using System.Collections.Generic;
using UnityEngine;

namespace OneP.InfinityScrollView
{
    public class InfinityScrollView : MonoBehaviour
    {
        public GameObject itemPrefab;
        public List<GameObject> skipObjects = new List<GameObject>();
        readonly List<GameObject> items = new List<GameObject>();

        /// <summary>A second Setup replaces the items of the first.</summary>
        public void Setup(int total)
        {
            foreach (var old in items)
                if (old != null) Destroy(old);
            items.Clear();
            for (int i = 0; i < total; i++)
            {
                var item = (GameObject)Instantiate(itemPrefab, transform);
                items.Add(item);
                item.GetComponent<InfinityBaseItem>().Reload(this, i);
            }
        }

        /// <summary>Places stay fixed: the row is destroyed and its place left empty.</summary>
        public void removeSkipObjectAt(int index)
        {
            if (index < 0 || index >= skipObjects.Count || skipObjects[index] == null) return;
            Destroy(skipObjects[index]);
            skipObjects[index] = null;
        }
    }

    public class InfinityBaseItem : MonoBehaviour
    {
        public InfinityScrollView scrollView;
        public int index;

        public virtual void Reload(InfinityScrollView view, int index)
        {
            scrollView = view;
            this.index = index;
        }
    }
}
