using System.Collections;
using Kakera;
using UnityEngine;
using UnityEngine.UI;

public class PickerController : MonoBehaviour
{
    [SerializeField]
    private Unimgpicker imagePicker;

    public RawImage rawImg;
    public string ImgPath;
    public byte[] byteArray;

    void Start()
    {
        // Each picked path starts a load that, if the image loads, fills rawImg and byteArray.
        // ProfileController.saveAvatar on the same GameObject reads byteArray later.
        imagePicker.Completed += path =>
        {
            StartCoroutine(
                LoadImage(path,rawImg)
            );
        };
    }

    public void OnPressShowPicker()
    {
        imagePicker.Show("Select Image", "unimgpicker", 768);
    }

    IEnumerator LoadImage(string path, RawImage img)
    {
        string url = "file://" + path;
        ImgPath = path + ".png";
        Debug.LogError("Url:111" + url +" path "+ImgPath);
       
        WWW www = new WWW(url);
        yield return www;

        Texture2D texture = www.texture;
        if (texture == null)
        {
            Debug.LogError("Failed to load texture url:" + url);
            yield break;
        }

        img.texture = texture;
        // These are the file's raw bytes as read from disk. They are not re-encoded as PNG.
        byteArray = www.bytes;
    }
}
