/*
 * Plays chapter runs end to end through the Game test base: each test enters a chapter, advances
 * frames with Host.Step, drives input through Input and UI paths, then checks the active scene,
 * the worm, what is shown and the saved profile. The pause and finish checks share the
 * confirmation dialog path and the finish panel path. The timer checks imply 50 steps per second
 * of game time. The private helpers at the bottom place the worm at the finish and read star
 * sprites and image fill for the assertions.
 */
using System.Linq;
using MelviNor.NinjaWorm.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace MelviNor.NinjaWorm.Tests
{
    /// <summary>
    /// A run in a chapter: pause menu, finish, game finish, and the score board's timer and apple bars.
    /// </summary>
    public class RunTests : Game
    {
        /// <summary>
        /// Confirmation panel that both pause-menu Restart and MainMenu open before acting; Finish
        /// is the panel root that the star, text and button paths build on.
        /// </summary>
        private const string Dialog = "AreYouSurePanel";
        private const string Finish = "InGame/FinishPanel";

        [Fact]
        public void PauseStopsTheRunAndTheMenuAsksBeforeRestartOrLeaving()
        {
            PlayChapter1();
            // Set before any key input in each test here that steers the worm with arrow keys.
            Profile.PlayerController = 2;
            Hold(KeyCode.RightArrow, 10);

            Click("InGame/Pause");
            // Position taken after pausing; with timeScale at 0, ten held frames must leave x
            // exactly equal.
            float x = Worm.position.x;
            Hold(KeyCode.RightArrow, 10);
            Assert.True(Manager.Paused);
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(x, Worm.position.x);
            Assert.True(Shown("InGame/PauseMenu"));
            Assert.False(Shown("InGame/Pause"));

            Click("InGame/PauseMenu/Buttons/Resume");
            Hold(KeyCode.RightArrow, 10);
            Assert.False(Manager.Paused);
            Assert.False(Shown("InGame/PauseMenu"));
            // The 0.5 margin demands real movement after Resume, not a rounding difference.
            Assert.True(Worm.position.x > x + 0.5f);

            Click("InGame/Pause");
            // From the pause menu, Restart only swaps the menu for the dialog; Cancel must bring
            // the menu back without reloading.
            Click("InGame/PauseMenu/Buttons/Restart");
            Assert.True(Shown(Dialog));
            Assert.False(Shown("InGame/PauseMenu"));
            Assert.Equal("Are you sure that you want to restart the chapter?", TextOf(Dialog + "/Dialog/Text"));
            Click(Dialog + "/Buttons/Cancel");
            Assert.False(Shown(Dialog));
            Assert.True(Shown("InGame/PauseMenu"));

            // Unity's overloaded == reports a destroyed object as null, so a null oldWorm after
            // the extra step proves the scene reload replaced the worm.
            Transform oldWorm = Worm;
            Click("InGame/PauseMenu/Buttons/Restart");
            Click(Dialog + "/Buttons/OK");
            Host.Step();
            Assert.True(oldWorm == null);
            Assert.Equal("Chapter1", SceneManager.GetActiveScene().name);
            Assert.Equal(0f, Worm.position.x, 2);
            Assert.False(Manager.Paused);
            // A restart from pause must clear both the paused flag and the zero timeScale, or the
            // new run would start frozen.
            Assert.Equal(1f, Time.timeScale);
            Assert.True(Shown("InGame/Pause"));
            Assert.False(Shown(Dialog));

            Click("InGame/Pause");
            Click("InGame/PauseMenu/Buttons/MainMenu");
            Assert.Equal("Are you sure that you want to exit to the main menu?", TextOf(Dialog + "/Dialog/Text"));
            Click(Dialog + "/Buttons/OK");
            Host.Step();
            Assert.Equal(GameManager.ENTRY_SCENE, SceneManager.GetActiveScene().name);
            Assert.True(Shown("EntryPoint/MainMenu"));
            Assert.False(Shown("InGame"));
            Assert.False(Manager.Paused);
        }

        [Fact]
        public void RunningChapterOneToTheFinishCountsStarsOpensChapterTwoAndNextPlaysIt()
        {
            PlayChapter1();
            Profile.PlayerController = 2;
            // The key stays down across both step blocks instead of going through Hold, so the
            // jump at UpArrow happens while still running right.
            Input.SetKey(KeyCode.RightArrow, true);
            Host.Step(180);
            // Precision 0 rounds, so this only needs x near 18 after 180 steps.
            Assert.Equal(18f, Worm.position.x, 0);
            Hold(KeyCode.UpArrow, 1);
            Host.Step(300);
            Input.SetKey(KeyCode.RightArrow, false);

            // About 8 s: finish and time stars, no apples.
            Assert.True(Shown(Finish));
            Assert.False(Shown("InGame/ScoreBoard"));
            // Sprite 30 marks an earned star and 29 an unearned one: finish and time are earned,
            // the apple star is not, which matches BestStars 2 below.
            Assert.Equal(new[] { 30, 30, 29 }, StarSprites());
            Assert.Equal("0/13", TextOf(Finish + "/TextPanel/TxtApples"));
            Assert.Equal("00:08", TextOf(Finish + "/TextPanel/TxtElapsedTime"));
            Assert.Equal("(00:15)", TextOf(Finish + "/TextPanel/TxtElapsedTimeDesc"));

            // Read back from PlayerPrefs JSON to prove the finish was saved, not only held in
            // memory.
            PlayerProfile saved = JsonUtility.FromJson<PlayerProfile>(PlayerPrefs.GetString("PlayerProfile"));
            Assert.True(saved.Stages[0].Chapters[0].Finished);
            Assert.Equal(2, saved.Stages[0].Chapters[0].BestStars);
            Assert.True(saved.Stages[0].Chapters[1].Active);
            Assert.Equal(2, Profile.TotalEarnedStars);

            Click(Finish + "/ButtonPanel/BtnNext");
            Host.Step();
            Assert.Equal("Chapter2", SceneManager.GetActiveScene().name);
            Assert.Equal("2", TextOf("InGame/ScoreBoard/Star/Chapter"));
            Assert.False(Shown(Finish));
            // Chapter indices are zero-based, so Chapter2 is index 1.
            Assert.Equal(1, Profile.CurrentChapterIndex);
        }

        [Fact]
        public void FinishPanelRestartAndMainMenuActAtOnceAndASlowerRunKeepsTheBestStars()
        {
            PlayChapter1();
            ReachFinish();
            Transform oldWorm = Worm;

            // Unlike the pause menu, the finish panel's Restart acts at once with no dialog.
            Click(Finish + "/ButtonPanel/BtnRestart");
            Host.Step();
            Assert.False(Shown(Dialog));
            Assert.True(oldWorm == null);
            Assert.Equal(0f, Worm.position.x, 2);

            // Slower than the 15 s target: only the finish star.
            Host.Step(800);
            ReachFinish();
            // This slower run earns one star, yet BestStars stays at the earlier 2, so the best
            // result is kept.
            Assert.Equal(new[] { 30, 29, 29 }, StarSprites());
            Assert.Equal(2, Profile.CurrentChapter().BestStars);

            Click(Finish + "/ButtonPanel/BtnMainMenu");
            Host.Step();
            Assert.False(Shown(Dialog));
            Assert.Equal(GameManager.ENTRY_SCENE, SceneManager.GetActiveScene().name);
            Assert.True(Shown("EntryPoint/MainMenu"));
        }

        [Fact]
        public void NextAfterAStagesLastChapterWaitsUntilTheStarsUnlockTheNextStage()
        {
            StartGame();
            // Four chapters at 2 stars give 8 stars before chapter 5 is played; activating chapter
            // 5 makes it selectable on the stage screen.
            for (int i = 0; i < 4; i++) Profile.Stages[0].Chapters[i].BestStars = 2;
            Profile.Stages[0].Chapters[4].Active = true;
            Click(Play);
            Click("EntryPoint/Stages/Content/Stage1/Chapter5/Circle");
            Host.Step();

            // 8 + 1 slow finish star: below the 10 that stage 2 needs.
            Host.Step(1300);
            ReachFinish();
            // Sprite 6 on Next goes with the locked case here, and 5 with the unlocked case
            // further down.
            Assert.Equal(6, SpriteOf(Finish + "/ButtonPanel/BtnNext"));
            // With stage 2 still locked, Next keeps Chapter5 loaded and the finish panel up.
            Click(Finish + "/ButtonPanel/BtnNext");
            Host.Step();
            Assert.Equal("Chapter5", SceneManager.GetActiveScene().name);
            Assert.True(Shown(Finish));
            Assert.False(Profile.Stages[1].Unlocked);

            // 8 + 2 stars unlock stage 2 and open chapter 6.
            Click(Finish + "/ButtonPanel/BtnRestart");
            // The restart run is fast, so it earns 2 stars and the total reaches 10.
            Host.Step();
            ReachFinish();
            Assert.True(Profile.Stages[1].Unlocked);
            Assert.True(Profile.Stages[1].Chapters[0].Active);
            Assert.Equal(5, SpriteOf(Finish + "/ButtonPanel/BtnNext"));
            Click(Finish + "/ButtonPanel/BtnNext");
            Host.Step();
            Assert.Equal("Chapter6", SceneManager.GetActiveScene().name);
            Assert.Equal("6", TextOf("InGame/ScoreBoard/Star/Chapter"));
        }

        [Fact]
        public void FinishingChapterTwentyFiveShowsTheGameFinishPanel()
        {
            StartGame();
            // Full access opens chapter 25 without playing the earlier stages.
            Profile.LoadFullAccess();
            Click(Play);
            Click("EntryPoint/Stages/Content/Stage5/Chapter25/Circle");
            Host.Step();
            Assert.Equal("Chapter25", SceneManager.GetActiveScene().name);

            ReachFinish();
            Assert.True(Shown("InGame/GameFinish"));
            Assert.False(Shown(Finish));
            Assert.False(Shown("InGame/ScoreBoard"));
        }

        [Fact]
        public void TimerBarCountsDownEachSecondAndStopsAtZero()
        {
            const string bar = "InGame/ScoreBoard/Timer/TimerBar/";
            PlayChapter1();
            Assert.Equal("00:15", TextOf(bar + "Counter"));
            Assert.Equal(0f, Fill(bar + "Progress"));

            // 50 steps are one second: the counter drops to 14 and the fill grows to 1/15, about
            // 0.0667.
            Host.Step(50);
            Assert.Equal("00:14", TextOf(bar + "Counter"));
            Assert.Equal(1f / 15, Fill(bar + "Progress"), 4);
            Assert.False(Find<Animator>("Timer").GetBool("StartCountDown"));

            // After 250 steps, 10 seconds remain; here the countdown animation, its sound and the
            // sprite-6 background start.
            Host.Step(200);
            Assert.Equal("00:10", TextOf(bar + "Counter"));
            Assert.True(Find<Animator>("Timer").GetBool("StartCountDown"));
            Assert.True(Find<AudioSource>("SfxCountDown").isPlaying);
            Assert.Equal(6, SpriteOf("InGame/ScoreBoard/Timer/TimerBg"));

            // 750 steps in total are the full 15 seconds, so the bar is full and the background
            // changes to sprite 56.
            Host.Step(500);
            Assert.Equal("00:00", TextOf(bar + "Counter"));
            Assert.Equal(1f, Fill(bar + "Progress"));
            Assert.Equal(56, SpriteOf("InGame/ScoreBoard/Timer/TimerBg"));

            // 150 more steps check that the counter holds at zero instead of going negative.
            Host.Step(150);
            Assert.Equal("00:00", TextOf(bar + "Counter"));
            Assert.Equal(1f, Fill(bar + "Progress"));
        }

        [Fact]
        public void AppleBarShowsTheCountAndFreezesAtTheTarget()
        {
            const string apple = "InGame/ScoreBoard/Apple/";
            PlayChapter1();
            // The count is written straight into the profile, so CalculateAppleBar is called and a
            // frame stepped before the bar is read.
            Profile.CurrentChapter().CollectedApples = 5;
            Canvas.CalculateAppleBar();
            Host.Step();
            Assert.Equal("5/13", TextOf(apple + "AppleBar/Counter"));
            // The apple fill runs opposite to the timer: 1 - 5/13 is about 0.6154 and shrinks as
            // apples are collected.
            Assert.Equal(1f - 5f / 13, Fill(apple + "AppleBar/Progress"), 4);
            Assert.Equal(6, SpriteOf(apple + "AppleBg"));
            Assert.True(Find<Animator>("Apple").enabled);

            // At the 13-apple target the fill reaches 0, the background changes to sprite 5 and
            // the apple animator is disabled.
            Profile.CurrentChapter().CollectedApples = 13;
            Canvas.CalculateAppleBar();
            Host.Step();
            Assert.Equal("13/13", TextOf(apple + "AppleBar/Counter"));
            Assert.Equal(0f, Fill(apple + "AppleBar/Progress"));
            Assert.Equal(5, SpriteOf(apple + "AppleBg"));
            Assert.False(Find<Animator>("Apple").enabled);
        }

        /// <summary>
        /// Setup: puts the worm just before the finish and lets it fall into its trigger.
        /// </summary>
        private static void ReachFinish()
        {
            // The same coordinates are used for chapters 1, 5 and 25, so those tests rely on the
            // finish sitting at this point in each of them.
            Worm.position = new Vector3(39.5f, 0.5f, 0f);
            Host.Step(2);
        }

        private static int[] StarSprites()
        {
            // Sprite indices in Star1, Star2, Star3 order, so they can be compared with the arrays
            // in the finish tests.
            return new[] { 1, 2, 3 }.Select(i => SpriteOf($"{Finish}/StarPanel/Star{i}")).ToArray();
        }

        private static float Fill(string path)
        {
            // Fill reads Image.fillAmount, so it only works on nodes that carry an Image
            // component.
            return Node(path).GetComponent<Image>().fillAmount;
        }
    }
}
