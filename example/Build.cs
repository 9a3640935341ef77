// The host's helpers for building scenes in code, the way Unity's scene files hold them: named
// objects, components with their serialized fields set by name, UI parts and inactive prefabs.
using System;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    public static class Build
    {
        /// <summary>
        /// Creates a named object. A parent, a tag and an inactive start are each optional, and the
        /// active flag is applied last, after parenting and tagging.
        /// </summary>
        public static GameObject Obj(string name, GameObject parent = null, string tag = null, bool active = true)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                // Passing false keeps the new object's local position, rotation and scale as they
                // are, instead of recomputing them to hold its world placement under the parent.
                go.transform.SetParent(parent.transform, false);
            }
            if (tag != null)
            {
                go.tag = tag;
            }
            go.SetActive(active);
            return go;
        }

        /// <summary>Adds a component and sets its serialized fields: name, value, name, value ...</summary>
        public static T Add<T>(GameObject go, params object[] fields) where T : Component
        {
            // An existing component of the type is reused. Calling Add twice on one object
            // therefore sets more fields on the same component rather than adding a second one.
            T component = go.GetComponent<T>() ?? go.AddComponent<T>();
            // Arguments must alternate a string name and its value, and each pair goes to
            // Engine.Set. An odd count fails when the value after the last name is read.
            for (int i = 0; i < fields.Length; i += 2)
            {
                Engine.Set(component, (string)fields[i], fields[i + 1]);
            }
            return component;
        }

        public static Text Text(string name, GameObject parent, string text = "")
        {
            Text t = Obj(name, parent).AddComponent<Text>();
            t.text = text;
            return t;
        }

        public static Button Button(string name, GameObject parent, UnityAction onClick)
        {
            Button button = Obj(name, parent).AddComponent<Button>();
            button.onClick.AddListener(onClick);
            return button;
        }

        public static GameObject Canvas(string name, GameObject parent, bool active = true, float width = 1280, float height = 720)
        {
            GameObject canvas = Obj(name, parent, null, active);
            canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(width, height);
            return canvas;
        }

        /// <summary>
        /// The object is handed to Engine.Prefab before fill runs, so every child and component
        /// that fill adds is made after that call. The prefab has no parent.
        /// </summary>
        public static GameObject Prefab(string name, Action<GameObject> fill, string tag = null)
        {
            GameObject go = Obj(name, null, tag);
            Engine.Prefab(go);
            fill(go);
            return go;
        }

        public static GameObject Camera(string name = "MainCamera", GameObject parent = null)
        {
            // The tag is MainCamera whatever name is given.
            GameObject camera = Obj(name, parent, "MainCamera");
            camera.AddComponent<Camera>();
            return camera;
        }
    }
}
