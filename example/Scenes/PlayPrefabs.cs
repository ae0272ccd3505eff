// The prefabs the menu uses (song row, play screen with its tiles and game-over overlay), built as the
// scripts look them up: child names, components, public fields and button wiring.
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneKit;

namespace Example
{
    /// <summary>
    /// Builds the menu's prefabs. The field names and child names match what the scripts and
    /// Host.Walk look up.
    /// </summary>
    public static class PlayPrefabs
    {
        /// <summary>The song list's row (SongItem): a playable and a locked layout under one row.</summary>
        public static GameObject SongRow(Texture[] icons)
        {
            // Built once per call through EngineHost.BuildPrefab. The icon order is the same as in
            // MenuScene.
            return EngineHost.BuildPrefab(() =>
            {
                var row = UI("SongItem", null, typeof(SongItem));
                var item = row.GetComponent<SongItem>();
                item.diamond = icons[0]; item.notes = icons[1]; item.starHighLight = icons[2];
                item.starNormal = icons[3]; item.crownNormal = icons[4]; item.crownHighlight = icons[5];
                // Every row button's ButtonController gets this row's RectTransform as its parent.
                var rect = row.GetComponent<RectTransform>();

                // The playable layout; the locked one, ItemLockedListPrefab, follows below.
                var normal = UI("ItemListPrefab", row.transform).transform;
                Label("TitleText", UI("TitlePanel", normal).transform);
                Label("Score", normal);
                Label("Number", normal);
                var stars = UI("Stars", normal).transform;
                for (int i = 0; i < 3; i++) UI("Star" + (i + 1), stars, typeof(RawImage));
                var buttons = UI("ButtonWrapper", normal).transform;
                // The selector runs only after the controller exists, so it binds the chosen
                // method to that row's own controller.
                RowButton("PlayButton", buttons, rect, c => c.startPlayingSong);
                RowButton("PlayButtonCustomSpeed", buttons, rect, c => c.startPlayingAtCustomSpeed);

                var locked = UI("ItemLockedListPrefab", row.transform).transform;
                Label("TitleText", UI("TitlePanel", locked).transform);
                Label("Number", locked);
                var buy = RowButton("Buy", UI("ButtonWrapper", locked).transform, rect, c => c.buy).transform;
                UI("ImgNotes", buy, typeof(RawImage));
                Label("Text", buy);
                return row;
            });
        }

        /// <summary>
        /// Btn is called with no actions. The ButtonController and Animator are added next, then On
        /// wires the selected action, followed by playNotesClick.
        /// </summary>
        static Button RowButton(string name, Transform parent, RectTransform row, System.Func<ButtonController, System.Action> call)
        {
            var button = Btn(name, parent);
            var controller = button.gameObject.AddComponent<ButtonController>();
            button.gameObject.AddComponent<Animator>();
            controller.parent = row;
            // The target of both calls is a ButtonController component, so On stores them as
            // persistent calls.
            return On(button, call(controller), controller.playNotesClick);
        }

        /// <summary>The play screen: TestScript on the root, RectangleControl below with its lines and
        /// sprites, the footer, score and star banners: a prefab, or a scene's root object.</summary>
        public static GameObject PlayScreen(bool prefab = true)
        {
            // The overlay and the four tile prefabs are built as prefabs in every case. Only the
            // screen itself depends on the prefab flag.
            var gameOver = EngineHost.BuildPrefab(GameOver);
            var shortTile = EngineHost.BuildPrefab(() => Spr("ShortTile", null, typeof(Rectangle)).gameObject);
            var longTile = EngineHost.BuildPrefab(() =>
            {
                // LongRectangle sits on the blue_line child, so Host.Walk reports a long tile at
                // that child's position.
                var root = Obj("LongTile", null, typeof(LongRectangleControl));
                Spr("blue_line", root.transform, typeof(LongRectangle));
                Spr("black_line", root.transform);
                return root;
            });
            var clearTile = EngineHost.BuildPrefab(() => Spr("TransparentTile", null).gameObject);
            // The "ErrorTile" name is the prefix Host.Walk uses to report error tiles.
            var errorTile = EngineHost.BuildPrefab(() => Spr("ErrorTile", null).gameObject);
            if (prefab) return EngineHost.BuildPrefab(() => Build(gameOver, shortTile, longTile, clearTile, errorTile));
            return Build(gameOver, shortTile, longTile, clearTile, errorTile);
        }

