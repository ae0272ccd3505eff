// MenuScene (the first scene) and PlayScene, built as the scripts look them up.
using FMODUnity;
using OneP.InfinityScrollView;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneKit;

namespace Example
{
    /// <summary>
    /// Registers MenuScene and PlayScene, each built so the scripts find the names, components and
    /// fields they look up.
    /// </summary>
    public static class MenuScene
    {
        public static void Register()
        {
            EngineHost.RegisterScene("MenuScene", Build);
            EngineHost.RegisterScene("PlayScene", BuildPlayScene);
        }

        /// <summary>
        /// The MainCamera tag is what Camera.main uses. At z = -10, the camera looks along +z at
        /// objects on the z = 0 plane.
        /// </summary>
        public static void MainCamera()
        {
            var cam = Obj("Main Camera", null, typeof(Camera));
            cam.tag = "MainCamera";
            cam.transform.position = new Vector3(0, 0, -10);
        }

        static void Build()
        {
            MainCamera();
            // The order matters: SongRow, Panel and the wrapper read these icons by index 0..5
            // (diamond, notes, star_highlight, star_normal, crown_normal, crown_highlight).
            var icons = new[] { Tex("diamond"), Tex("notes"), Tex("star_highlight"), Tex("star_normal"), Tex("crown_normal"), Tex("crown_highlight") };
            // One row prefab serves both the home and music panels.
            var row = PlayPrefabs.SongRow(icons);

            var menu = Obj("Menu", null, typeof(MenuWrapper), typeof(GoogleAnalyticsV3), typeof(GoogleAnalyticsHelper));
            // The helper is pointed at the analytics component on the same object.
            menu.GetComponent<GoogleAnalyticsHelper>().googleAnalytics = menu.GetComponent<GoogleAnalyticsV3>();
            var wrapper = menu.GetComponent<MenuWrapper>();
            // PlayScreen with its default argument returns a prefab, not a scene object.
            wrapper.playScenePrefab = PlayPrefabs.PlayScreen();
            wrapper.starHighLight = icons[2]; wrapper.starNormal = icons[3];
            wrapper.crownNormal = icons[4]; wrapper.crownHighlight = icons[5];

            // The ButtonMenuController added here supplies playNotesClick, which most buttons call
            // after their own action.
            var canvasGo = UI("Canvas", menu.transform, typeof(CanvasController), typeof(ButtonMenuController), typeof(StudioEventEmitter));
            var canvas = canvasGo.GetComponent<CanvasController>();
            var buttons = canvasGo.GetComponent<ButtonMenuController>();
            wrapper.menuContent = canvasGo;

            var header = UI("Header", canvasGo.transform).transform;
            // The chained assignment keeps one label in both CanvasController and MenuWrapper. The
            // same is done for Diamonds and for each tab below.
            canvas.score = wrapper.textNotes = Label("Notes", header);
            canvas.notesAnim = canvas.score.gameObject.AddComponent<Animator>();
            canvas.diamonds = wrapper.textDiamonds = Label("Diamonds", header);
            canvas.diamondsAnim = canvas.diamonds.gameObject.AddComponent<Animator>();

            var tabs = UI("Tabs", canvasGo.transform).transform;
            // Each tab calls its show method, then the click sound. Both are component methods, so
            // SceneKit.On stores them as persistent calls.
            canvas.toggleHome = wrapper.toggleHome = Tab("Home", tabs, canvas.showHome, buttons);
            canvas.toggleMusic = wrapper.toggleMusic = Tab("Music", tabs, canvas.showMusic, buttons);
            canvas.toggleSetting = wrapper.toggleSetting = Tab("Setting", tabs, canvas.showSetting, buttons);

            canvas.scrollbar = UI("Scrollbar", canvasGo.transform, typeof(Scrollbar)).GetComponent<Scrollbar>();
            var dialog = UI("Dialog", canvasGo.transform, typeof(DialogController)).GetComponent<DialogController>();
            var box = UI("Box", dialog.transform, typeof(Animator)).transform;
            Label("Message", box, "Not enough score or diamonds to unlock this song");
            // Closing the dialog hides it first, then plays the click sound.
            Btn("Close", box, dialog.HideDialog, buttons.playNotesClick);
            // The dialog starts hidden.
            dialog.gameObject.SetActive(false);

            // Home: the fixed extra rows (sticky song, rewarded video, remove ads), then every song.
            canvas.panelHome = UI("PanelHome", canvasGo.transform, typeof(MenuController));
            // The scroll rect sits on the home panel's list, and its content is that list's own
            // RectTransform.
            var list = Panel(canvas.panelHome, row, icons, canvas, dialog);
            wrapper.scrollRect = list.gameObject.AddComponent<LoopScrollRect>();
            wrapper.scrollRect.content = list.GetComponent<RectTransform>();

            // These three rows are created directly under the list, ahead of the song rows, and
            // are listed in skipObjects.
            var sticky = UI("StickySong", list.transform, typeof(StickySongController), typeof(StudioEventEmitter));
            var stickyController = sticky.GetComponent<StickySongController>();
            stickyController.songTitle = Label("Title", sticky.transform);
            Btn("Play", sticky.transform, stickyController.playStickySong);
            var ads = UI("WatchAds", list.transform, typeof(WatchAdsHelper));
            Label("Text", ads.transform, "Watch a video: +50");
            Btn("Watch", ads.transform, ads.GetComponent<WatchAdsHelper>().showAds, buttons.playNotesClick);
            var removeAds = UI("RemoveAds", list.transform);
            canvas.removeAds = Btn("Buy", removeAds.transform, buttons.playNotesClick); // the store's purchase: no store here
            Label("Text", canvas.removeAds.transform, "Remove ads");
            list.skipObjects.AddRange(new[] { sticky, ads, removeAds });

            canvas.panelMusic = UI("PanelMusic", canvasGo.transform, typeof(MenuController));
            Panel(canvas.panelMusic, row, icons, canvas, dialog);
            // Only the home panel starts visible.
            canvas.panelMusic.SetActive(false);

            canvas.panelSetting = UI("PanelSetting", canvasGo.transform);
            // A RawImage is added to the Sound button so ButtonMenuController can swap the on and
            // off textures.
            var sound = Btn("Sound", canvas.panelSetting.transform, buttons.toggleSoundBtn, buttons.playNotesClick);
            buttons.toggleSound = sound.gameObject.AddComponent<RawImage>();
            buttons.soundOnTexture = Tex("sound_on");
            buttons.soundOffTexture = Tex("sound_off");
            Btn("RateUs", canvas.panelSetting.transform, buttons.rateUs, buttons.playNotesClick);
            Btn("Battle", canvas.panelSetting.transform, buttons.showBattleScene, buttons.playNotesClick);
            Btn("Profile", canvas.panelSetting.transform, buttons.updateProfile, buttons.playNotesClick);
            Btn("PlayScene", canvas.panelSetting.transform, canvas.startPlayScene, buttons.playNotesClick);
            canvas.panelSetting.SetActive(false);

            var changelog = UI("Changelog", canvasGo.transform);
            Label("Text", changelog.transform, "What's new: more songs");
            // This lambda is not a component method, so it is added as a plain listener that hides
            // the changelog.
            Btn("Close", changelog.transform, () => changelog.SetActive(false));
            canvas.dialogChangelog = changelog;
            changelog.SetActive(false);

            // The progress circle and its "0%" label start hidden.
            canvas.progressBar = UI("Progress", canvasGo.transform).GetComponent<RectTransform>();
            UI("Circle", canvas.progressBar, typeof(Image));
            Label("Progress", UI("Center", canvas.progressBar).transform, "0%");
            canvas.progressBar.gameObject.SetActive(false);
        }

