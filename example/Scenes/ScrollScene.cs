// ScrollScene: ScrollToPanelUI with its two lists (a vertical and a horizontal ScrollRectItemsAdapterExample)
// and its two buttons, which ScrollToPanelUI wires itself. Each list's label shows what the list would draw:
// its first visible item and the expanded ones.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneKit;

namespace Example
{
    public static class ScrollScene
    {
        public static void Register()
        {
            EngineHost.RegisterScene("ScrollScene", Build);
        }

        static void Build()
        {
            var canvas = Obj("Canvas", null, typeof(RectTransform), typeof(ScrollToPanelUI)).transform;
            var panel = canvas.GetComponent<ScrollToPanelUI>();
            panel.vert = List("VerticalList", canvas);
            panel.hor = List("HorizontalList", canvas);
            panel.location = 10;
            panel.locationScrollAndExpand = 6;
            panel.scroll = Btn("Scroll", canvas);
            panel.scrollExpand = Btn("ScrollAndExpand", canvas);
        }

        static ScrollRectItemsAdapterExample List(string name, Transform parent)
        {
            var list = Obj(name, parent, typeof(RectTransform), typeof(ScrollRectItemsAdapterExample), typeof(ListLabel)).GetComponent<ScrollRectItemsAdapterExample>();
            for (int i = 0; i < 20; i++) list.Data.Add("Item " + i);
            list.GetComponent<ListLabel>().text = Label("Shown", list.transform);
            return list;
        }
    }

    /// <summary>Draws a list as text: the first item on screen and the expanded items among those shown.</summary>
    public class ListLabel : MonoBehaviour
    {
        public Text text;

        void Update()
        {
            var list = GetComponent<ScrollRectItemsAdapterExample>();
            var first = (int)System.Math.Round(list.Adapter.position);
            var expanded = Enumerable.Range(first, list.visibleCount).Where(i => list.Adapter.GetItemViewsHolderIfVisible(i)?.expandOnCollapseComponent.expanded == true);
            text.text = "from " + list.Data[first] + (expanded.Any() ? ", expanded " + string.Join(" ", expanded.Select(i => list.Data[i])) : "");
        }
    }
}