        static GameObject Build(GameObject gameOver, GameObject shortTile, GameObject longTile,
            GameObject clearTile, GameObject errorTile)
        {
            // The RectangleControl goes on a child named "Field", which MenuScene.BuildPlayScene
            // finds by that name.
            var root = Obj("PlayScreen", null, typeof(TestScript));
            var field = Obj("Field", root.transform, typeof(RectangleControl), typeof(StudioEventEmitter));
            var rc = field.GetComponent<RectangleControl>();
            foreach (var name in new[] { "blue_line", "cyan_gradient_overlay", "cyan_gradient_bg", "black_line" })
                Spr(name, field.transform);
            // Host.Walk reports this sprite as the "start" tile while it is active, using its
            // bounds for the height.
            rc.btnStart = Spr("StartTile", field.transform, typeof(Animator));
            rc.rectanglePrefabs = shortTile;
            rc.longRectanglePrefabs = longTile;
            rc.transparentRecPrefabs = clearTile;
            rc.errorRecsPrefab = errorTile;
            // The background, lines and circles go under the root, not under Field.
            rc.background = Spr("Background", root.transform, typeof(Animator));
            for (int i = 0; i < 3; i++) rc.lines[i] = Spr("Line" + (i + 1), root.transform);
            rc.circleScale = Spr("CircleScale", root.transform, typeof(Animator)).GetComponent<Animator>();
            rc.circleGlow = Spr("CircleGlow", root.transform).gameObject;
            rc.emptyGlowCircle = Spr("EmptyGlowCircle", root.transform, typeof(Animator)).gameObject;

            var canvas = UI("Canvas", root.transform).transform;
            // The score label starts at "0". The same object is passed to TestScript as textScore.
            rc.mScoreText = Label("Score", canvas, "0");
            rc.mScoreText.gameObject.AddComponent<Animator>();
            root.GetComponent<TestScript>().textScore = rc.mScoreText.gameObject;
            var endless = Label("EndlessText", canvas, "Endless challenge");
            rc.endlessTextAnim = endless.gameObject.AddComponent<Animator>();
            rc.footer = UI("Footer", canvas, typeof(Animator)).GetComponent<RectTransform>();
            Label("Title", rc.footer);
            Label("BestScore", rc.footer);
            Animators("Stars", rc.footer, 4); // three stars, or up to four crowns
            rc.starsHighScore = Animators("StarsHighScore", canvas, 3);
            rc.starsHighScoreTwo = Animators("StarsHighScoreTwo", canvas, 2);
            rc.crownsHighScore = Animators("CrownsHighScore", canvas, 4);
            rc.crownsHighScoreTwo = Animators("CrownsHighScoreTwo", canvas, 2);
            // TestScript gets the game-over overlay prefab built in PlayScreen.
            root.GetComponent<TestScript>().gameOver = gameOver;
            return root;
        }

        /// <summary>A UI group of <paramref name="count"/> animated icons (stars or crowns).</summary>
        static RectTransform Animators(string name, Transform parent, int count)
        {
            var group = UI(name, parent).transform;
            // Children are named Crown1..CrownN when the group name contains "Crown", otherwise
            // Star1..StarN. For example, "CrownsHighScore" with 4 gives Crown1..Crown4.
            for (int i = 0; i < count; i++) UI(name.Contains("Crown") ? "Crown" + (i + 1) : "Star" + (i + 1), group, typeof(RawImage), typeof(Animator));
            return (RectTransform)group;
        }

        /// <summary>The game-over overlay (GameOverController): texts, stars, crowns, Replay, Home, Share.</summary>
        static GameObject GameOver()
        {
            var root = UI("GameOver", null, typeof(GameOverController), typeof(StudioEventEmitter));
            var over = root.GetComponent<GameOverController>();
            over.songTitle = Label("Title", root.transform);
            over.currentScoreText = Label("Score", root.transform);
            over.bestScore = Label("BestScore", root.transform);
            over.scoreStats = Label("Notes", root.transform);
            over.diamondStats = Label("Diamonds", root.transform);
            over.stars = Animators("Stars", root.transform, 3).gameObject;
            over.crowns = Animators("Crowns", root.transform, 3).gameObject;
            // Replay and Home play the click sound after their action; Share plays none.
            Btn("Replay", root.transform, over.reload, over.playNotesClick);
            Btn("Home", root.transform, over.backToHome, over.playNotesClick);
            Btn("Share", root.transform, over.share);
            return root;
        }
    }
}
