/*
 * Checks the profile's rules through its own calls, without the menus: initialize and save, reset,
 * full access, stage unlocking, playing and finishing chapters, and star counts. Each test starts
 * with Initialize, changes stages and chapters in memory, then reads results from the live profile
 * or from Stored(). Stored() parses the JSON under the key the game reads at start. Stages are
 * indexed 0 to 4 with five chapters each, and a chapter's scene number is stage * 5 + chapter + 1.
 */
using System.Linq;
using MelviNor.NinjaWorm.Core;
using UnityEngine;
using Xunit;

namespace MelviNor.NinjaWorm.Tests
{
    // Job 18: the profile's rules through its public calls.
    public class ProfileTests : Game
    {
        private const string Key = "PlayerProfile";

        // The profile as the next game start reads it back.
        private static PlayerProfile Stored() => JsonUtility.FromJson<PlayerProfile>(PlayerPrefs.GetString(Key));

        [Fact]
        public void InitializeStoresDefaultsAndLaterReadsTheStoredFieldsBack()
        {
            // With no key stored, Initialize writes the defaults: volume on, touchpad control and
            // only chapter id 1 active.
            Profile.Initialize();

            Assert.True(PlayerPrefs.HasKey(Key));
            Assert.True(Profile.VolumeOn && Profile.PlayerControllerIsTouchpad);
            Assert.Equal(new[] { 1 }, Profile.Stages.SelectMany(s => s.Chapters).Where(c => c.Active).Select(c => c.Id));

            Profile.VolumeOn = false;
            Profile.Stages[1].Chapters[2].BestStars = 3;
            Profile.Save();
            string json = PlayerPrefs.GetString(Key);
            // The JSON holds the lowercase field and not the VolumeOn property or _instance, since
            // JsonUtility writes serialized fields only.
            Assert.Contains("\"volumeOn\":false", json);
            Assert.DoesNotContain("VolumeOn", json);
            Assert.DoesNotContain("_instance", json);

            // The second Initialize finds the key and reads the saved changes back instead of
            // writing defaults.
            Profile.Initialize();

            Assert.False(Profile.VolumeOn);
            Assert.Equal(3, Profile.Stages[1].Chapters[2].BestStars);
            Assert.Equal(5, Profile.Stages.Count);
        }

        [Fact]
        public void ResetRemovesOnlyTheStoredProfile()
        {
            Profile.Initialize();
            Profile.TotalEarnedStars = 7;

            // Reset deletes the stored key but leaves the live profile's values, here 7 stars, in
            // memory.
            Profile.Reset();

            Assert.False(PlayerPrefs.HasKey(Key));
            Assert.Equal(7, Profile.TotalEarnedStars);
        }

        [Fact]
        public void LoadFullAccessOpensEveryStageAndChapter()
        {
            Profile.Initialize();

            Profile.LoadFullAccess();

            Assert.Equal(5, Profile.Stages.Count);
            Assert.All(Profile.Stages, s => Assert.True(s.Active && s.Available && s.Unlocked));
            Assert.All(Profile.Stages.SelectMany(s => s.Chapters), c => Assert.True(c.Active && c.Available));
        }

        [Fact]
        public void UnlockStageOpensThatStageAndSavesIt()
        {
            Profile.Initialize();

            // Read back from storage, which shows that UnlockStage saves at once.
            Profile.UnlockStage(3);

            Assert.True(Stored().Stages[3].Unlocked && Stored().Stages[3].Active);
        }

        [Fact]
        public void UnlockNextStageOpensItsFirstChapterFromTheFifthChapterNotPastTheLast()
        {
            Profile.Initialize();
            Stage second = Profile.Stages[1];

            // With stage 1's fifth chapter still inactive, stage 2 is unlocked and active but its
            // first chapter stays closed and LastUnlockedStageIndex stays 0.
            Profile.UnlockNextStage();

            Assert.True(second.Active && second.Unlocked);
            Assert.False(second.Chapters[0].Active);
            Assert.Equal(0, Profile.LastUnlockedStageIndex);

            // Once the fifth chapter is active, the same call opens stage 2's first chapter and
            // moves LastUnlockedStageIndex to 1.
            Profile.Stages[0].Chapters[4].Active = true;
            Profile.UnlockNextStage();

            Assert.True(second.Chapters[0].Active);
            Assert.Equal(1, Profile.LastUnlockedStageIndex);

            // From index 4, the last stage, there is no next one: neither that stage's flag nor
            // its first chapter changes, and the index stays 1.
            Profile.PlayChapter(4, 0);
            Profile.Stages[4].Chapters[4].Active = true;
            Profile.UnlockNextStage();

            Assert.False(Profile.Stages[4].Unlocked || Profile.Stages[4].Chapters[0].Active);
            Assert.Equal(1, Profile.LastUnlockedStageIndex);
        }

