// Stand-in for the Unity engine's UI graphics (UnityEngine.UI.Text, Image, RawImage), not Unity's code.
// Nothing is drawn: each keeps what the scripts set, which the host prints.
namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
    }

    public class Image : MonoBehaviour
    {
        public float fillAmount = 1f;
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture;
    }
}
