using System;
using System.IO;
using MelviNor.NinjaWorm.Core;
using MelviNor.NinjaWorm.Example;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The tests share static state (the profile, the singletons, the stand-in), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelviNor.NinjaWorm.Tests
{
    /// <summary>
    /// Each test starts clean: the stand-in reset, PlayerPrefs emptied and kept off the user's file,
    /// no receipt, the machine online, the screen 1920 x 1080.
    /// </summary>
    public abstract class Game
    {
        protected const string Play = "EntryPoint/MainMenu/Buttons/Play";
        protected const string Chapter1 = "EntryPoint/Stages/Content/Stage1/Chapter1/Circle";

        protected Game()
        {
            PlayerPrefs.FilePath = null;
            Host.Reset();
            (Screen.width, Screen.height) = (1920, 1080);
            UnityPurchasing.Receipts.Clear();
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            Scenes.Hook();
        }

        protected static CanvasManager Canvas => CanvasManager.Instance;
        protected static GameManager Manager => GameManager.Instance;
        protected static PlayerProfile Profile => PlayerProfile.Instance;
        protected static Transform Worm => GameManager.Instance.Movement.transform;

        /// <summary>
        /// The entry scene loads as the example's start does, and its first step runs.
        /// </summary>
        protected static void StartGame()
        {
            SceneManager.LoadScene(GameManager.ENTRY_SCENE);
            Host.Step();
        }

        /// <summary>
        /// From the main menu into chapter 1, with the chapter's first step run.
        /// </summary>
        protected static void PlayChapter1()
        {
            StartGame();
            Click(Play);
            Click(Chapter1);
            Host.Step();
        }

        protected static void Click(string path)
        {
            Assert.True(Scenes.Click(path), "cannot click " + path);
        }

        protected static Transform Node(string path)
        {
            return Canvas.transform.Find(path);
        }

        protected static bool Shown(string path)
        {
            return Node(path).gameObject.activeInHierarchy;
        }

        protected static string TextOf(string path)
        {
            return Node(path).GetComponent<Text>().text;
        }

        /// <summary>
        /// The index in CanvasManager.GuiObjects of the sprite that a node's image shows.
        /// </summary>
        protected static int SpriteOf(string path)
        {
            return Array.IndexOf(Canvas.GuiObjects, Node(path).GetComponent<Image>().sprite);
        }

        protected static T Find<T>(string name) where T : Component
        {
            return GameObject.Find(name).GetComponent<T>();
        }

        /// <summary>
        /// Holds a key for the steps given, then lets it go.
        /// </summary>
        protected static void Hold(KeyCode key, int steps)
        {
            Input.SetKey(key, true);
            Host.Step(steps);
            Input.SetKey(key, false);
        }

        /// <summary>
        /// What the program prints while the action runs.
        /// </summary>
        protected static string Printed(Action action)
        {
            TextWriter console = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return printed.ToString();
        }
    }
}
