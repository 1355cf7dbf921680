using MelviNor.NinjaWorm.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MelviNor.NinjaWorm.Core
{
    /// <summary>
    /// The hub that the screens and the level scripts call: the run's state, scene loads, pause,
    /// volume, death, revive and finish.
    /// </summary>
    public class GameManager : Singleton<GameManager>
    {
        public const string ENTRY_SCENE = "Main";

        private Movement _movement;
        private bool _running;

        public event PlayerRevivedEventHandler PlayerRevived;

        public bool IsOnline { get => Application.internetReachability != NetworkReachability.NotReachable; }
        public float ElapsedTime { get; set; }
        public bool Paused { get; private set; }
        public bool PlayerIsDead { get; private set; }
        public bool RestartCallback { get; set; }
        public Checkpoint ActiveCheckpoint { get; private set; }

        public Movement Movement
        {
            get
            {
                if (_movement == null) _movement = FindObjectOfType<Movement>();
                return _movement;
            }
        }

        /// <summary>
        /// Only the kept instance loads the profile, before any Start writes to it; a duplicate
        /// from a reloaded entry scene is destroyed by the base class.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (Instance == this) PlayerProfile.Instance.Initialize();
        }

        private void Start()
        {
            ApplyVolume();
            CanvasManager.Instance.SwitchView("EntryPoint");
        }

        private void FixedUpdate()
        {
            if (_running && !PlayerIsDead && !Paused) ElapsedTime += Time.fixedDeltaTime;
        }

        public void PlayChapter(int stageIndex, int chapterIndex, string chapterName)
        {
            PlayerProfile.Instance.PlayChapter(stageIndex, chapterIndex);
            StartChapter(chapterName);
        }

        public void PlayNextChapter()
        {
            StartChapter(PlayerProfile.Instance.PlayNextChapter());
        }

        public void RestartChapter()
        {
            StartChapter(PlayerProfile.Instance.CurrentChapter().Name);
        }

        private void StartChapter(string chapterName)
        {
            Resume(false);
            PlayerIsDead = false;
            ActiveCheckpoint = null;
            ElapsedTime = 0f;
            _running = true;
            PlayerProfile.Instance.ResetToDefaultsCurrentChapter();

            SceneManager.LoadScene(chapterName);
            CanvasManager.Instance.SwitchView("InGame");
            // CanvasManager stops the run sound a second after the score board starts.
            SfxManager.Instance.PlaySfx("SfxRun", true, true, 0f);
        }

        public void LoadMainMenu()
        {
            Resume(false);
            _running = false;
            SceneManager.LoadScene(ENTRY_SCENE);
            CanvasManager.Instance.SwitchView("EntryPoint");
        }

        public void Pause()
        {
            Paused = true;
            Time.timeScale = 0f;
            AudioListener.pause = true;
        }

        public void Resume(bool muted)
        {
            Paused = false;
            Time.timeScale = 1f;
            AudioListener.pause = muted;
        }

        public void ChangeVolumeController()
        {
            PlayerProfile.Instance.VolumeOn = !PlayerProfile.Instance.VolumeOn;
            PlayerProfile.Instance.Save();
            ApplyVolume();

            if (PlayerProfile.Instance.VolumeOn)
                CanvasManager.Instance.VolumeOn();
            else
                CanvasManager.Instance.VolumeOff();
        }

        private void ApplyVolume()
        {
            AudioListener.volume = PlayerProfile.Instance.VolumeOn ? 1f : 0f;
        }

        public void ChangePlayerComponentsBehaviour(bool dead)
        {
            PlayerIsDead = dead;
            StopPlayer(dead);
            Movement.GetComponent<Rigidbody2D>().isKinematic = dead;
        }

        private void StopPlayer(bool stop)
        {
            Movement.SetEnabled(!stop);
            Movement.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
        }

        /// <summary>
        /// A finish checkpoint ends the run. The panel is given a clone of the chapter, because
        /// FinishChapter clears the run values that it shows.
        /// </summary>
        public void CheckpointPassed(Checkpoint checkpoint)
        {
            ActiveCheckpoint = checkpoint;

            if (checkpoint.IsFinish)
            {
                _running = false;
                StopPlayer(true);

                PlayerProfile.Instance.CalculateStars(ElapsedTime);
                Chapter finishedChapter = PlayerProfile.Instance.CurrentChapter().Clone();
                PlayerProfile.Instance.FinishChapter();

                if (checkpoint.IsLastChapter)
                {
                    CanvasManager.Instance.ShowHideInGameButtons(false);
                    CanvasManager.Instance.SetActiveSafe(CanvasManager.Instance.GameFinish, true);
                }
                else
                {
                    CanvasManager.Instance.ShowFinishPanel(finishedChapter);
                }
            }
        }

        public void GoToCheckpoint()
        {
            Transform player = Movement.transform;
            player.position = ActiveCheckpoint.transform.Find("Spawn").position;
            player.rotation = Quaternion.identity;
            ChangePlayerComponentsBehaviour(false);
            CanvasManager.Instance.ShowHideInGameButtons(true);

            PlayerRevived?.Invoke();
        }

        /// <summary>
        /// Every third game over shows an interstitial ad; its completion sets AdsIndicator back
        /// to 0.
        /// </summary>
        public void PlayerDied()
        {
            CanvasManager.Instance.ShowGameOverPanel();

            PlayerProfile.Instance.AdsIndicator += 1;
            PlayerProfile.Instance.Save();

            if (PlayerProfile.Instance.AdsIndicator >= 3) MonetizationManager.Instance.ShowInterstitialAd();
        }

        public void PlayStage(int stageIndex, Transform animationPanel)
        {
            PlayerProfile.Instance.UnlockStage(stageIndex);
            CanvasManager.Instance.SetActiveSafe(animationPanel, false);
        }
    }
}
