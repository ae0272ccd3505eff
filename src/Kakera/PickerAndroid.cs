/*
 * Opens the native image picker by calling the static Java show method with the given title,
 * output file name and maximum size.
 */
using UnityEngine;

namespace Kakera
{
    internal class PickerAndroid : IPicker
    {
        private static readonly string PickerClass = "com.kakeragames.unimgpicker.Picker";

        public void Show(string title, string outputFileName, int maxSize)
        {
            using (var obj = new AndroidJavaClass(PickerClass))
            {
                obj.CallStatic("show", title, outputFileName, maxSize);
            }
        }
    }
}
