// The example's scene code, the host's part: the engine's scenes are not written here, so this
// builds their objects when SceneManager.sceneLoaded names a scene, the way a scene load would
// (each object inactive, components added and fields set, then activated). Missing art is blank.
using System.Collections.Generic;
using MelviNor.NinjaWorm.Core;
using MelviNor.NinjaWorm.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace MelviNor.NinjaWorm.Example
{
    public static class Scenes
    {
        /// <summary>
        /// One node path a line under the canvas: "Name:Component" adds that component, a
        /// trailing "!" makes the node start inactive.
        /// </summary>
        private static readonly string[] CanvasTree =
        {
            "ProgressBar/FullBar:Image",
            "AreYouSurePanel!/Buttons/OK", "AreYouSurePanel/Buttons/Cancel", "AreYouSurePanel/Dialog/Text:Text",
            "EntryPoint/MainMenu:Animator/Buttons/Play", "EntryPoint/MainMenu/Buttons/Settings",
            "EntryPoint/MainMenu/Buttons/Credits", "EntryPoint/MainMenu/RemoveAds",
            "EntryPoint/Stages:ScrollRect/Back",
            "EntryPoint/Settings/Back", "EntryPoint/Settings/Buttons/VolumeController:Image",
            "EntryPoint/Credits/Back", "EntryPoint/Credits/Social/facebook", "EntryPoint/Credits/Social/twitter",
            "EntryPoint/Credits/Social/youtube", "EntryPoint/Credits/Social/instagram", "EntryPoint/Credits/Social/vimeo",
            "InGame:Animator/Volume/Image:Image", "InGame/Pause", "InGame/Jump", "InGame/Touchpad",
            "InGame/ScoreBoard/Star/Chapter:Text",
            "InGame/ScoreBoard/Apple:Animator/AppleBg:Image", "InGame/ScoreBoard/Apple/AppleBar/Counter:Text",
            "InGame/ScoreBoard/Apple/AppleBar/Progress:Image",
            "InGame/ScoreBoard/Timer:Animator/TimerBg:Image", "InGame/ScoreBoard/Timer/TimerBar/Counter:Text",
            "InGame/ScoreBoard/Timer/TimerBar/Progress:Image",
            "InGame/PauseMenu!/Buttons/Resume", "InGame/PauseMenu/Buttons/Restart", "InGame/PauseMenu/Buttons/MainMenu",
            "InGame/FinishPanel!/ButtonPanel/BtnNext:Image", "InGame/FinishPanel/ButtonPanel/BtnRestart",
            "InGame/FinishPanel/ButtonPanel/BtnMainMenu",
            "InGame/FinishPanel/StarPanel/Star1:Image", "InGame/FinishPanel/StarPanel/Star2:Image",
            "InGame/FinishPanel/StarPanel/Star3:Image",
            "InGame/FinishPanel/TextPanel/TxtApples:Text", "InGame/FinishPanel/TextPanel/TxtElapsedTime:Text",
            "InGame/FinishPanel/TextPanel/TxtElapsedTimeDesc:Text",
            "InGame/Revive!:Animator/Button",
            "InGame/GameOver!/Buttons/Restart", "InGame/GameOver/Buttons/MainMenu",
            "InGame/GameFinish!"
        };

        private static bool _hooked;

        public static void Hook()
        {
            if (!_hooked) SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
            _hooked = true;
        }

        /// <summary>
        /// Clicks a button under the canvas as a user would: only a shown, interactable one.
        /// </summary>
        public static bool Click(string path)
        {
            Transform node = CanvasManager.Instance.transform.Find(path);
            Button button = node != null ? node.GetComponent<Button>() : null;
            if (button == null || !button.interactable || !node.gameObject.activeInHierarchy) return false;

            button.onClick.Invoke();
            return true;
        }

        private static void Build(string sceneName)
        {
            var roots = new List<GameObject>();
            if (sceneName == GameManager.ENTRY_SCENE)
                BuildEntry(roots);
            else
                BuildChapter(roots, sceneName);

            foreach (GameObject root in roots) root.SetActive(true);
        }

        private static void BuildEntry(List<GameObject> roots)
        {
            GameObject main = Root(roots, "Main", Vector3.zero);
            main.AddComponent<DontDestroyOnLoad>();

            GameObject gameManager = Node(main.transform, "GameManager");
            gameManager.AddComponent<GameManager>();
            gameManager.AddComponent<MonetizationManager>();

            GameObject sfxManager = Node(main.transform, "SfxManager");
            sfxManager.AddComponent<SfxManager>();
            foreach (string sfx in new[] { "SfxRun", "SfxCountDown", "SfxDeath" }) Sound(sfxManager.transform, sfx, false, 5f);

            GameObject guiCamera = Node(main.transform, "GuiCamera");
            GameObject canvas = Node(main.transform, "Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasManager>().GuiCamera = guiCamera.AddComponent<Camera>();

            var paths = new List<string>(CanvasTree);
            for (int stage = 1; stage <= 5; stage++)
            {
                string stagePath = $"EntryPoint/Stages/Content/Stage{stage}";
                paths.Add($"{stagePath}/AnimationPanel/LockPanel/StarBox/Text:Text");
                for (int chapter = stage * 5 - 4; chapter <= stage * 5; chapter++)
                {
                    string chapterPath = $"{stagePath}/Chapter{chapter}";
                    for (int star = 1; star <= 3; star++) paths.Add($"{chapterPath}/StarBox/Star{star}!");
                    paths.Add($"{chapterPath}/Circle:Image/ChapterId:Text");
                }
            }

            foreach (string path in paths) Path(canvas.transform, path);
        }

        /// <summary>
        /// One small level serves every chapter: ground with a pit, a checkpoint before the pit, a
        /// kill zone in it and the finish after it.
        /// </summary>
        private static void BuildChapter(List<GameObject> roots, string chapterName)
        {
            Ground(roots, 7.5f, 25f);
            Ground(roots, 37f, 26f);

            GameObject killZone = Root(roots, "KillZone", new Vector3(22f, -2f, 0f));
            Box(killZone, new Vector2(4f, 2f), true);
            killZone.AddComponent<KillZone>();

            Checkpoint(roots, "Checkpoint", 10f, false, false);
            Checkpoint(roots, "Finish", 40f, true, chapterName == "Chapter25");

            GameObject player = Root(roots, "Player", new Vector3(0f, 0.5f, 0f));
            player.tag = "Player";
            player.AddComponent<Rigidbody2D>();
            Box(player, new Vector2(1f, 1f), false);
            foreach (string sfx in new[] { "SfxMovement", "SfxJumpUp", "SfxJumpDown" }) Sound(player.transform, sfx, sfx == "SfxMovement", 0.5f);
            GameObject sprite = Node(player.transform, "PlayerSprite");
            sprite.AddComponent<Animator>().Play("Idle");

            Movement movement = player.AddComponent<Movement>();
            movement.PlayerSprite = sprite;
            movement.PlayerLeft = Probe(roots, "PlayerLeft", player, -0.4f);
            movement.PlayerCenter = Probe(roots, "PlayerCenter", player, 0f);
            movement.PlayerRight = Probe(roots, "PlayerRight", player, 0.4f);

            GameObject camera = Root(roots, "Camera", new Vector3(0f, 0.5f, -10f));
            camera.AddComponent<Camera>();
            Camera2DFollow follow = camera.AddComponent<Camera2DFollow>();
            follow.lookAheadFactor = 3f;
            follow.lookAheadReturnSpeed = 0.5f;
            follow.lookAheadMoveThreshold = 0.01f;
            follow.yPos = 1f;
        }

        private static void Ground(List<GameObject> roots, float centerX, float width)
        {
            GameObject ground = Root(roots, "Ground", new Vector3(centerX, -1f, 0f));
            ground.tag = "zemin";
            Box(ground, new Vector2(width, 2f), false);
            Box(ground, new Vector2(width, 2.2f), true);
        }

        private static void Checkpoint(List<GameObject> roots, string name, float x, bool isFinish, bool isLastChapter)
        {
            GameObject checkpoint = Root(roots, name, new Vector3(x, 15f, 0f));
            Box(checkpoint, new Vector2(1f, 30f), true);
            Node(checkpoint.transform, "Spawn").transform.position = new Vector3(x, 0.6f, 0f);

            Checkpoint component = checkpoint.AddComponent<Checkpoint>();
            component.IsFinish = isFinish;
            component.IsLastChapter = isLastChapter;
            component.RelatedCheckpoints = new GameObject[0];
        }

        private static GameObject Probe(List<GameObject> roots, string name, GameObject player, float offsetX)
        {
            GameObject probe = Root(roots, name, Vector3.zero);
            CharacterRotate rotate = probe.AddComponent<CharacterRotate>();
            rotate.Player = player;
            rotate.Offset = new Vector2(offsetX, 0f);
            return probe;
        }

        private static void Box(GameObject owner, Vector2 size, bool isTrigger)
        {
            BoxCollider2D box = owner.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = isTrigger;
        }

        private static void Sound(Transform parent, string name, bool loop, float seconds)
        {
            AudioSource source = Node(parent, name).AddComponent<AudioSource>();
            source.clip = AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
            source.loop = loop;
        }

        private static GameObject Root(List<GameObject> roots, string name, Vector3 position)
        {
            GameObject root = new GameObject(name);
            root.SetActive(false);
            root.transform.position = position;
            roots.Add(root);
            return root;
        }

        private static GameObject Node(Transform parent, string name)
        {
            GameObject node = new GameObject(name);
            node.transform.parent = parent;
            return node;
        }

        /// <summary>
        /// Walks a CanvasTree line, making the nodes that are missing.
        /// </summary>
        private static void Path(Transform canvas, string path)
        {
            Transform node = canvas;
            foreach (string segment in path.Split('/'))
            {
                string[] parts = segment.Split(':');
                string name = parts[0].TrimEnd('!');
                Transform child = node.Find(name);
                if (child == null)
                {
                    child = Node(node, name).transform;
                    if (parts.Length > 1) AddComponent(child.gameObject, parts[1]);
                    if (parts[0].EndsWith("!")) child.gameObject.SetActive(false);
                }
                node = child;
            }
        }

        private static void AddComponent(GameObject node, string component)
        {
            switch (component)
            {
                case "Image": node.AddComponent<Image>(); break;
                case "Text": node.AddComponent<Text>(); break;
                case "ScrollRect": node.AddComponent<ScrollRect>(); break;
                case "Animator": node.AddComponent<Animator>().Play(node.name == "Apple" ? "AppleIdle" : "Idle"); break;
            }
        }
    }
}
