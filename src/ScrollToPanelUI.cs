/*
 * Start wires two buttons. One smoothly scrolls both the vertical and the horizontal example lists
 * to index location over one second. The other scrolls only the vertical list to
 * locationScrollAndExpand and, once the scroll completes, clicks that item's expand component.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollToPanelUI : MonoBehaviour
{

    public ScrollRectItemsAdapterExample vert;
    public ScrollRectItemsAdapterExample hor;
    public int location;
    public int locationScrollAndExpand;
    public Button scroll;
    public Button scrollExpand;
    // Use this for initialization
    void Start()
    {
        scroll.onClick.AddListener(() =>
        {
            // Count > location keeps the index in range: with 5 items, location 4 scrolls and
            // location 5 is skipped. Each list is checked on its own, so one list may scroll while
            // the other does not.
            if (vert.Data != null && vert.Data.Count > location)
            {
                vert.Adapter.SmoothScrollTo(location, 1f, null);
            }
            if (hor.Data != null && hor.Data.Count > location)
            {
                hor.Adapter.SmoothScrollTo(location, 1f, null);
            }
        });
        scrollExpand.onClick.AddListener(() =>
        {
            if (vert.Data != null && vert.Data.Count > locationScrollAndExpand)
            {
                vert.Adapter.SmoothScrollTo(locationScrollAndExpand, 1f, (progress) =>
                {
                    // The callback acts only when progress reaches 1f. If the item is not visible,
                    // the view holder is null and nothing is clicked.
                    if (progress == 1f)
                    {
                        ScrollRectItemsAdapterExample.MyItemsViewHolder viewHolder = vert.Adapter.GetItemViewsHolderIfVisible(locationScrollAndExpand);
                        if (viewHolder != null && viewHolder.expandOnCollapseComponent != null)
                        {
                            viewHolder.expandOnCollapseComponent.OnClicked();
                        }
                    }
                    return true;
                });
            }
        });
    }
}