        [Fact]
        public void PlayChapterAndPlayNextChapterSaveTheChapterIntoTheNextStage()
        {
            Profile.Initialize();

            // Stage 1, chapter 3 is scene 1 * 5 + 3 + 1 = 9; PlayNextChapter moves to chapter 4
            // and returns Chapter10, then wraps to stage 2, chapter 0 and returns Chapter11,
            // saving each move.
            Profile.PlayChapter(1, 3);

            Assert.Equal((1, 3), (Stored().CurrentStageIndex, Stored().CurrentChapterIndex));
            Assert.Equal("Chapter10", Profile.PlayNextChapter());
            Assert.Equal((1, 4), (Stored().CurrentStageIndex, Stored().CurrentChapterIndex));
            Assert.Equal("Chapter11", Profile.PlayNextChapter());
            Assert.Equal((2, 0), (Stored().CurrentStageIndex, Stored().CurrentChapterIndex));
        }

        [Fact]
        public void FinishChapterOpensTheNextChapterClearsTheRunKeepsTheBestAndSaves()
        {
            Profile.Initialize();
            Profile.PlayChapter(0, 1);
            Chapter chapter = Profile.CurrentChapter();
            (chapter.CollectedApples, chapter.ElapsedTime, chapter.Death, chapter.Stars, chapter.BestStars) = (9, 12, 1, 2, 2);

            Profile.FinishChapter();

            Chapter stored = Stored().Stages[0].Chapters[1];
            Assert.True(stored.Finished && Stored().Stages[0].Chapters[2].Active);
            // In storage the run fields are back to 0 while BestStars keeps 2, and the following
            // chapter is open.
            Assert.Equal((0, 0, 0, 0, 2), (stored.CollectedApples, stored.ElapsedTime, stored.Death, stored.Stars, stored.BestStars));

            // Chapter 25 is the last: nothing opens after it.
            Profile.PlayChapter(4, 4);
            Profile.FinishChapter();

            Assert.True(Stored().Stages[4].Chapters[4].Finished);
            Assert.False(Stored().Stages[4].Chapters[0].Active);
        }

        [Fact]
        public void CalculateStarsCountsFinishApplesRoundedTimeKeepsTheBestUnlocksStagesByTotal()
        {
            Profile.Initialize();
            Profile.PlayChapter(0, 0);
            Chapter chapter = Profile.CurrentChapter();
            // TotalEarnedStars sums every chapter's BestStars: these 3 + 3 + 1 plus whatever this
            // chapter's best becomes.
            Profile.Stages[0].Chapters[1].BestStars = 3;
            Profile.Stages[0].Chapters[2].BestStars = 3;
            Profile.Stages[0].Chapters[3].BestStars = 1;
            // Met by 10 stars, but it stands after stage 2's unmet 23.
            Profile.Stages[2].NeededStarsToGetActivateNextStage = 5;

            // 12 of 13 apples; 15.5 s rounds to 16, over the 15 s limit: the finish star only.
            chapter.CollectedApples = 12;
            // The finish star makes this chapter's best 1, so the total is 1 + 3 + 3 + 1 = 8,
            // which does not unlock stage 2.
            Profile.CalculateStars(15.5f);

            Assert.Equal((16, 1, 1, 8), (chapter.ElapsedTime, chapter.Stars, chapter.BestStars, Profile.TotalEarnedStars));
            Assert.False(Profile.Stages[1].Unlocked);

            // 13 of 13 apples; 15.4 s rounds to 15, within the limit: 3 stars, 10 in all.
            Profile.FinishChapter();
            chapter.CollectedApples = 13;
            // A best of 3 raises the total to 3 + 3 + 3 + 1 = 10, which unlocks stage 2.
            Profile.CalculateStars(15.4f);

            Assert.Equal((15, 3, 3, 10), (chapter.ElapsedTime, chapter.Stars, chapter.BestStars, Profile.TotalEarnedStars));
            Assert.True(Profile.Stages[1].Unlocked && Profile.Stages[1].Active);
            // Stage 2's first chapter stays closed, since stage 1's fifth chapter is not active
            // yet.
            Assert.False(Profile.Stages[1].Chapters[0].Active || Profile.Stages[3].Unlocked);
            Assert.Equal(0, Profile.LastUnlockedStageIndex);

            // A weaker run keeps the best; with the fifth chapter reached, stage 2's first opens.
            Profile.FinishChapter();
            Profile.Stages[0].Chapters[4].Active = true;
            // FinishChapter cleared the apples, and 40 s is over the limit, so this run earns the
            // finish star only.
            Profile.CalculateStars(40f);

            Assert.Equal((1, 3), (chapter.Stars, chapter.BestStars));
            Assert.True(Profile.Stages[1].Chapters[0].Active);
            Assert.Equal(1, Profile.LastUnlockedStageIndex);
        }

        [Fact]
        public void AppleCounterAndProgressShowTheCollectedShare()
        {
            Profile.Initialize();
            Profile.PlayChapter(0, 2);
            // Chapter3 holds 20 apples, so 5 collected reads 5/20, and the progress expected for
            // that is 0.75.
            Profile.CurrentChapter().CollectedApples = 5;

            Assert.Equal("5/20", Profile.CalculateAppleCounter());
            Assert.Equal(0.75f, Profile.CalculateAppleProgress(), 3);
        }
    }
}
