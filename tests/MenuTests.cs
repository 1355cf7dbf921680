/*
 * Drives the entry scene through game starts and clicks, then checks which panels show, what the
 * stored profile holds and how the store and ads come up. Setup that startup reads, such as an
 * empty PlayerPrefs, a store receipt or the network state, has to be in place before StartGame.
 * Later clicks and host steps are made against that started game. Stored parses the JSON kept
 * under "PlayerProfile", so each test can compare what was saved with the live Profile.
 * AssertOnlyPanel is the shared check that exactly one of the four entry panels is visible.
 */
using MelviNor.NinjaWorm.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace MelviNor.NinjaWorm.Tests
{
    /// <summary>
    /// The entry scene's jobs: game start, main menu, stage list, playing a chapter, volume,
    /// remove ads and the social links.
    /// </summary>
    public class MenuTests : Game
    {
        /// <summary>
        /// Store product id: the receipt test adds it before startup, and the declined-purchase
        /// message is expected to name it.
        /// </summary>
        private const string Premium = "com.melvinor.ninjawormrunn.getpremium";
        private const string RemoveAds = "EntryPoint/MainMenu/RemoveAds";
        /// <summary>
        /// Path prefix of the stage list; each stage sits under it as Stage{n}, with chapters
        /// numbered across the whole game, so Stage2 holds Chapter6 to Chapter10.
        /// </summary>
        private const string Content = "EntryPoint/Stages/Content/";
        private static readonly string[] Panels = { "MainMenu", "Stages", "Settings", "Credits" };

        private static MonetizationManager Money => MonetizationManager.Instance;

        /// <summary>
        /// The profile as stored under "PlayerProfile".
        /// </summary>
        private static PlayerProfile Stored => JsonUtility.FromJson<PlayerProfile>(PlayerPrefs.GetString("PlayerProfile"));

        /// <summary>
        /// Expects the named panel visible and the other three hidden; a name outside Panels would
        /// expect all four hidden.
        /// </summary>
        private static void AssertOnlyPanel(string shown)
        {
            foreach (string panel in Panels) Assert.Equal(panel == shown, Shown("EntryPoint/" + panel));
        }

        [Fact]
        public void FirstRunStoresTheDefaultsShowsTheMainMenuAndStartsTheStoreAndAds()
        {
            // Startup must find no stored profile so that it takes the first-run path that writes
            // the defaults.
            Assert.False(PlayerPrefs.HasKey("PlayerProfile"));

            StartGame();

            Assert.Equal(5, Stored.stages.Count);
            Assert.True(Stored.volumeOn);
            // The stored string equals the live profile's serialization, so the defaults were
            // saved during startup and not only held in memory.
            Assert.Equal(JsonUtility.ToJson(Profile), PlayerPrefs.GetString("PlayerProfile"));
            AssertOnlyPanel("MainMenu");
            Assert.False(Shown("InGame"));
            // With reachability at its default the store and ads both start, and with no receipt
            // the remove-ads button stays visible.
            Assert.True(Money.IsStoreInitialized);
            Assert.True(Money.IsUnityAdsInitialized);
            Assert.False(Profile.HasPremium);
            Assert.True(Shown(RemoveAds));
        }

        [Fact]
        public void LaterRunReadsTheStoredProfileBack()
        {
            StartGame();
            Profile.TotalEarnedStars = 7;
            Profile.Save();
            string stored = PlayerPrefs.GetString("PlayerProfile");
            // Resetting the host and then putting back only the saved string leaves the stored
            // JSON as the one thing that carries into the second start.
            Host.Reset();
            PlayerPrefs.SetString("PlayerProfile", stored);

            StartGame();

            // The 7 can only come from the stored JSON, because the live profile was reset in
            // between.
            Assert.Equal(7, Profile.TotalEarnedStars);
            Assert.Equal(5, Profile.Stages.Count);
            AssertOnlyPanel("MainMenu");
        }

        [Fact]
        public void EachMainMenuButtonShowsItsPanelAloneAndBackShowsTheMainMenu()
        {
            StartGame();

            foreach (string panel in new[] { "Stages", "Settings", "Credits" })
            {
                // The Stages panel is opened by the Play button, while Settings and Credits share
                // their panel's name.
                Click("EntryPoint/MainMenu/Buttons/" + (panel == "Stages" ? "Play" : panel));
                AssertOnlyPanel(panel);
                Click($"EntryPoint/{panel}/Back");
                AssertOnlyPanel("MainMenu");
            }
        }

        [Fact]
        public void StageListShowsChapterIdsLocksStarsFinishedSpriteAndScroll()
        {
            StartGame();
            // Before the list is built: chapters 1 and 2 are finished with best stars 3 and 1,
            // chapter 3 is active but unfinished, chapters 4 and 5 are inactive, 4 stars are
            // earned in all and stage 2 is unlocked.
            var chapters = Profile.Stages[0].Chapters;
            chapters[0].Finished = true;
            chapters[0].BestStars = 3;
            chapters[1].Active = true;
            chapters[1].Finished = true;
            chapters[1].BestStars = 1;
            chapters[2].Active = true;
            Profile.TotalEarnedStars = 4;
            Profile.UnlockStage(1);
            Profile.LastUnlockedStageIndex = 1;

            Click(Play);

            // 0.25 is the scroll position expected with LastUnlockedStageIndex set to 1.
            Assert.Equal(0.25f, Canvas.StagesScrollRect.horizontalNormalizedPosition);
            for (int id = 1; id <= 5; id++)
            {
                string chapter = Content + $"Stage1/Chapter{id}";
                // Only the active chapters 1 to 3 are shown, so the id text is read only for them;
                // finished chapters 1 and 2 expect sprite 5 and the rest -1.
                Assert.Equal(id <= 3, Shown(chapter));
                if (id <= 3) Assert.Equal(id.ToString(), TextOf(chapter + "/Circle/ChapterId"));
                Assert.Equal(id <= 2 ? 5 : -1, SpriteOf(chapter + "/Circle"));
                // Stars shown equal the chapter's BestStars: Star1 to Star3 for chapter 1, Star1
                // alone for chapter 2 and none for the others.
                int best = id == 1 ? 3 : id == 2 ? 1 : 0;
                for (int star = 1; star <= 3; star++) Assert.Equal(star <= best, Shown($"{chapter}/StarBox/Star{star}"));
            }

            // Stage 1 is open from the start and stage 2 through UnlockStage(1), so neither shows
            // a lock panel.
            Assert.False(Shown(Content + "Stage1/AnimationPanel"));
            Assert.False(Shown(Content + "Stage2/AnimationPanel"));
            // Stars needed for stages 3 to 5; each lock panel sets the 4 earned stars against its
            // number, so Stage3 reads 4 / 23.
            int[] needed = { 23, 37, 52 };
            for (int stage = 3; stage <= 5; stage++)
            {
                string panel = Content + $"Stage{stage}/AnimationPanel";
                Assert.True(Shown(panel));
                Assert.Equal($"4 / {needed[stage - 3]}", TextOf(panel + "/LockPanel/StarBox/Text"));
            }
        }

        [Fact]
        public void StageListAfterFullAccessOpensEveryStageAndChapter()
        {
            StartGame();
            // Full access is given before Play builds the list, so every stage loses its lock
            // panel and all 25 chapters show.
            Profile.LoadFullAccess();

            Click(Play);

            Assert.Equal(5, Profile.Stages.Count);

            for (int stage = 1; stage <= 5; stage++)
            {
                Assert.False(Shown(Content + $"Stage{stage}/AnimationPanel"));
                // Ids run from stage * 5 - 4 to stage * 5, for example 6 to 10 for stage 2.
                for (int id = stage * 5 - 4; id <= stage * 5; id++)
                {
                    string chapter = Content + $"Stage{stage}/Chapter{id}";
                    Assert.True(Shown(chapter));
                    Assert.Equal(id.ToString(), TextOf(chapter + "/Circle/ChapterId"));
                }
            }
        }

        [Fact]
        public void ClickingAChapterSavesItLoadsItsSceneAndStartsTheScoreBoard()
        {
            StartGame();
            // Non-zero indices are set first, so the zeros checked after the click can only come
            // from clicking Chapter1.
            Profile.CurrentStageIndex = 2;
            Profile.CurrentChapterIndex = 3;
            Click(Play);
            // Taken in the menu; the same reference is expected to be playing after the chapter
            // loads.
            AudioSource run = Find<AudioSource>("SfxRun");

            Click(Chapter1);
            // One step lets the scene load finish before the scene name and score board are
            // checked.
            Host.Step();

            Assert.Equal(0, Profile.CurrentStageIndex);
            Assert.Equal(0, Profile.CurrentChapterIndex);
            // The lowercase stored fields show the click saved the chapter, not just set it in
            // memory.
            Assert.Equal(0, Stored.currentStageIndex);
            Assert.Equal(0, Stored.currentChapterIndex);
            Assert.Equal("Chapter1", SceneManager.GetActiveScene().name);
            Assert.True(Shown("InGame/ScoreBoard"));
            Assert.False(Shown("EntryPoint"));
            Assert.Equal("1", TextOf("InGame/ScoreBoard/Star/Chapter"));
            // Chapter 1 expects 13 apples and a 15 s timer.
            Assert.Equal("0/13", TextOf("InGame/ScoreBoard/Apple/AppleBar/Counter"));
            Assert.Equal("00:15", TextOf("InGame/ScoreBoard/Timer/TimerBar/Counter"));
            Assert.True(run.isPlaying);

            // The timer and run sound hold for 45 more steps; 5 steps later the sound has stopped
            // and the counter shows 00:14.
            Host.Step(45);
            Assert.True(run.isPlaying);
            Assert.Equal("00:15", TextOf("InGame/ScoreBoard/Timer/TimerBar/Counter"));

            Host.Step(5);
            Assert.False(run.isPlaying);
            Assert.Equal("00:14", TextOf("InGame/ScoreBoard/Timer/TimerBar/Counter"));

            // Back in the main menu, the reloaded stage list starts the chapter once a click.
            Click("InGame/Pause");
            Click("InGame/PauseMenu/Buttons/MainMenu");
            Click("AreYouSurePanel/Buttons/OK");
            Host.Step();
            Click(Play);
            // The handler is attached only around this click, so loads from the earlier return to
            // the menu are not counted.
            int loads = 0;
            UnityAction<Scene, LoadSceneMode> count = (scene, mode) => loads++;
            SceneManager.sceneLoaded += count;
            Click(Chapter1);
            SceneManager.sceneLoaded -= count;
            Assert.Equal(1, loads);
        }

        [Fact]
        public void VolumeFlipsIsSavedAndChangesTheIconInSettingsAndInGame()
        {
            const string settings = "EntryPoint/Settings/Buttons/VolumeController";
            const string inGame = "InGame/Volume";
            StartGame();
            Click("EntryPoint/MainMenu/Buttons/Settings");

            // The first click turns the volume off in the profile, in storage and on
            // AudioListener, with sprite 44; the second click restores sprite 43.
            Click(settings);
            Assert.False(Profile.VolumeOn);
            Assert.False(Stored.volumeOn);
            Assert.Equal(0f, AudioListener.volume);
            Assert.Equal(44, SpriteOf(settings));
            Click(settings);
            Assert.True(Stored.volumeOn);
            Assert.Equal(43, SpriteOf(settings));

            Click("EntryPoint/Settings/Back");
            Click(Play);
            Click(Chapter1);
            Host.Step();
            // The in-game button flips the same saved setting; its icon sits on a child Image with
            // its own sprites, 27 off and 26 on.
            Click(inGame);
            Assert.False(Stored.volumeOn);
            Assert.Equal(27, SpriteOf(inGame + "/Image"));
            Click(inGame);
            Assert.True(Stored.volumeOn);
            Assert.Equal(1f, AudioListener.volume);
            Assert.Equal(26, SpriteOf(inGame + "/Image"));
        }

        [Fact]
        public void RemoveAdsDisablesTheButtonAndPrintsTheDeclinedPurchase()
        {
            StartGame();

            // Printed captures the click's output, where the failed purchase is reported.
            string printed = Printed(() => Click(RemoveAds));

            // The button is disabled after the attempt even though the purchase fails and premium
            // stays off.
            Assert.False(Node(RemoveAds).GetComponent<Button>().interactable);
            Assert.Contains("OnPurchaseFailed.PaymentDeclined for: " + Premium, printed);
            Assert.False(Profile.HasPremium);
        }

        [Fact]
        public void ReceiptGivesPremiumHidesRemoveAdsAndStartsNoAds()
        {
            // The receipt must exist before StartGame so that the startup store check finds it.
            UnityPurchasing.Receipts.Add(Premium);

            StartGame();

            Assert.True(Profile.HasPremium);
            Assert.False(Shown(RemoveAds));
            // With premium, the ads service is not started at all.
            Assert.False(Money.IsUnityAdsInitialized);
            AssertOnlyPanel("MainMenu");
        }

        [Fact]
        public void OfflineStartLeavesTheStoreAndAdsOffAndRemoveAdsAsBuilt()
        {
            // Set before startup: with no connection neither service starts, and remove-ads stays
            // as built in the scene.
            Application.internetReachability = NetworkReachability.NotReachable;

            StartGame();

            Assert.False(Money.IsStoreInitialized);
            Assert.False(Money.IsUnityAdsInitialized);
            Assert.True(Shown(RemoveAds));
        }

        [Fact]
        public void SocialLinksOpenTheirAddresses()
        {
            StartGame();
            Click("EntryPoint/MainMenu/Buttons/Credits");

            // Each social node under Credits paired with the address its click is expected to
            // open.
            var links = new[]
            {
                ("facebook", "https://www.facebook.com/examplestudio"),
                ("twitter", "https://twitter.com/examplestudio"),
                ("youtube", "https://www.youtube.com/watch?v=VIDEO_ID"),
                ("instagram", "https://www.instagram.com/example_studio"),
                ("vimeo", "http://www.examplestudio.example")
            };
            foreach (var (node, url) in links)
            {
                // Opening an address prints one line, compared after trimming.
                Assert.Equal("OpenURL: " + url, Printed(() => Click("EntryPoint/Credits/Social/" + node)).Trim());
            }
        }
    }
}
