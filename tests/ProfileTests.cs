/*
 * Checks the profile screen opened from settings: renaming, saving an avatar picked from a file,
 * and the names that are refused. OpenProfile starts a fresh host on each call, so calling it a
 * second time acts as a restart that must bring back what was stored. NameField reads the name
 * input straight from the scene, while GameStats gives the stored user name.
 */
using System;
using System.IO;
using Example;
using Firebase.Database;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ProfileTests : HostTest
    {
        Host OpenProfile()
        {
            var host = Start();
            host.Run("click Menu/Canvas/Tabs/Setting");
            host.Run("click Menu/Canvas/PanelSetting/Profile");
            // One second lets the profile scene load before its fields are read.
            host.Run("wait 1");
            return host;
        }

        static string NameField() => Host.Find("Canvas/UserName").GetComponent<InputField>().text;

        [Fact]
        public void NewPlayerRenamesUploadsAnAvatarAndGoesBack()
        {
            var host = OpenProfile();
            Assert.StartsWith("Guest_", NameField());
            Assert.Contains("Canvas/NumberWin: 0", host.Run("show"));

            host.Run("type Canvas/UserName Alice");
            host.Run("click Canvas/ChangeName");
            Assert.Contains("Canvas/Status: Update name successful", host.Run("wait 1"));

            // Saving before any pick reports that no image was found; the test closes that dialog
            // before picking.
            Assert.Contains("Canvas/DialogError/Message: No image found", host.Run("click Canvas/SaveAvatar"));
            host.Run("click Canvas/DialogError/Close");
            var png = Path.Combine(dataDir, "pick.png");   // a real 3 x 2 PNG
            File.WriteAllBytes(png, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAMAAAACCAIAAAASFvFNAAAAEElEQVR4nGP4z8AAQQxwFgBB0gX7h/C5SAAAAABJRU5ErkJggg=="));
            // The pick button calls the Android picker, which the host logs. The pick command then
            // hands the written file back as the picker's result.
            Assert.Contains("android: com.kakeragames.unimgpicker.Picker.show(Select Image, unimgpicker, 768)", host.Run("click Canvas/PickImage"));
            host.Run("pick " + png);
            host.Run("wait 1");
            host.Run("click Canvas/SaveAvatar");
            Assert.Contains("Canvas/DialogError/Message: Update avatar successful", host.Run("wait 1"));
            host.Run("click Canvas/Back");
            Assert.Contains("scene MenuScene", host.Run("wait 1"));

            // A restart: the phone keeps the name, storage (files in the data folder) the avatar.
            OpenProfile();
            Assert.Equal("Alice", NameField());
            var avatar = Host.Find("Canvas/Avatar").GetComponent<RawImage>().texture;
            // The avatar reloaded after the restart has the PNG's 3 x 2 size, so the stored file
            // came back.
            Assert.Equal((3, 2), (avatar.width, avatar.height));
        }

        [Theory]
        [InlineData("", "Canvas/Status: Your name cannot be empty")]
        [InlineData(null, "Canvas/DialogError/Message: This name is not available")]   // the player's own
        [InlineData("Bob", "Canvas/DialogError/Message: This name is not available")]  // another player's
        public void RefusedNameKeepsTheOldOne(string name, string message)
        {
            var host = OpenProfile();
            string old = NameField();
            // A record under another user's key holds the name Bob, so Bob counts as taken.
            FirebaseDatabase.DefaultInstance.GetReference("Users/someone/username").SetValueAsync("Bob");
            // A null name types the player's current name, which is refused just like a taken one.
            host.Run("type Canvas/UserName " + (name ?? old));
            host.Run("click Canvas/ChangeName");
            Assert.Contains(message, host.Run("wait 1"));
            // The stored name must stay unchanged. The field is checked as well, except after the
            // empty name.
            Assert.Equal(old, GameStats.getUserInfo().username);
            if (name != "") Assert.Equal(old, NameField());
        }
    }
}
