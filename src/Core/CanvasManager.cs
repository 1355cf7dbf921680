/*
 * Builds and drives the game's single UI canvas: the entry screens (main menu, stage picker,
 * settings, credits) and the in-game layer (score board, pause, finish, revive, game over and
 * confirmation panels). Each child transform is found by name on the first read of its property
 * and cached, and that same first read wires its click handlers, so each handler is attached once
 * per cached lookup. Awake runs Initialize, which reads every property so all lookups and wiring
 * happen at startup. Clicks are forwarded to GameManager, MonetizationManager and SfxManager,
 * while PlayerProfile supplies chapter, stage, star and control settings. Timers use Invoke,
 * InvokeRepeating and CancelInvoke with method names as strings, so renaming those methods
 * silently stops them.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MelviNor.NinjaWorm.Core
{
    /// <summary>
    /// GuiCanvas, Canvas and SwitchView fetch the Canvas with GetComponent and assume it is there;
    /// this attribute makes Unity add one when this component is attached.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasManager : Singleton<CanvasManager>
    {
        /// <summary>
        /// Set once LoadStagesFromProfile has filled the stage picker, and cleared by SwitchView on
        /// return to the entry point. The picker is therefore rebuilt from the profile after each
        /// chapter played, but not on every visit within the menus.
        /// </summary>
        bool _stagesLoaded;
        private Sprite[] _guiObjects;
        private Transform _canvas;
        private Canvas _guiCanvas;
        private Transform _progressBar;
        private Image _fullBarImage;
        private Transform _entryPoint;
        private Transform _inGame;
        private Animator _inGameAnimator;
        private Transform _mainMenu;
        private Animator _mainMenuAnimator;
        private Button _removeAdsButton;
        private Transform _stages;
        private ScrollRect _stagesScrollRect;
        private Transform _settings;
        private Transform _volumeController;
        private Image _volumeControllerImage;
        private Transform _credits;
        private Transform _volume;
        private Image _volumeImage;
        private Transform _pause;
        private Transform _jump;
        private Transform _touchpad;
        private Transform _scoreBoard;
        private Text _starChapter;
        private Transform _apple;
        private Animator _appleCounterAnimator;
        private Transform _timer;
        private Animator _timerCounterAnimator;
        private Image _appleBg;
        private Transform _appleBar;
        private Text _appleBarCounter;
        private Image _appleBarProgress;
        private Image _timerBg;
        private Transform _timerBar;
        private Text _timerBarCounter;
        private Image _timerBarProgress;
        private Transform _pauseMenu;
        private Transform _finishPanel;
        private Transform _next;
        private Image _nextImage;
        private Transform _gameOver;
        private Transform _revive;
        private Animator _reviveAnimator;
        private Transform _areYouSurePanel;
        private Text _areYouSurePanelDialogText;
        private Transform _gameFinish;
        private Transform _social;
        private Transform _facebook;
        private Transform _twitter;
        private Transform _youtube;
        private Transform _instagram;
        private Transform _vimeo;
        /// <summary>
        /// Given to the canvas as its worldCamera on the first read of the Canvas property. A later
        /// change to this field doesn't reach the canvas, because that setup runs only once.
        /// </summary>
        public Camera GuiCamera;

        /// <summary>
        /// Set by Awake after Initialize, so a repeated Awake doesn't redo the lookups and stack a
        /// second set of click listeners.
        /// </summary>
        public bool IsInitialized { get; private set; }

        public Sprite[] GuiObjects
        {
            // Loads every sprite in the GuiObjects sheet once and caches the array. Every numeric
            // index used below addresses a position in this array, so those indexes depend on the
            // order in which Resources.LoadAll returns the sprites.
            get
            {
                if (_guiObjects == null)
                {
                    Resources.LoadAsync("Sprites/GUI/Various/GuiObjects");
                    _guiObjects = Resources.LoadAll<Sprite>("Sprites/GUI/Various/GuiObjects");
                }

                return _guiObjects;
            }
        }

        public Canvas GuiCanvas
        {
            get
            {
                if (_guiCanvas == null) _guiCanvas = GetComponent<Canvas>();
                return _guiCanvas;
            }
        }

        public Transform Canvas
        {
            get
            {
                if (_canvas == null)
                {
                    // The GUI camera matters once SwitchView sets ScreenSpaceCamera for the entry
                    // point; in overlay mode Unity ignores it.
                    GetComponent<Canvas>().worldCamera = GuiCamera;
                    _canvas = transform;
                }

                return _canvas;
            }
        }

        public Transform ProgressBar
        {
            get
            {
                // Like every lookup property below, this finds the child by name once and caches
                // it. A failed Find leaves the field null, so the next read tries again. Unity's
                // null check also treats a destroyed object as null, which refills the cache.
                if (_progressBar == null) _progressBar = Canvas.Find("ProgressBar");
                return _progressBar;
            }
        }

        public Image FullBarImage
        {
            get
            {
                // The Image sits on the "FullBar" child of ProgressBar.
                if (_fullBarImage == null)
                    _fullBarImage = ProgressBar.Find("FullBar").gameObject.GetComponent<Image>();

                return _fullBarImage;
            }
        }

        public Transform AreYouSurePanel
        {
            get
            {
                // The OK and Cancel handlers are attached only inside this branch, which runs once
                // after the panel is found. If "Buttons" is missing, the panel is still cached and
                // never gets those handlers.
                if (_areYouSurePanel == null)
                {
                    _areYouSurePanel = Canvas.Find("AreYouSurePanel");
                    if (_areYouSurePanel)
                    {
                        var buttonsPanel = _areYouSurePanel.Find("Buttons");
                        if (buttonsPanel)
                        {
                            AddListener(buttonsPanel.Find("OK"), DialogResultOk);
                            AddListener(buttonsPanel.Find("Cancel"), DialogResultCancel);
                        }
                    }
                }

                return _areYouSurePanel;
            }
        }

        public Text AreYouSurePanelDialogText
        {
            get
            {
                // The text is read from the path Dialog/Text under the panel.
                // ShowHideAreYouSurePanel rewrites it for each question.
                if (_areYouSurePanelDialogText == null)
                    _areYouSurePanelDialogText = AreYouSurePanel.Find("Dialog").Find("Text").gameObject
                        .GetComponent<Text>();

                return _areYouSurePanelDialogText;
            }
        }

        public Transform EntryPoint
        {
            get
            {
                if (_entryPoint == null) _entryPoint = Canvas.Find("EntryPoint");
                return _entryPoint;
            }
        }
        public Transform MainMenu
        {
            get
            {
                if (_mainMenu == null)
                {
                    // The three main-menu buttons open the stage picker, settings and credits
                    // panels. Those panels share the EntryPoint parent with this menu.
                    _mainMenu = EntryPoint.Find("MainMenu");

                    if (_mainMenu)
                    {
                        var buttonsPanel = _mainMenu.Find("Buttons");
                        if (buttonsPanel)
                        {
                            AddListener(buttonsPanel.Find("Play"), ShowStages);
                            AddListener(buttonsPanel.Find("Settings"), ShowSettings);
                            AddListener(buttonsPanel.Find("Credits"), ShowCredits);
                        }
                    }
                }

                return _mainMenu;
            }
        }

        public Animator MainMenuAnimator
        {
            get
            {
                if (_mainMenuAnimator == null)
                    _mainMenuAnimator = MainMenu.gameObject.GetComponent<Animator>();

                return _mainMenuAnimator;
            }
        }

        private Transform _removeAdsTransform;
        public Transform RemoveAdsTransform
        {
            get
            {
                if (_removeAdsTransform == null)
                {
                    // The handler disables the button and starts a purchase. AddListener also
                    // gives this object a Button if it lacks one, which RemoveAdsButton then
                    // relies on.
                    _removeAdsTransform = MainMenu.Find("RemoveAds");
                    AddListener(_removeAdsTransform, RemoveAds);
                }
                   
                
                return _removeAdsTransform;
            }
        }

        public Button RemoveAdsButton
        {
            get
            {
                // Because RemoveAdsTransform runs AddListener, which adds a Button when none
                // exists, this GetComponent finds one whenever the RemoveAds object exists.
                if (_removeAdsButton == null)
                    _removeAdsButton = RemoveAdsTransform.GetComponent<Button>();

                return _removeAdsButton;
            }
        }

        public Transform Stages
        {
            get
            {
                if (_stages == null)
                {
                    _stages = EntryPoint.Find("Stages");
                    // Stages, Settings and Credits each have a "Back" child, and all three are
                    // wired to BackToMainMenu.
                    AddListener(_stages.Find("Back"), BackToMainMenu);
                }

                return _stages;
            }

        }

        public ScrollRect StagesScrollRect
        {
            get
            {
                if (_stagesScrollRect == null)
                    _stagesScrollRect = Stages.GetComponent<ScrollRect>();

                return _stagesScrollRect;
            }
        }

        public Transform Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = EntryPoint.Find("Settings");
                    AddListener(_settings.Find("Back"), BackToMainMenu);
                }

                return _settings;
            }

        }

        public Transform VolumeController
        {
            get
            {
                if (_volumeController == null)
                {
                    // The settings controller and the in-game Volume button share
                    // ChangeVolumeController. VolumeOn and VolumeOff then decide which of the two
                    // images to update.
                    _volumeController = Settings.Find("Buttons").Find("VolumeController");
                    AddListener(_volumeController, ChangeVolumeController);
                }

                return _volumeController;
            }

        }

        public Image VolumeControllerImage
        {
            get
            {
                if (_volumeControllerImage == null) _volumeControllerImage = VolumeController.gameObject.GetComponent<Image>();
                return _volumeControllerImage;
            }

        }

        public Transform Credits
        {
            get
            {
                if (_credits == null)
                {
                    _credits = EntryPoint.Find("Credits");
                    AddListener(_credits.Find("Back"), BackToMainMenu);
                }

                return _credits;
            }

        }

        public Transform InGame
        {
            get
            {
                if (_inGame == null)
                    _inGame = Canvas.Find("InGame");

                return _inGame;
            }
        }

        public Animator InGameAnimator
        {
            get
            {
                // SwitchView restarts this animator's "Basic Animation" from the start whenever
                // the in-game view opens.
                if (_inGameAnimator == null)
                    _inGameAnimator = InGame.GetComponent<Animator>();

                return _inGameAnimator;
            }
        }

        public Transform Volume
        {
            get
            {
                if (_volume == null)
                {
                    _volume = InGame.Find("Volume");
                    AddListener(_volume, ChangeVolumeController);
                }

                return _volume;
            }

        }

        public Image VolumeImage
        {
            get
            {
                // The in-game button draws its icon on a child named "Image", whereas the settings
                // controller draws on its own Image.
                if (_volumeImage == null) _volumeImage = Volume.Find("Image").GetComponent<Image>();
                return _volumeImage;
            }

        }


        public Transform Pause
        {
            get
            {
                if (_pause == null)
                {
                    _pause = InGame.Find("Pause");
                    // A click hides the in-game buttons, opens PauseMenu and pauses GameManager.
                    AddListener(_pause, Paused);
                }

                return _pause;
            }

        }

        public Transform Jump
        {
            get
            {
                if (_jump == null) _jump = InGame.Find("Jump");

                return _jump;
            }

        }

        public Transform Touchpad
        {
            get
            {
                if (_touchpad == null) _touchpad = InGame.Find("Touchpad");

                return _touchpad;
            }

        }

        public Transform ScoreBoard
        {
            get
            {
                if (_scoreBoard == null) _scoreBoard = InGame.Find("ScoreBoard");

                return _scoreBoard;
            }

        }

        public Text StarChapter
        {
            get
            {
                // Shows the current chapter's Id, which InitializeScoreBoard sets.
                if (_starChapter == null)
                    _starChapter = ScoreBoard.Find("Star").Find("Chapter").GetComponent<Text>();

                return _starChapter;
            }
        }

        public Transform Apple
        {
            get
            {
                if (_apple == null) _apple = ScoreBoard.Find("Apple");

                return _apple;
            }

        }

        public Animator AppleCounterAnimator
        {
            get
            {
                // InitializeScoreBoard switches this animator back on, and
                // StopAppleCounterAnimation turns it off once the apple target is reached.
                if (_appleCounterAnimator == null)
                    _appleCounterAnimator = Apple.GetComponent<Animator>();

                return _appleCounterAnimator;
            }
        }

        public Image AppleBg
        {
            get
            {
                if (_appleBg == null)
                    _appleBg = Apple.Find("AppleBg").GetComponent<Image>();

                return _appleBg;
            }

        }

        public Transform AppleBar
        {
            get
            {
                if (_appleBar == null) _appleBar = Apple.Find("AppleBar");

                return _appleBar;
            }

        }

        public Text AppleBarCounter
        {
            get
            {
                if (_appleBarCounter == null)
                    _appleBarCounter = AppleBar.Find("Counter").GetComponent<Text>();

                return _appleBarCounter;
            }

        }

        public Image AppleBarProgress
        {
            get
            {
                if (_appleBarProgress == null)
                    _appleBarProgress = AppleBar.Find("Progress").GetComponent<Image>();

                return _appleBarProgress;
            }

        }

        public Transform Timer
        {
            get
            {
                if (_timer == null) _timer = ScoreBoard.Find("Timer");

                return _timer;
            }

        }

        public Animator TimerCounterAnimator
        {
            get
            {
                if (_timerCounterAnimator == null)
                    _timerCounterAnimator = Timer.GetComponent<Animator>();

                return _timerCounterAnimator;
            }
        }

        public Image TimerBg
        {
            get
            {
                if (_timerBg == null)
                    _timerBg = Timer.Find("TimerBg").GetComponent<Image>();

                return _timerBg;
            }

        }

        public Transform TimerBar
        {
            get
            {
                if (_timerBar == null) _timerBar = Timer.Find("TimerBar");

                return _timerBar;
            }

        }

        public Text TimerBarCounter
        {
            get
            {
                if (_timerBarCounter == null)
                    _timerBarCounter = TimerBar.Find("Counter").GetComponent<Text>();

                return _timerBarCounter;
            }

        }

        public Image TimerBarProgress
        {
            get
            {
                if (_timerBarProgress == null)
                    _timerBarProgress = TimerBar.Find("Progress").GetComponent<Image>();

                return _timerBarProgress;
            }

        }


        public Transform PauseMenu
        {
            get
            {
                if (_pauseMenu == null)
                {
                    // Resume passes false, so the game resumes with sound. Restart and MainMenu go
                    // through RestartChapter and LoadMainMenu, which ask for confirmation because
                    // this menu is open when they are clicked.
                    _pauseMenu = InGame.Find("PauseMenu");

                    if (_pauseMenu)
                    {
                        var buttonsPanel = _pauseMenu.Find("Buttons");
                        if (buttonsPanel)
                        {
                            AddListener(buttonsPanel.Find("Resume"), () => Unpaused(false));
                            AddRestartChapterListener(buttonsPanel.Find("Restart"));
                            AddLoadMainMenuListener(buttonsPanel.Find("MainMenu"));
                        }
                    }
                }

                return _pauseMenu;
            }
        }

        public Transform FinishPanel
        {
            get
            {
                if (_finishPanel == null)
                {
                    _finishPanel = InGame.Find("FinishPanel");

                    if (_finishPanel)
                    {
                        var buttonPanel = _finishPanel.Find("ButtonPanel");
                        if (buttonPanel)
                        {
                            // The Next property reads FinishPanel, yet this doesn't recurse:
                            // _finishPanel is assigned above, so FinishPanel returns the cached
                            // value. ShowFinishPanel later removes and rewires this handler for
                            // each result.
                            AddListener(Next, PlayNextChapter);
                            AddRestartChapterListener(buttonPanel.Find("BtnRestart"));
                            AddLoadMainMenuListener(buttonPanel.Find("BtnMainMenu"));
                        }
                    }
                }

                return _finishPanel;
            }

        }

        public Transform Next
        {
            get
            {
                // The button is found at ButtonPanel/BtnNext under the finish panel. NextImage
                // changes its sprite to show whether it is usable.
                if (_next == null)
                    _next = FinishPanel.Find("ButtonPanel").Find("BtnNext");

                return _next;
            }
        }

        public Image NextImage
        {
            get
            {
                if (_nextImage == null)
                    _nextImage = Next.GetComponent<Image>();

                return _nextImage;
            }
        }

        public Transform Revive
        {
            get
            {
                if (_revive == null)
                {
                    _revive = InGame.Find("Revive");
                    // The revive button cancels the pending PlayerDied call and shows a rewarded
                    // video ad.
                    AddListener(_revive.Find("Button"), ReviveChapter);
                }

                return _revive;
            }

        }

        public Animator ReviveAnimator
        {
            get
            {
                if (_reviveAnimator == null)
                    _reviveAnimator = Revive.GetComponent<Animator>();

                return _reviveAnimator;
            }
        }

        public Transform GameOver
        {
            get
            {
                if (_gameOver == null)
                {
                    _gameOver = InGame.Find("GameOver");

                    if (_gameOver)
                    {
                        var buttonsPanel = _gameOver.Find("Buttons");
                        if (buttonsPanel)
                        {
                            // The game-over panel isn't the pause menu, so these buttons restart
                            // or leave at once, without the confirmation dialog.
                            AddRestartChapterListener(buttonsPanel.Find("Restart"));
                            AddLoadMainMenuListener(buttonsPanel.Find("MainMenu"));
                        }
                    }
                }

                return _gameOver;
            }

        }

        public Transform GameFinish
        {
            get
            {
                if (_gameFinish == null) _gameFinish = InGame.Find("GameFinish");

                return _gameFinish;
            }

        }

        public Transform Social
        {
            get
            {
                // The social icons are children of the Credits panel, so reading Social also wires
                // the Credits Back button if that hasn't happened yet.
                if (_social == null)
                    _social = Credits.Find("Social");

                return _social;
            }
        }

        public Transform Facebook
        {
            get
            {
                if (_facebook == null)
                {
                    // As with the other icons, the handler is added only on the lookup that fills
                    // the field. Later reads return the cached transform without adding more
                    // handlers.
                    _facebook = Social.Find("facebook");
                    AddListener(_facebook, OpenFacebookURL);
                }
                    

                return _facebook;
            }
        }

        public Transform Twitter
        {
            get
            {
                if (_twitter == null)
                {
                    _twitter = Social.Find("twitter");
                    AddListener(_twitter, OpenTwitterURL);
                }
                    
                return _twitter;
            }
        }

        public Transform Youtube
        {
            get
            {
                if (_youtube == null)
                {
                    _youtube = Social.Find("youtube");
                    AddListener(_youtube, OpenYoutubeURL);
                }
                    
                return _youtube;
            }
        }

        public Transform Instagram
        {
            get
            {
                if (_instagram == null)
                {
                    _instagram = Social.Find("instagram");
                    AddListener(_instagram, OpenInstagramURL);
                }
                   
                return _instagram;
            }
        }

        public Transform Vimeo
        {
            get
            {
                if (_vimeo == null)
                {
                    _vimeo = Social.Find("vimeo");
                    AddListener(_vimeo, OpenMelviNorURL);
                }
                   
                return _vimeo;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Initialization runs on Instance and is guarded by its IsInitialized flag, so it
            // happens once for that object even if Awake runs again.
            if (!Instance.IsInitialized)
            {
                Instance.Initialize();
                Instance.IsInitialized = true;
            }
        }

        protected override void Initialize()
        {
            // Reads every lazy property once, so all Find lookups and listener wiring happen at
            // startup rather than on the first click. The assignments store values each getter has
            // already cached; the getters' side effects are what matter. Parents are read before
            // their children, so every path lookup starts from a cached parent. Reading GuiObjects
            // here loads the sprite sheet before any index into it is used.
            GuiObjects.Initialize();
            _canvas = Canvas;
            _guiCanvas = GuiCanvas;
            _progressBar = ProgressBar;
            _fullBarImage = FullBarImage;
            _entryPoint = EntryPoint;
            _mainMenu = MainMenu;
            _mainMenuAnimator = MainMenuAnimator;
            _stages = Stages;
            _stagesScrollRect = StagesScrollRect;
            _settings = Settings;
            _volumeController = VolumeController;
            _volumeControllerImage = VolumeControllerImage;
            _credits = Credits;
            _inGame = InGame;
            _inGameAnimator = InGameAnimator;
            _volume = Volume;
            _volumeImage = VolumeImage;
            _pause = Pause;
            _jump = Jump;
            _touchpad = Touchpad;
            _scoreBoard = ScoreBoard;
            _starChapter = StarChapter;
            _apple = Apple;
            _appleCounterAnimator = AppleCounterAnimator;
            _appleBar = AppleBar;
            _appleBg = AppleBg;
            _appleBarCounter = AppleBarCounter;
            _appleBarProgress = AppleBarProgress;
            _timer = Timer;
            _timerCounterAnimator = TimerCounterAnimator;
            _timerBar = TimerBar;
            _timerBg = TimerBg;
            _timerBarCounter = TimerBarCounter;
            _timerBarProgress = TimerBarProgress;
            _pauseMenu = PauseMenu;
            _finishPanel = FinishPanel;
            _revive = Revive;
            _reviveAnimator = ReviveAnimator;
            _gameOver = GameOver;
            _areYouSurePanel = AreYouSurePanel;
            _areYouSurePanelDialogText = AreYouSurePanelDialogText;
            _gameFinish = GameFinish;
            _facebook = Facebook;
            _twitter = Twitter;
            _youtube = Youtube;
            _instagram = Instagram;
            _vimeo = Vimeo;
        }

        /// <summary>
        /// Null or destroyed transforms are skipped, so wiring an absent button does nothing. A
        /// Button is added when the object has none, which makes any image clickable. Each call
        /// appends another listener, so wiring the same object twice would run the handler twice
        /// per click. For that reason ShowFinishPanel and LoadChapterByStage clear listeners before
        /// rewiring.
        /// </summary>
        private void AddListener(Transform go, UnityAction call)
        {
            if (go)
            {
                Button button = go.GetComponent<Button>();
                if (button == null)
                {
                    button = go.gameObject.AddComponent<Button>();
                }

                button.onClick.AddListener(call);
            }
        }

        /// <summary>
        /// RemoveAllListeners clears only the listeners added from code. Listeners set in the
        /// Inspector are persistent and stay.
        /// </summary>
        private void RemoveListeners(Transform go)
        {
            if (go)
            {
                Button button = go.GetComponent<Button>();

                if (button != null)
                {
                    button.onClick.RemoveAllListeners();
                }
            }
        }

        private void AddRestartChapterListener(Transform restartButton)
        {
            AddListener(restartButton, RestartChapter);
        }

        private void AddLoadMainMenuListener(Transform mainMenuButton)
        {
            AddListener(mainMenuButton, LoadMainMenu);
        }

        /// <summary>
        /// Calls SetActive only when the state would change. The object must not be null, because
        /// it is dereferenced before the check.
        /// </summary>
        public void SetActiveSafe(Transform obj, bool value)
        {
            if (obj.gameObject.activeSelf != value) obj.gameObject.SetActive(value);
        }

        /// <summary>
        /// Any value other than "EntryPoint" takes the in-game branch, but only exactly "InGame"
        /// makes the in-game layer visible. The entry point renders through the GUI camera, while
        /// the in-game view overlays the screen.
        /// </summary>
        public void SwitchView(string view = "EntryPoint")
        {
            ShowHideEntryPoint(view == "EntryPoint");
            ShowHideInGame(view == "InGame");

            if (view == "EntryPoint")
            {
                GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
                _stagesLoaded = false;
            }
            else
            {
                GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
                // Jump and Touchpad are set here explicitly because ShowHideInGameButtons leaves
                // them untouched when the arrows controller is chosen. With arrows, both end up
                // hidden; with a touchpad, both are shown.
                SetActiveSafe(Jump, !PlayerProfile.Instance.PlayerControllerIsArrows);
                SetActiveSafe(Touchpad, PlayerProfile.Instance.PlayerControllerIsTouchpad);
                InGameAnimator.Play("Basic Animation", 0, 0);
                // Cancels a timer left over from the previous chapter before InitializeScoreBoard
                // starts a new repeating one. Without this, two ticks per second would run and the
                // countdown would go down twice as fast.
                CancelInvoke("CalculateTimerBar");
                InitializeScoreBoard();
            }
        }

        private void InitializeScoreBoard()
        {
            // Restarts the second count for the new chapter and puts back the sprites that a
            // previous chapter may have swapped on reaching its targets. The apple animator is
            // re-enabled because StopAppleCounterAnimation turns it off at the apple target. The
            // first timer tick runs with no delay, so the full time shows at once.
            elapsed = 0;
            StarChapter.text = PlayerProfile.Instance.CurrentChapter().Id.ToString();
            AppleBg.sprite = GuiObjects[6];
            TimerBg.sprite = GuiObjects[6];
            AppleCounterAnimator.enabled = true;
            Invoke("StopSfxRun", 1f);
            CalculateAppleBar();
            InvokeRepeating("CalculateTimerBar", 0, 1f);
        }

        private void StopSfxRun()
        {
            // Clears any other pending StopSfxRun call before stopping the "SfxRun" sound.
            CancelInvoke("StopSfxRun");
            Singleton<SfxManager>.Instance.StopSfx("SfxRun");
        }

        public void CalculateAppleBar()
        {
            // Does nothing while the score board is hidden, for example when paused or on the
            // finish panel. The collected animation is a short pulse: "AppleCollected" is set true
            // here and reset to false 0.1 s later.
            if (ScoreBoard.gameObject.activeSelf)
            {
                if (AppleCounterAnimator.enabled)
                {
                    AppleCounterAnimator.SetBool("AppleCollected", true);
                    Invoke("StopAppleCollectedAnimation", 0.1f);
                }

                var counter = PlayerProfile.Instance.CalculateAppleCounter();
                AppleBarCounter.text = counter;
                var barProgress = PlayerProfile.Instance.CalculateAppleProgress();
                AppleBarProgress.fillAmount = barProgress;

                // Only exact equality with the target stops the animator and swaps the background
                // sprite; a count above the target doesn't match.
                if (PlayerProfile.Instance.CurrentChapter().CollectedApples ==
                    PlayerProfile.Instance.CurrentChapter().NeededApplesToGetStars)
                {
                    StartCoroutine(StopAppleCounterAnimation());
                    AppleBg.sprite = GuiObjects[5];
                }
            }
        }

        private void StopAppleCollectedAnimation()
        {
            CancelInvoke("StopAppleCollectedAnimation");

            // The coroutine may have disabled the animator during the 0.1 s delay, and then the
            // bool is left as it is.
            if (AppleCounterAnimator.isActiveAndEnabled)
            {
                AppleCounterAnimator.SetBool("AppleCollected", false);
            }
        }

        private IEnumerator StopAppleCounterAnimation()
        {
            if (AppleCounterAnimator != null)
            {
                // The loop runs only while the clip on layer 0 is "AppleIdle". Its body disables
                // the animator, so isActiveAndEnabled turns false and the loop ends after one
                // frame. If another clip is playing when the coroutine starts, the body never runs
                // and the animator stays enabled.
                while (AppleCounterAnimator.GetCurrentAnimatorClipInfo(0)[0].clip.name == "AppleIdle"
                       && AppleCounterAnimator.isActiveAndEnabled)
                {
                    AppleCounterAnimator.enabled = false;
                    yield return null;
                }
            }
        }

        /// <summary>
        /// Seconds counted since InitializeScoreBoard. It grows only on ticks while the score board
        /// is visible, so time spent paused or on a panel isn't counted.
        /// </summary>
        private int elapsed;
        public float TimerCounterNormalizedTime;
        private void CalculateTimerBar()
        {
            if (ScoreBoard.gameObject.activeSelf)
            {
                // For example, with 90 seconds needed and elapsed at 5, the remaining span is
                // 00:01:25.
                int timeToElapse = PlayerProfile.Instance.CurrentChapter().NeededElapsedTimeToGetStars;
                var remainTime = System.TimeSpan.FromSeconds(timeToElapse) - System.TimeSpan.FromSeconds(elapsed);
                // The format gives "00:01:25", and Substring(3) drops the hours, leaving "01:25".
                // Spans of an hour or more therefore lose their hour part.
                var formattedTime = $"{remainTime:hh\\:mm\\:ss}".Substring(3);
                TimerBarCounter.text = formattedTime;
                // Fills from 0 toward 1 as time passes. In the example, 5 of 90 seconds fills
                // about 0.056 of the bar.
                TimerBarProgress.fillAmount = (float)elapsed / timeToElapse;

                // Matches a remainder of exactly ten seconds, which in the example is the tick
                // where elapsed is 80. The countdown animation and its sound start only once, and
                // only while the timer animator is enabled.
                if (remainTime == new System.TimeSpan(0,0,10) && TimerCounterAnimator.enabled)
                {
                    TimerCounterAnimator.SetBool("StartCountDown", true);
                    Singleton<SfxManager>.Instance.PlaySfxAtTime("SfxCountDown", 3.5f);
                }

                // At zero remaining (elapsed 90 in the example), the repeating call stops, so
                // elapsed ends at 91 after the increment below, and the timer background takes the
                // sprite at index 56.
                if (remainTime == System.TimeSpan.Zero)
                {
                    CancelInvoke("CalculateTimerBar");
                    TimerBg.sprite = GuiObjects[56];
                }

                elapsed++;
            }
        }

        public void ShowHideEntryPoint(bool show)
        {
            // MainMenu is toggled along with EntryPoint, so showing the entry point always opens
            // on the main menu and starts its "Start" animation.
            SetActiveSafe(MainMenu, show);
            SetActiveSafe(EntryPoint, show);

            if (show) MainMenuAnimator.SetBool("Start", true);
        }

        public void ShowHideInGame(bool show)
        {
            // The buttons are switched before their InGame parent. Hiding InGame alone would leave
            // the children's own active flags unchanged for the next show.
            ShowHideInGameButtons(show);
            SetActiveSafe(InGame, show);
        }

        private void ShowHideEntryPointPanels(Transform shown = null)
        {
            // Hides all four entry panels and then shows only the one given. Passing null instead
            // hides the whole EntryPoint, as PlayChapter does when a chapter starts.
            SetActiveSafe(MainMenu, false);
            SetActiveSafe(Stages, false);
            SetActiveSafe(Settings, false);
            SetActiveSafe(Credits, false);

            if (shown != null)
                SetActiveSafe(shown, true);
            else
                SetActiveSafe(EntryPoint, false);
        }

        public void ShowHideInGameButtons(bool show)
        {
            // The score board, pause and volume buttons always follow show.
            SetActiveSafe(ScoreBoard, show);
            SetActiveSafe(Pause, show);
            SetActiveSafe(Volume, show);

            // Jump and Touchpad are untouched with the arrows controller. Otherwise Jump follows
            // show, and Touchpad follows it only when the touchpad controller is chosen.
            if (!PlayerProfile.Instance.PlayerControllerIsArrows)
            {
                SetActiveSafe(Jump, show);
                if (PlayerProfile.Instance.PlayerControllerIsTouchpad)
                {
                    SetActiveSafe(Touchpad, show);
                }
            }
        }

        public void ShowHideInGamePanels(bool show)
        {
            SetActiveSafe(PauseMenu, show);
            SetActiveSafe(GameOver, show);
            SetActiveSafe(FinishPanel, show);

            // The confirmation dialog is only ever hidden here, never shown.
            if (AreYouSurePanel.gameObject.activeSelf) SetActiveSafe(AreYouSurePanel, false);
        }

        private void Paused()
        {
            // Hiding the score board also freezes the timer, because CalculateTimerBar skips its
            // tick while the board is inactive.
            ShowHideInGameButtons(false);
            SetActiveSafe(PauseMenu, true);
            Singleton<GameManager>.Instance.Pause();
        }

        private void Unpaused(bool muted = false)
        {
            // muted is passed on to GameManager.Resume. The Resume button passes false, while
            // DialogResultOk passes true.
            ShowHideInGameButtons(true);
            SetActiveSafe(PauseMenu, false);
            Singleton<GameManager>.Instance.Resume(muted);
        }

        private void BackToMainMenu()
        {
            // Shows only the main menu and plays its "Stop" state directly, instead of going
            // through the "Start" bool that ShowHideEntryPoint sets.
            ShowHideEntryPointPanels(MainMenu);
            MainMenuAnimator.Play("Stop");
        }

        private void ShowStages()
        {
            // Scrolls the picker by a quarter per unlocked stage. For example, index 2 gives 0.5
            // and index 4 reaches 1, the right end.
            StagesScrollRect.horizontalNormalizedPosition = 0.25f * PlayerProfile.Instance.LastUnlockedStageIndex;
            ShowHideEntryPointPanels(Stages);
            // The picker is built only on the first visit after returning to the entry point,
            // because _stagesLoaded stays true until SwitchView clears it.
            if (!_stagesLoaded)
            {
                LoadStagesFromProfile();
            }
        }

        private void PlayStage(int stageIndex, Transform animationPanel)
        {
            Singleton<GameManager>.Instance.PlayStage(stageIndex, animationPanel);
        }

        private void PlayChapter(int stageIndex, int chapterIndex, string chapterName)
        {
            // Hides every entry panel and the EntryPoint itself before GameManager loads the
            // chapter.
            ShowHideEntryPointPanels();
            Singleton<GameManager>.Instance.PlayChapter(stageIndex, chapterIndex, chapterName);
        }

        private void LoadStagesFromProfile()
        {
            // Expects the hierarchy Stages/Content/Stage{Id}/Chapter{Id}, with 1-based stage and
            // chapter Ids.
            var content = Stages.Find("Content");

            foreach (var stage in PlayerProfile.Instance.Stages)
            {
                int gainedStarsByStage = 0;
                // Converts the 1-based Id to a 0-based index; for example, stage Id 3 gives 2.
                int currentStage = stage.Id - 1;
                var stageNo = $"Stage{stage.Id}";
                var stageNode = content.Find(stageNo);

                if (stage.Available)
                {
                    var animationPanel = stageNode.Find("AnimationPanel");
                    if (animationPanel)
                    {
                        if (stage.Unlocked)
                        {
                            // An unlocked stage hides its lock overlay. A locked stage shows it,
                            // with the player's total stars over the stage's threshold.
                            SetActiveSafe(animationPanel, false);
                        }
                        else
                        {
                            // Stages[currentStage - 1] is the previous stage's entry. For example,
                            // stage Id 3 reads index 1, which is stage 2's
                            // NeededStarsToGetActivateNextStage.
                            animationPanel.Find("LockPanel").Find("StarBox").Find("Text")
                                .GetComponent<Text>().text =
                                $"{PlayerProfile.Instance.TotalEarnedStars} / {PlayerProfile.Instance.Stages[currentStage - 1].NeededStarsToGetActivateNextStage}";

                            SetActiveSafe(animationPanel, true);
                        }
                    }

                    if (stage.Active)
                    {
                        // Chapters are laid out only for active stages. Each chapter's BestStars
                        // is added to gainedStarsByStage through the ref parameter.
                        foreach (Chapter chapter in stage.Chapters)
                        {
                            LoadChapterByStage(chapter, stageNode, ref gainedStarsByStage);
                        }
                    }
                }
            }

            _stagesLoaded = true;
        }

        private void LoadChapterByStage(Chapter chapter, Transform stageTransform, ref int gainedStars)
        {
            // Every chapter node is first made visible. Then one of three cases applies: an
            // unavailable chapter keeps its node but hides its stars and number; an available but
            // inactive chapter hides its node; an active chapter gets a click handler and, once
            // finished, its stars.
            var chapterNo = $"Chapter{chapter.Id}";
            var chapterNode = stageTransform.Find(chapterNo);
            var starBox = chapterNode.Find("StarBox");
            var circle = chapterNode.Find("Circle");
            var chapterIndexText = circle.Find("ChapterId");

            SetActiveSafe(chapterNode, true);

            if (chapter.Available)
            {
                string sceneName = chapter.Name;
                chapterIndexText.GetComponent<Text>().text = $"{chapter.Id}";

                if (chapter.Active)
                {
                    // Turns 1-based values into the 0-based indexes that PlayChapter passes on.
                    // For example, NextChapterIndex 3 gives chapter index 2.
                    int currentStage = chapter.Stage - 1;
                    int currentChapter = chapter.NextChapterIndex - 1;

                    // A NextChapterIndex of 0 would give -1 and is mapped to index 4.
                    // ShowFinishPanel treats the same 0 as the point where play moves to the next
                    // stage.
                    if (currentChapter == -1) currentChapter = 4;

                    // sceneName, currentStage and currentChapter are locals captured per chapter,
                    // so each circle's listener starts its own chapter. The stages are reloaded on
                    // each visit, so the earlier listener is removed first.
                    RemoveListeners(circle);
                    AddListener(circle, () => PlayChapter(currentStage, currentChapter, sceneName));
                    if (chapter.Finished)
                    {
                        // A finished chapter gets the sprite at index 5 on its circle, and Star1
                        // through StarN are activated. For example, BestStars 2 shows Star1 and
                        // Star2 and adds 2 to the running total.
                        circle.GetComponent<Image>().sprite = GuiObjects[5];
                        if (chapter.BestStars > 0)
                        {
                            for (int i = 1; i <= chapter.BestStars; i++)
                            {
                                var starNo = $"Star{i}";
                                var starNode = starBox.Find(starNo);
                                SetActiveSafe(starNode, true);
                            }


                            gainedStars += chapter.BestStars;
                        }
                    }
                }
                else
                {
                    SetActiveSafe(chapterNode, false);
                }
            }
            else
            {
                SetActiveSafe(starBox, false);
                SetActiveSafe(chapterIndexText, false);
                // The circle of an unavailable chapter takes the sprite at index 42, with its
                // stars and number hidden.
                circle.GetComponent<Image>().sprite = GuiObjects[42];
            }
        }

        private void ShowSettings()
        {
            ShowHideEntryPointPanels(Settings);
            // Only the off state is applied here. When the volume is on, the controller keeps
            // whatever sprite it already shows.
            if (!PlayerProfile.Instance.VolumeOn)
            {
                VolumeControllerImage.sprite = GuiObjects[44];
            }
        }

        private void ChangeVolumeController()
        {
            Singleton<GameManager>.Instance.ChangeVolumeController();
        }

        public void VolumeOn()
        {
            // The settings panel being active decides which image is updated: the settings
            // controller or the in-game Volume icon. The sprite pair is 43/26 for on and 44/27 for
            // off.
            if (Settings.gameObject.activeSelf)
                VolumeControllerImage.sprite = GuiObjects[43];
            else
                VolumeImage.sprite = GuiObjects[26];
        }

        public void VolumeOff()
        {
            if (Settings.gameObject.activeSelf)
                VolumeControllerImage.sprite = GuiObjects[44];
            else
                VolumeImage.sprite = GuiObjects[27];
        }

        private void ShowCredits()
        {
            ShowHideEntryPointPanels(Credits);
        }

        public void ShowFinishPanel(Chapter currentChapter)
        {
            // Stops the timer tick first, so elapsed and the bar freeze at their final values.
            CancelInvoke("CalculateTimerBar");
            ShowHideInGameButtons(false);

            var starPanel = FinishPanel.Find("StarPanel");
            var textPanel = FinishPanel.Find("TextPanel");

            // Always lays out three stars. For example, with Stars at 2, Star1 and Star2 get the
            // sprite at index 30 and Star3 gets the one at index 29.
            for (int i = 1; i <= 3; i++)
            {
                var starChapter = $"Star{i}";
                var star = starPanel.Find(starChapter);
                if (i <= currentChapter.Stars)
                {
                    star.GetComponent<Image>().sprite = GuiObjects[30];
                }
                else
                {
                    star.GetComponent<Image>().sprite = GuiObjects[29];
                }

                SetActiveSafe(star, true);
            }

            var totalApples = $"{currentChapter.CollectedApples}/{currentChapter.NeededApplesToGetStars}";

            // Only Minutes and Seconds are shown. For example, an ElapsedTime of 75 shows "01:15",
            // and hours are dropped. The needed time appears in parentheses beside it.
            var timeSpentAsSpan = System.TimeSpan.FromSeconds(currentChapter.ElapsedTime);
            var neededTimeToFinishAsSpan = System.TimeSpan.FromSeconds(currentChapter.NeededElapsedTimeToGetStars);
            var timeSpent = $"{timeSpentAsSpan.Minutes:00}:{timeSpentAsSpan.Seconds:00}";
            var timeNeeded = $"({neededTimeToFinishAsSpan.Minutes:00}:{neededTimeToFinishAsSpan.Seconds:00})";

            textPanel.Find("TxtApples").gameObject.GetComponent<Text>().text = totalApples;
            textPanel.Find("TxtElapsedTime").gameObject.GetComponent<Text>().text = timeSpent;
            textPanel.Find("TxtElapsedTimeDesc").gameObject.GetComponent<Text>().text = timeNeeded;

            // The listeners are cleared first because the FinishPanel getter and earlier finishes
            // have already wired Next. When NextChapterIndex is 0, Next works only if the next
            // stage is unlocked. Otherwise it is left with no handler and the sprite at index 6.
            if (currentChapter.NextChapterIndex == 0)
            {
                RemoveListeners(Next);
                var profile = PlayerProfile.Instance;
                if (profile.NextStage().Unlocked)
                {
                    AddListener(Next, PlayNextChapter);
                    NextImage.sprite = GuiObjects[5];
                }
                else
                {
                    NextImage.sprite = GuiObjects[6];
                }
            }
            else
            {
                RemoveListeners(Next);
                AddListener(Next, PlayNextChapter);
                NextImage.sprite = GuiObjects[5];
            }

            SetActiveSafe(FinishPanel, true);
        }

        public void ShowGameOverPanel()
        {
            // The revive offer is hidden as the game-over panel opens.
            ShowHideInGameButtons(false);
            SetActiveSafe(Revive, false);
            SetActiveSafe(GameOver, true);
        }

        public void ShowRevive()
        {
            // Opens a three-second window. Unless ReviveChapter cancels it, PlayerDied then
            // reports the death to GameManager.
            Invoke("PlayerDied", 3f);
            ShowHideInGameButtons(false);
            SetActiveSafe(Revive, true);
        }

        private void ReviveChapter()
        {
            // Cancelling first means the pending PlayerDied call never fires once the player
            // chooses to revive.
            CancelInvoke("PlayerDied");
            SetActiveSafe(Revive, false);
            Singleton<MonetizationManager>.Instance.ShowRewardedVideoAd();
        }

        private void PlayerDied()
        {
            Singleton<GameManager>.Instance.PlayerDied();
        }

        private void PlayNextChapter()
        {
            // Clears the finish, pause and game-over panels before GameManager moves on.
            ShowHideInGamePanels(false);
            Singleton<GameManager>.Instance.PlayNextChapter();
        }

        private void RestartChapter()
        {
            // The pause state is read before ShowHideInGamePanels hides the pause menu, because
            // afterwards it would always read false. When paused, the restart asks for
            // confirmation; otherwise it goes straight to GameManager.
            var pauseIsActive = PauseMenu.gameObject.activeSelf;
            ShowHideInGamePanels(false);
            if (pauseIsActive)
            {
                ShowHideAreYouSurePanel(true, true);
            }
            else
            {
                Singleton<GameManager>.Instance.RestartChapter();
            }
        }

        private void LoadMainMenu()
        {
            // Uses the same pre-hide check as RestartChapter, with the exit-to-menu wording in the
            // dialog.
            var pauseIsActive = PauseMenu.gameObject.activeSelf;
            ShowHideInGamePanels(false);

            if (pauseIsActive)
            {
                ShowHideAreYouSurePanel(true, false);
            }
            else
            {
                Singleton<GameManager>.Instance.LoadMainMenu();
            }
        }

        private void ShowHideAreYouSurePanel(bool show, bool restart = false)
        {
            if (show)
            {
                // The choice is stored on GameManager so DialogResultOk can tell whether OK means
                // restart or exit.
                Singleton<GameManager>.Instance.RestartCallback = restart;

                var dialogText = "Are you sure that you want to exit to the main menu?";
                if (restart)
                {
                    dialogText = "Are you sure that you want to restart the chapter?";
                }

                AreYouSurePanelDialogText.text = dialogText;
            }


            // The dialog replaces the pause menu. Hiding the dialog brings the pause menu back,
            // and the game stays paused throughout.
            SetActiveSafe(PauseMenu, !show);
            SetActiveSafe(AreYouSurePanel, show);
        }

        private void DialogResultOk()
        {
            // Unpaused hides the pause menu first, so the RestartChapter or LoadMainMenu call
            // below finds it inactive and acts at once instead of reopening this dialog.
            Unpaused(true);
            if (Singleton<GameManager>.Instance.RestartCallback)
            {
                RestartChapter();
            }
            else
            {
                LoadMainMenu();
            }
        }

        private void DialogResultCancel()
        {
            // Returns to the pause menu without changing the stored RestartCallback.
            ShowHideAreYouSurePanel(false);
        }


        public void RemoveAds()
        {
            // The button is made non-interactable before the purchase starts, so repeated taps
            // can't start more purchases. Nothing in this method turns it back on.
            RemoveAdsButton.interactable = false;
            Singleton<MonetizationManager>.Instance.BuyProduct();
        }

        public void ShowHideRemoveAdsButton(bool status)
        {
            // After toggling the button, the entry screen is reset to show only the main menu.
            SetActiveSafe(RemoveAdsTransform, status);
            ShowHideEntryPointPanels(MainMenu);
        }

        public void OpenFacebookURL()
        {
            // Each social icon's getter wires one of these handlers, which open an external page
            // through Application.OpenURL.
            Application.OpenURL("https://www.facebook.com/examplestudio");
        }

        public void OpenInstagramURL()
        {
            Application.OpenURL("https://www.instagram.com/example_studio");
        }

        public void OpenTwitterURL()
        {
            Application.OpenURL("https://twitter.com/examplestudio");
        }

        public void OpenYoutubeURL()
        {
            Application.OpenURL("https://www.youtube.com/watch?v=VIDEO_ID");
        }

        public void OpenMelviNorURL()
        {
            Application.OpenURL("http://www.examplestudio.example");
        }
    }
}
