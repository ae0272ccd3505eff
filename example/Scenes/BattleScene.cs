// BattleScene: the four-seat online battle. FirebaseController on the root (the multiplayer play prefab is put
// under it), the lobby (waiting screen), the results (ResultController) and the header; the play prefab with
// RectangleControllerMultiplayer and its tile prefabs.
using System;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneKit;

namespace Example
{
    /// <summary>
    /// Registers the builder for the online battle scene.
    /// </summary>
    public static class BattleScene
    {
        public static void Register()
        {
            EngineHost.RegisterScene("BattleScene", Build);
        }

        /// <summary>
        /// Shadows the imported SceneKit.UI inside this class. It adds the RectTransform first,
        /// then each given component in order.
        /// </summary>
        static GameObject UI(string name, Transform parent, params Type[] components)
        {
            var go = Obj(name, parent, typeof(RectTransform));
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>
        /// Builds a UI object with T first and any extra types after it, and returns the T
        /// component.
        /// </summary>
        static T Comp<T>(string name, Transform parent, params Type[] more) where T : Component
        {
            var types = new Type[more.Length + 1];
            types[0] = typeof(T);
            more.CopyTo(types, 1);
            return UI(name, parent, types).GetComponent<T>();
        }

        /// <summary>
        /// Unlike SceneKit.Spr, the extra components are added after the blank sprite has been
        /// assigned.
        /// </summary>
        static SpriteRenderer Sprite(string name, Transform parent, params Type[] more)
        {
            var sr = Obj(name, parent, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            sr.sprite = Blank();
            foreach (var type in more) sr.gameObject.AddComponent(type);
            return sr;
        }

        /// <summary>A card with a name, a round avatar and (lobby) a status indicator, or a score (results).</summary>
        static GameObject Avatar(GameObject card)
        {
            // Nests CircularImg, then Mask, then AvatarImg (a RawImage) under the card. It returns
            // the card so the call can sit inside an assignment.
            Comp<RawImage>("AvatarImg", UI("Mask", UI("CircularImg", card.transform).transform).transform);
            return card;
        }

        static void Build()
        {
            // The camera is built first and tagged MainCamera, which is what Camera.main finds
            // when Host.Tile measures tiles.
            MenuScene.MainCamera();
            var fb = Obj("Battle", null, typeof(FirebaseController)).GetComponent<FirebaseController>();
            fb.defaultTextureAvartar = new Texture2D(1, 1);
            // The multiplayer play screen is built through EngineHost.BuildPrefab from PlayPrefab
            // below.
            fb.playPrefab = EngineHost.BuildPrefab(PlayPrefab);

            var canvas = UI("Canvas", fb.transform).transform;
            fb.canvasObj = canvas.gameObject;
            // The same HeaderController is kept in fb.scriptHeader and in header.
            var header = fb.scriptHeader = Comp<HeaderController>("Header", canvas);
            header.numberDiamonds = Label("Diamonds", header.transform);
            header.animDiamonds = header.numberDiamonds.gameObject.AddComponent<Animator>();
            header.numberPoint = Label("Points", header.transform);
            header.animPoint = header.numberPoint.gameObject.AddComponent<Animator>();

            var waiting = UI("Waiting", canvas).transform;
            fb.waitingScreen = waiting.gameObject;
            // Four seats, indexed 0..3 in both FirebaseController arrays. Each shows its
            // "Waiting..." status, while the user card starts hidden.
            for (int i = 0; i < 4; i++)
            {
                var seat = UI("Seat" + (i + 1), waiting).transform;
                fb.waitingStatusGameObj[i] = UI("Waiting", seat);
                Label("Text", fb.waitingStatusGameObj[i].transform, "Waiting...");
                var card = fb.userInfoGameObj[i] = Avatar(UI("User", seat));
                Label("UserName", card.transform);
                UI("UserStatusIndicator", card.transform);
                card.SetActive(false);
            }
            // These lambdas close over fb, so their target is not a Component. SceneKit.On
            // therefore adds them as plain listeners, not persistent ones.
            fb.buttonReady = Btn("Ready", waiting, () => fb.ready());
            fb.buttonLetsPlay = Btn("LetsPlay", waiting, () => fb.letsplay());
            // LetsPlay starts non-interactable, so Show lists it with "(disabled)".
            fb.buttonLetsPlay.interactable = false;
            fb.buttonJoinRoom = Btn("AnotherRoom", waiting, () => fb.findAnotherRoom());
            Btn("Back", waiting, () => fb.back());

            // The results screen gets both the FirebaseController and the header.
            var result = Comp<ResultController>("Result", canvas);
            fb.resultScreen = result.gameObject;
            result.fbScript = fb;
            result.script = header;
            // One result view per seat, named User1..User4, each with name, score, reward and
            // crown labels.
            for (int i = 0; i < 4; i++)
            {
                var view = result.userViews[i] = Avatar(UI("User" + (i + 1), result.transform));
                Label("Username", view.transform);
                Label("Score", view.transform);
                Label("NumberDiamonds", UI("Reward", view.transform).transform);
                Label("Crown", view.transform, "crown");
            }
            // The result screen's way back to the lobby.
            result.buttonContinue = Btn("Continue", result.transform, () => fb.showWaitingScreen());
            // Only the lobby and header are visible when the scene starts.
            result.gameObject.SetActive(false);
        }

        /// <summary>The multiplayer play screen: RectangleControllerMultiplayer, its parts and tile prefabs.</summary>
        static GameObject PlayPrefab()
        {
            // The root carries the controller and an FMOD event emitter.
            var root = Obj("PlayMultiplayer", null, typeof(RectangleControllerMultiplayer), typeof(FMODUnity.StudioEventEmitter));
            var play = root.GetComponent<RectangleControllerMultiplayer>();
            var t = root.transform;
            // These four sprites are created only as children; no field holds them.
            foreach (var name in new[] { "blue_line", "cyan_gradient_overlay", "cyan_gradient_bg", "black_line" }) Sprite(name, t);
            for (int i = 0; i < 3; i++) play.lines[i] = Sprite("line" + (i + 1), t);
            play.background = Sprite("background", t, typeof(Animator));
            play.btnStart = Sprite("btnStart", t, typeof(Animator));
            play.circleScale = Obj("circleScale", t, typeof(Animator)).GetComponent<Animator>();
            play.circleGlow = Obj("circleGlow", t);
            play.emptyGlowCircle = Obj("emptyGlowCircle", t, typeof(Animator));

            // The tile prefabs are built with no parent, not under the play root.
            play.rectanglePrefabs = Sprite("Rectangle", null, typeof(Rectangle)).gameObject;
            play.longRectanglePrefabs = Obj("LongRectangle", null, typeof(LongRectangleControl));
            // The LongRectangle component sits on the blue_line child, not on the LongRectangle
            // root.
            Sprite("blue_line", play.longRectanglePrefabs.transform, typeof(LongRectangle));
            play.transparentRecPrefabs = Sprite("TransparentRectangle", null).gameObject;
            play.errorRecsPrefab = Sprite("ErrorRectangle", null).gameObject;

            var ui = UI("Canvas", t).transform;
            play.mScoreText = Comp<Text>("Score", ui, typeof(Animator));
            // For i = 0..3, this gives Countdown3, Countdown2, Countdown1 and CountdownGo, with
            // texts "3", "2", "1" and "Go". Each gets an Animator.
            for (int i = 0; i < 4; i++) play.countdownObj[i] = Label("Countdown" + (i < 3 ? (3 - i) + "" : "Go"), ui, i < 3 ? (3 - i) + "" : "Go").gameObject.AddComponent<Animator>();
            foreach (var a in play.countdownObj) a.gameObject.SetActive(false);
            play.endlessTextAnim = Label("EndlessText", ui, "Endless challenge").gameObject.AddComponent<Animator>();
            play.endlessTextAnim.gameObject.SetActive(false);
            play.footer = Comp<RectTransform>("Footer", ui, typeof(Animator));
            Label("Title", play.footer);
            Label("BestScore", play.footer);
            // The footer's stars are created but not stored in a field.
            Animators(UI("Stars", play.footer).transform, "Star");
            play.starsHighScore = Animators(UI("StarsHighScore", ui).transform, "Star");
            play.crownsHighScore = Animators(UI("CrownsHighScore", ui).transform, "Crown");
            play.starsHighScore.gameObject.SetActive(false);
            play.crownsHighScore.gameObject.SetActive(false);
            // Four hidden score cards, User1..User4, one per seat.
            for (int i = 0; i < 4; i++)
            {
                var card = play.userInfoObj[i] = Comp<RectTransform>("User" + (i + 1), ui);
                Label("Username", card);
                Label("UserScore", card);
                card.gameObject.SetActive(false);
            }
            return root;
        }

        /// <summary>
        /// Adds three Animator children named name1..name3. The parent cast is valid because the
        /// parent was made with UI, which adds a RectTransform.
        /// </summary>
        static RectTransform Animators(Transform parent, string name)
        {
            for (int i = 1; i <= 3; i++) Comp<Animator>(name + i, parent);
            return (RectTransform)parent;
        }
    }
}
