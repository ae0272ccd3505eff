// The host's small toolkit for building scenes and prefabs as plain objects (this code is the loader:
// no engine scene files are written).
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Example
{
    public static class SceneKit
    {
        /// <summary>A blank placeholder sprite of one world unit square.</summary>
        public static Sprite Blank()
        {
            return new Sprite(1f, 1f);
        }

        /// <summary>A new object named <paramref name="name"/> under <paramref name="parent"/> (null: a root),
        /// with the given components added in order.</summary>
        public static GameObject Obj(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>A UI object: a RectTransform first, then the given components.</summary>
        public static GameObject UI(string name, Transform parent, params Type[] components)
        {
            return Obj(name, parent, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        }

        /// <summary>An object drawn with a blank sprite (one world unit square).</summary>
        public static SpriteRenderer Spr(string name, Transform parent, params Type[] components)
        {
            var sr = Obj(name, parent, new[] { typeof(SpriteRenderer) }.Concat(components).ToArray()).GetComponent<SpriteRenderer>();
            sr.sprite = Blank();
            return sr;
        }

        public static Texture Tex(string name)
        {
            return new Texture2D(1, 1) { name = name };
        }

        public static Text Label(string name, Transform parent, string text = "")
        {
            var label = Obj(name, parent, typeof(RectTransform), typeof(Text)).GetComponent<Text>();
            label.text = text;
            return label;
        }

        /// <summary>A button whose click calls each of <paramref name="onClick"/>, as the scene's wiring would.</summary>
        public static Button Btn(string name, Transform parent, params Action[] onClick)
        {
            return On(Obj(name, parent, typeof(RectTransform), typeof(Image), typeof(Button)).GetComponent<Button>(), onClick);
        }

        /// <summary>Wires <paramref name="button"/> to call each of <paramref name="onClick"/>. A method of a
        /// component is kept as a persistent call, so copies of a prefab call their own copy.</summary>
        public static Button On(Button button, params Action[] onClick)
        {
            foreach (var call in onClick ?? new Action[0])
            {
                if (call == null) continue;
                if (call.Target is Component)
                    button.onClick.AddPersistentListener((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), call.Target, call.Method));
                else button.onClick.AddListener(() => call());
            }
            return button;
        }
    }
}
