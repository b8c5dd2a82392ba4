using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.UI;
using Vietnam;
using Vietnam.UI;

namespace VietnamHost
{
    /// <summary>
    /// The scenes the game loads by name, each built the way the scene file would lay it out: the
    /// root objects with the project's components, the inspector values the code has no usable
    /// default for, then the wiring stand-in for every field left empty.
    /// </summary>
    public static partial class Scenes
    {
        public const string Splash = "Splash";

        private static List<GameObject> Roots = new List<GameObject>();

        public static void RegisterAll()
        {
            Register(Splash, BuildSplash);
            Register("Loading", BuildLoading);
            Register("MainMenu", BuildMainMenu);
            Register("Uniform", BuildUniform);
            Register("GameScene", BuildGameScene);
            Register("TestHexGrid", BuildTestHexGrid);
        }

        private static void Register(string name, Action build)
        {
            Engine.RegisterScene(name, () =>
            {
                Roots = new List<GameObject>();
                build();
                Wiring.FillAll(Roots);
            });
        }

        public static GameObject Root(string name)
        {
            GameObject root = new GameObject(name);
            Roots.Add(root);
            return root;
        }

        public static T Root<T>(string name) where T : Component
        {
            return Root(name).AddComponent<T>();
        }

        public static GameObject Child(Component parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        public static T Child<T>(Component parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        private static void BuildSplash()
        {
            SplashScreen splash = Root<SplashScreen>("SplashScreen");
            splash.Sprites = new SpriteRoot[] { Child<SimpleSprite>(splash, "SplashLogo1"), Child<SimpleSprite>(splash, "SplashLogo2") };
            Root<PlatformSettings>("PlatformSettings");
            AddPersistentObjects();
        }

        private static void BuildLoading()
        {
            Root<LoadingScreen>("LoadingScreen");
        }
    }
}
