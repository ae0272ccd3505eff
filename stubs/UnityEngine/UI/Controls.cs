// Stand-in for the Unity engine's UI controls (UnityEngine.UI.Button, InputField, Scrollbar) and the
// list asset's LoopScrollRect, not their code. The host presses buttons and types into fields.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        [System.Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public bool interactable = true;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class InputField : MonoBehaviour
    {
        public string text = "";
    }

    public class Scrollbar : MonoBehaviour { }

    /// <summary>A recycling list: its cells are the children of content; RefreshCells redraws them.</summary>
    public class LoopScrollRect : MonoBehaviour
    {
        public RectTransform content;
        /// <summary>Number of items; below zero, every cell is an item.</summary>
        public int totalCount = -1;

        public void RefreshCells()
        {
            if (content == null) return;
            for (int i = 0; i < content.childCount; i++)
                if (totalCount < 0 || i < totalCount)
                    content.GetChild(i).gameObject.SendMessage("ScrollCellIndex", i, SendMessageOptions.DontRequireReceiver);
        }
    }
}
