// ProfileScene: the player's name, wins and avatar (ProfileController and PickerController on one object),
// the image picker on an object named "Unimgpicker" (the gallery's answer is sent to it by name).
using System.Reflection;
using Kakera;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneKit;

namespace Example
{
    public static class ProfileScene
    {
        public static void Register()
        {
            EngineHost.RegisterScene("ProfileScene", Build);
        }

        static void Build()
        {
            // Both controllers sit on the root Canvas object, which has no parent, and every
            // widget below is created under its transform.
            var canvas = Obj("Canvas", null, typeof(RectTransform), typeof(ProfileController), typeof(PickerController)).transform;
            var profile = canvas.GetComponent<ProfileController>();
            var picker = canvas.GetComponent<PickerController>();
            var imagePicker = Obj("Unimgpicker", null, typeof(Unimgpicker)).GetComponent<Unimgpicker>();
            // imagePicker is a non-public instance field of PickerController, so reflection fills
            // it; if that field is renamed, GetField returns null and SetValue throws
            // NullReferenceException.
            typeof(PickerController).GetField("imagePicker", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(picker, imagePicker);

            // One RawImage serves as both profile.avatar and picker.rawImg, so the picker and the
            // profile work on the same component.
            profile.avatar = picker.rawImg = Obj("Avatar", canvas, typeof(RectTransform), typeof(RawImage)).GetComponent<RawImage>();
            Label("NameLabel", canvas, "Name");
            profile.userName = Obj("UserName", canvas, typeof(RectTransform), typeof(InputField)).GetComponent<InputField>();
            profile.status = Label("Status", canvas);
            // The status label exists from the start but stays hidden until the profile code shows
            // it.
            profile.status.gameObject.SetActive(false);
            Label("WinsLabel", canvas, "Wins");
            profile.numberWin = Label("NumberWin", canvas);
            // Each lambda captures the controller, so a click calls that method on the instance
            // wired in this Build.
            Btn("ChangeName", canvas, () => profile.changeUserName());
            Btn("PickImage", canvas, () => picker.OnPressShowPicker());
            Btn("SaveAvatar", canvas, () => profile.saveAvatar());
            Btn("Back", canvas, () => profile.backToMenu());

            profile.loading = Obj("Loading", canvas, typeof(RectTransform));
            Label("Text", profile.loading.transform, "Loading...");
            // The loading panel is hidden only after its text child is added, so the child is
            // built under it and hidden with it.
            profile.loading.SetActive(false);

            var dialog = Obj("DialogError", canvas, typeof(RectTransform), typeof(DialogErrorController)).GetComponent<DialogErrorController>();
            dialog.msgError = Label("Message", dialog.transform);
            Btn("Close", dialog.transform, () => dialog.hideDialog());
            profile.dialogError = dialog.gameObject;
            // The dialog is hidden last, after its Message label and Close button are attached and
            // it is stored in profile.dialogError.
            dialog.gameObject.SetActive(false);
        }
    }
}
