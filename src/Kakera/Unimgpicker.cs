/*
 * Exposes an image picker as a Unity component. Show forwards to a platform picker chosen when the
 * component is created, and results come back as messages that raise the Completed or Failed
 * event. On unsupported platforms the stub logs an error and reports it to the object named
 * Unimgpicker through OnFailure.
 */
using UnityEngine;

namespace Kakera
{
    public class Unimgpicker : MonoBehaviour
    {
        public delegate void ImageDelegate(string path);
        public delegate void ErrorDelegate(string message);

        public event ImageDelegate Completed;
        public event ErrorDelegate Failed;

        /// <summary>
        /// Mobile platforms get the Java bridge; every other platform gets the stub, which fails at
        /// once.
        /// </summary>
        private IPicker picker = Application.isMobilePlatform ? (IPicker)new PickerAndroid() : new PickerUnsupported();

        public void Show(string title, string outputFileName, int maxSize)
        {
            picker.Show(title, outputFileName, maxSize);
        }

        /// <summary>
        /// Private, so it is reached by name through Unity messaging, as PickerUnsupported does for
        /// OnFailure.
        /// </summary>
        private void OnComplete(string path)
        {
            // Copying the event to a local first means a handler unsubscribing between the check
            // and the call cannot cause a null invocation.
            ImageDelegate onComplete = Completed;
            if (onComplete != null)
            {
                onComplete(path);
            }
        }

        private void OnFailure(string message)
        {
            ErrorDelegate onFailure = Failed;
            if (onFailure != null)
            {
                onFailure(message);
            }
        }
    }

    internal class PickerUnsupported : IPicker
    {
        public void Show(string title, string outputFileName, int maxSize)
        {
            var errorMsg = "Unimgpicker is not supported on this platform.";
            Debug.LogError(errorMsg);

            var go = GameObject.Find("Unimgpicker");
            if (go != null)
            {
                go.SendMessage("OnFailure", errorMsg);
            }
        }
    }

    internal interface IPicker
    {
        void Show(string title, string outputFileName, int maxSize);
    }
}