        /// <summary>
        /// Returns the button's Image, which Btn adds, because the tab fields hold Images.
        /// </summary>
        static Image Tab(string name, Transform parent, System.Action show, ButtonMenuController buttons)
        {
            var tab = Btn(name, parent, show, buttons.playNotesClick);
            tab.gameObject.AddComponent<Animator>();
            return tab.GetComponent<Image>();
        }

        /// <summary>A song list panel: its MenuController and, below it, the InfinityScrollView of rows.</summary>
        static InfinityScrollView Panel(GameObject panel, GameObject row, Texture[] icons, CanvasController canvas, DialogController dialog)
        {
            // Both the normal and locked item prefabs are the same row, which carries both
            // layouts.
            var menu = panel.GetComponent<MenuController>();
            var list = UI("List", panel.transform, typeof(InfinityScrollView)).GetComponent<InfinityScrollView>();
            list.itemPrefab = row;
            menu.verticleScroll = list;
            menu.normalItemPrefab = menu.lockedItemPrefab = row.GetComponent<RectTransform>();
            menu.imgDiamond = icons[0]; menu.imgNotes = icons[1]; menu.starHighLight = icons[2];
            menu.diamondStats = canvas.diamonds;
            menu.scoreStats = canvas.score;
            menu.scrollbar = canvas.scrollbar;
            menu.dialogScript = dialog;
            return list;
        }

        /// <summary>PlayScene: the play screen on its own, started by its UI start button.</summary>
        static void BuildPlayScene()
        {
            // PlayScreen(false) builds the play screen straight into this scene rather than as a
            // prefab.
            MainCamera();
            var play = PlayPrefabs.PlayScreen(false);
            var canvas = UI("Canvas", null).transform;
            var start = UI("StartButton", canvas, typeof(Image), typeof(Animator), typeof(ButtonStartController));
            // Depends on PlayPrefabs.Build naming the RectangleControl child "Field". The start
            // button drives that control's footer Animator.
            start.GetComponent<ButtonStartController>().footer = play.transform.Find("Field").GetComponent<RectangleControl>().footer.GetComponent<Animator>();
        }
    }
}
