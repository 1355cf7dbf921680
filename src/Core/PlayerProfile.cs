/*
 * Holds the game's single player profile (settings, the current stage and chapter position, and a
 * progression tree of five stages with five chapters each) and stores it as JSON under one
 * PlayerPrefs key. Instance creates the object lazily. Initialize then either replaces it with the
 * stored copy or fills it through LoadDefaults, which builds the tree and saves. During play,
 * PlayChapter or PlayNextChapter selects the chapter. CalculateStars scores the run into Stars and
 * BestStars and recomputes TotalEarnedStars to unlock stages. FinishChapter activates the
 * following chapter, clears the run values and saves. All queries go through CurrentStageIndex and
 * CurrentChapterIndex, so those two must stay inside Stages and that stage's Chapters.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace MelviNor.NinjaWorm.Core
{
    /// <summary>
    /// Serializable plus public fields lets JsonUtility write and read the whole profile;
    /// JsonUtility serializes the fields, not the properties wrapped around them.
    /// </summary>
    [Serializable]
    public class PlayerProfile
    {
        /// <summary>
        /// The shared profile. Being static, it is not part of the JSON that Save writes, and
        /// Initialize may swap it for a freshly loaded object.
        /// </summary>
        private static PlayerProfile _instance;

        public string playerName;
        public bool volumeOn;
        /// <summary>
        /// Stored as an int and compared with Utils.PlayerController values by
        /// PlayerControllerIsTouchpad and PlayerControllerIsArrows.
        /// </summary>
        public int playerController;
        /// <summary>
        /// Index into Stages of the latest stage whose first chapter was opened.
        /// CalculateStageStars and UnlockNextStage raise it; UnlockStage does not.
        /// </summary>
        public int lastUnlockedStageIndex;
        /// <summary>
        /// LoadDefaults sets this to 1 while CurrentChapterIndex starts at 0; nothing else in this
        /// class writes it.
        /// </summary>
        public int lastPlayedChapter;
        /// <summary>
        /// Position in Stages and, with CurrentChapterIndex, in that stage's Chapters. CurrentStage
        /// and CurrentChapter index with these directly, so an out-of-range value makes those calls
        /// throw.
        /// </summary>
        public int currentStageIndex;
        public int currentChapterIndex;
        /// <summary>
        /// Sum of BestStars over every chapter, rebuilt from scratch by CalculateStageStars and
        /// compared with each stage's NeededStarsToGetActivateNextStage.
        /// </summary>
        public int totalEarnedStars;
        public int adsIndicator;
        public bool hasPremium;
        /// <summary>
        /// The progression tree. Several methods hard-code index 4 as a stage's last chapter, so
        /// they assume exactly five chapters per stage, as LoadDefaults builds.
        /// </summary>
        public List<Stage> stages;

        /// <summary>
        /// Creates Stages so that LoadDefaults can call Clear on a brand-new profile.
        /// </summary>
        private PlayerProfile()
        {
            Stages = new List<Stage>();
        }

        /// <summary>
        /// Creates an empty profile on first access without reading storage; Initialize still has
        /// to be called to fill it.
        /// </summary>
        public static PlayerProfile Instance
        {
            get
            {
                if (_instance == null) _instance = new PlayerProfile();

                return _instance;
            }
        }

        /// <summary>
        /// Plain wrappers over the serialized fields; code in this class goes through these,
        /// JsonUtility through the fields.
        /// </summary>
        public string PlayerName { get => playerName; set => playerName = value; }
        public bool VolumeOn { get => volumeOn; set => volumeOn = value; }
        public int PlayerController { get => playerController; set => playerController = value; }
        public int LastUnlockedStageIndex { get => lastUnlockedStageIndex; set => lastUnlockedStageIndex = value; }
        public int LastPlayedChapter { get => lastPlayedChapter; set => lastPlayedChapter = value; }
        public int CurrentStageIndex { get => currentStageIndex; set => currentStageIndex = value; }
        public int CurrentChapterIndex { get => currentChapterIndex; set => currentChapterIndex = value; }
        public int TotalEarnedStars { get => totalEarnedStars; set => totalEarnedStars = value; }
        public int AdsIndicator { get => adsIndicator; set => adsIndicator = value; }
        public bool HasPremium { get => hasPremium; set => hasPremium = value; }
        public List<Stage> Stages { get => stages; set => stages = value; }
        /// <summary>
        /// Compares the stored int with the enum member cast to int, so a stored value matching
        /// neither member makes both properties false.
        /// </summary>
        public bool PlayerControllerIsTouchpad => PlayerController == (int)Utils.PlayerController.Touchpad;
        public bool PlayerControllerIsArrows => PlayerController == (int)Utils.PlayerController.Arrows;

        public Stage CurrentStage()
        {
            // The List indexer throws ArgumentOutOfRangeException when CurrentStageIndex lies
            // outside Stages.
            return Stages[CurrentStageIndex];
        }

        public Chapter CurrentChapter()
        {
            // The chapter index is relative to the current stage. For example, stage index 1 with
            // chapter index 2 gives Chapter8.
            return CurrentStage().Chapters[CurrentChapterIndex];
        }

        public Chapter NextChapter()
        {
            // Looks only inside the current stage. The fifth chapter of each default stage has
            // NextChapterIndex 0, so for it this returns that same stage's first chapter, not the
            // next stage's.
            return CurrentStage().Chapters[CurrentChapter().NextChapterIndex];
        }

        public Stage NextStage()
        {
            // On the final stage the stage itself comes back instead of an index past the end. For
            // example, CurrentStageIndex 4 (Stage 5, IsLast) returns Stages[4].
            if (CurrentStage().IsLast)
            {
                return CurrentStage();
            }

            return Stages[CurrentStageIndex + 1];
        }

        public void Initialize()
        {
            // If a profile is stored, _instance is replaced by a new object read from JSON, and
            // references taken from Instance earlier still point at the old object. Otherwise the
            // defaults are written into _instance, which must already exist, as it does when this
            // is called through Instance.
            if (PlayerPrefs.HasKey("PlayerProfile"))
                _instance = Load();
            else
                _instance.LoadDefaults();
        }

        public void LoadFullAccess()
        {
            // LoadDefaults has already saved before the flags below change, so the stored copy
            // keeps the default locks until Save runs again.
            PlayerProfile.Instance.LoadDefaults();

            // Works on Instance rather than this. LoadDefaults has just zeroed every star and
            // counter, and LastUnlockedStageIndex stays 0.
            for (int i = 0; i < PlayerProfile.Instance.Stages.Count; i++)
            {
                PlayerProfile.Instance.Stages[i].Active = true;
                PlayerProfile.Instance.Stages[i].Available = true;
                PlayerProfile.Instance.Stages[i].Unlocked = true;

                // Chapters get Active and Available but not Finished, so every chapter opens with
                // no recorded result.
                for (int cIndex = 0; cIndex < PlayerProfile.Instance.Stages[i].Chapters.Count; cIndex++)
                {
                    PlayerProfile.Instance.Stages[i].Chapters[cIndex].Active = true;
                    PlayerProfile.Instance.Stages[i].Chapters[cIndex].Available = true;
                }
            }
        }

        /// <summary>
        /// Empties Stages before adding the defaults, so it also serves a profile already in use
        /// (LoadFullAccess, Initialize after Reset). NextChapterIndex is an index within the
        /// chapter's own stage. Chapter.Stage holds the stage Id, which
        /// starts at 1, not the list index. Ends by saving, which overwrites any stored profile.
        /// </summary>
        public void LoadDefaults()
        {
            Stages.Clear();
            // PlayerName is left untouched; every other setting and counter is reset below.
            VolumeOn = true;
            PlayerController = (int)Utils.PlayerController.Touchpad;
            LastUnlockedStageIndex = 0;
            LastPlayedChapter = 1;
            CurrentStageIndex = 0;
            CurrentChapterIndex = 0;
            TotalEarnedStars = 0;
            AdsIndicator = 0;
            HasPremium = false;

            // Only stage 1 starts Active and Unlocked. Stages 2 to 5 start with both false and are
            // opened by CalculateStageStars, UnlockNextStage or UnlockStage. The thresholds 10,
            // 23, 37, 52 and 67 are compared with the total over all stages, not per stage.
            // CalculateStars gives at most 3 stars per run, so one stage yields up to 15; for
            // example, 10 of the first stage's 15 opens stage 2.
            Stage stage1 = new Stage
            {
                Id = 1,
                Available = true,
                Active = true,
                Name = "Stage 1 - Leaving the Homeland",
                IsLast = false,
                NeededStarsToGetActivateNextStage = 10,
                Unlocked = true
            };

            // Only this chapter starts Active. The three Needed values are thresholds: at least
            // this many apples, at most this many deaths, at most this many seconds. Its death
            // limit of 0 is stricter than the 1 used by the other chapters.
            Chapter chapter1 = new Chapter
            {
                Id = 1,
                Name = "Chapter1",
                Available = true,
                Active = true,
                Finished = false,
                NeededApplesToGetStars = 13,
                NeededDeathsToGetStars = 0,
                NeededElapsedTimeToGetStars = 15,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                BestStars = 0,
                BestCollectedApples = 0,
                BestDeath = 0,
                BestElapsedTime = 0,
                Stage = 1,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 1
            };

            Chapter chapter2 = new Chapter
            {
                Id = 2,
                Name = "Chapter2",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 16,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 15,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                BestStars = 0,
                BestCollectedApples = 0,
                BestDeath = 0,
                BestElapsedTime = 0,
                Stage = 1,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 2
            };

            Chapter chapter3 = new Chapter
            {
                Id = 3,
                Name = "Chapter3",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 20,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 20,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                BestStars = 0,
                BestCollectedApples = 0,
                BestDeath = 0,
                BestElapsedTime = 0,
                Stage = 1,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 3
            };

            Chapter chapter4 = new Chapter
            {
                Id = 4,
                Name = "Chapter4",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 23,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 25,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                BestStars = 0,
                BestCollectedApples = 0,
                BestDeath = 0,
                BestElapsedTime = 0,
                Stage = 1,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 4
            };

            // NextChapterIndex is 0 while IsLast is false, so FinishChapter here activates the
            // stage's first chapter again. This chapter being Active is what lets
            // CalculateStageStars and UnlockNextStage open the next stage's first chapter.
            Chapter chapter5 = new Chapter
            {
                Id = 5,
                Name = "Chapter5",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 20,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 25,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                BestStars = 0,
                BestCollectedApples = 0,
                BestDeath = 0,
                BestElapsedTime = 0,
                Stage = 1,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 0
            };

            stage1.Chapters.Add(chapter1);
            stage1.Chapters.Add(chapter2);
            stage1.Chapters.Add(chapter3);
            stage1.Chapters.Add(chapter4);
            stage1.Chapters.Add(chapter5);

            Stages.Add(stage1);

            Stage stage2 = new Stage
            {
                Id = 2,
                Available = true,
                Active = false,
                Name = "Stage 2 - The Land of Apples",
                IsLast = false,
                NeededStarsToGetActivateNextStage = 23,
                Unlocked = false
            };

            // From here on the Best fields are not set, so they keep whatever value Chapter gives
            // them on construction.
            Chapter chapter6 = new Chapter
            {
                Id = 6,
                Name = "Chapter6",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 22,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 25,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 2,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 1
            };

            Chapter chapter7 = new Chapter
            {
                Id = 7,
                Name = "Chapter7",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 25,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 30,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 2,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 2
            };

            Chapter chapter8 = new Chapter
            {
                Id = 8,
                Name = "Chapter8",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 20,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 30,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 2,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 3
            };

            Chapter chapter9 = new Chapter
            {
                Id = 9,
                Name = "Chapter9",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 25,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 45,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 2,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 4
            };

            Chapter chapter10 = new Chapter
            {
                Id = 10,
                Name = "Chapter10",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 15,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 25,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 2,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 0
            };

            stage2.Chapters.Add(chapter6);
            stage2.Chapters.Add(chapter7);
            stage2.Chapters.Add(chapter8);
            stage2.Chapters.Add(chapter9);
            stage2.Chapters.Add(chapter10);

            Stages.Add(stage2);

            Stage stage3 = new Stage
            {
                Id = 3,
                Available = true,
                Active = false,
                Name = "Stage 3 - The Land of Apples",
                IsLast = false,
                NeededStarsToGetActivateNextStage = 37,
                Unlocked = false
            };

            Chapter chapter11 = new Chapter
            {
                Id = 11,
                Name = "Chapter11",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 30,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 60,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 3,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 1
            };

            Chapter chapter12 = new Chapter
            {
                Id = 12,
                Name = "Chapter12",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 20,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 40,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 3,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 2
            };

            Chapter chapter13 = new Chapter
            {
                Id = 13,
                Name = "Chapter13",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 20,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 35,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 3,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 3
            };

            Chapter chapter14 = new Chapter
            {
                Id = 14,
                Name = "Chapter14",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 40,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 65,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 3,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 4
            };

            Chapter chapter15 = new Chapter
            {
                Id = 15,
                Name = "Chapter15",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 20,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 30,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 3,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 0
            };

            stage3.Chapters.Add(chapter11);
            stage3.Chapters.Add(chapter12);
            stage3.Chapters.Add(chapter13);
            stage3.Chapters.Add(chapter14);
            stage3.Chapters.Add(chapter15);

            Stages.Add(stage3);

            Stage stage4 = new Stage
            {
                Id = 4,
                Available = true,
                Active = false,
                Name = "Stage 4 - The Land of Apples",
                IsLast = false,
                NeededStarsToGetActivateNextStage = 52,
                Unlocked = false
            };

            Chapter chapter16 = new Chapter
            {
                Id = 16,
                Name = "Chapter16",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 35,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 70,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 4,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 1
            };

            Chapter chapter17 = new Chapter
            {
                Id = 17,
                Name = "Chapter17",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 35,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 90,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 4,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 2
            };

            Chapter chapter18 = new Chapter
            {
                Id = 18,
                Name = "Chapter18",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 20,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 60,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 4,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 3
            };

            Chapter chapter19 = new Chapter
            {
                Id = 19,
                Name = "Chapter19",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 25,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 80,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 4,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 4
            };

            Chapter chapter20 = new Chapter
            {
                Id = 20,
                Name = "Chapter20",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 30,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 140,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 4,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 0
            };

            stage4.Chapters.Add(chapter16);
            stage4.Chapters.Add(chapter17);
            stage4.Chapters.Add(chapter18);
            stage4.Chapters.Add(chapter19);
            stage4.Chapters.Add(chapter20);

            Stages.Add(stage4);

            // Only stage 5 has IsLast true. NextStage and CalculateStageStars rely on that flag to
            // avoid reading one entry past the list end, so its threshold of 67 never opens
            // anything.
            Stage stage5 = new Stage
            {
                Id = 5,
                Available = true,
                Active = false,
                Name = "Stage 5 - The Land of Apples",
                IsLast = true,
                NeededStarsToGetActivateNextStage = 67,
                Unlocked = false
            };

            Chapter chapter21 = new Chapter
            {
                Id = 21,
                Name = "Chapter21",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 20,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 110,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 5,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 1
            };

            Chapter chapter22 = new Chapter
            {
                Id = 22,
                Name = "Chapter22",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 30,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 110,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 5,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 2
            };

            Chapter chapter23 = new Chapter
            {
                Id = 23,
                Name = "Chapter23",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 45,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 225,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 5,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 3
            };

            Chapter chapter24 = new Chapter
            {
                Id = 24,
                Name = "Chapter24",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 30,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 155,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 5,
                LastPassedCheckpoint = 1,
                IsLast = false,
                NextChapterIndex = 4
            };

            // The only chapter with IsLast true, so FinishChapter does not call NextChapter for
            // it.
            Chapter chapter25 = new Chapter
            {
                Id = 25,
                Name = "Chapter25",
                Available = true,
                Active = false,
                Finished = false,
                NeededApplesToGetStars = 45,
                NeededDeathsToGetStars = 1,
                NeededElapsedTimeToGetStars = 480,
                CollectedApples = 0,
                Death = 0,
                ElapsedTime = 0,
                Stars = 0,
                Stage = 5,
                LastPassedCheckpoint = 1,
                IsLast = true,
                NextChapterIndex = 0
            };

            stage5.Chapters.Add(chapter21);
            stage5.Chapters.Add(chapter22);
            stage5.Chapters.Add(chapter23);
            stage5.Chapters.Add(chapter24);
            stage5.Chapters.Add(chapter25);

            Stages.Add(stage5);

            Save();
        }

        private PlayerProfile Load()
        {
            // Initialize calls this only after HasKey has found the key. FromJson builds a
            // separate PlayerProfile, and the caller decides whether it becomes the singleton.
            string json = PlayerPrefs.GetString("PlayerProfile");
            return JsonUtility.FromJson<PlayerProfile>(json);
        }

        public void Save()
        {
            // JsonUtility writes the public fields, including the nested stages and chapters,
            // under the key that Initialize, Load and Reset also use. PlayerPrefs holds the string
            // in memory until PlayerPrefs.Save or a normal application quit writes it to disk.
            string json = JsonUtility.ToJson(this);
            PlayerPrefs.SetString("PlayerProfile", json);
        }

        public void ResetToDefaultsCurrentChapter()
        {
            // Clears only the per-run values and leaves BestStars and the other Best fields alone.
            // Stars has to be 0 before a run because CalculateStars adds to it.
            // LastPassedCheckpoint goes to 0 here, although LoadDefaults starts every chapter at
            // 1.
            CurrentChapter().CollectedApples = 0;
            CurrentChapter().Death = 0;
            CurrentChapter().ElapsedTime = 0;
            CurrentChapter().LastPassedCheckpoint = 0;
            CurrentChapter().Stars = 0;
        }

        public void Reset()
        {
            // Removes only the stored copy; the in-memory profile keeps its values until
            // Initialize or LoadDefaults runs.
            if (PlayerPrefs.HasKey("PlayerProfile")) PlayerPrefs.DeleteKey("PlayerProfile");
        }

        public string CalculateAppleCounter()
        {
            Chapter currentChapter = CurrentChapter();
            // For example, 7 collected of 13 needed gives "7/13". The count can go past the
            // target, as in "15/13".
            return $"{currentChapter.CollectedApples}/{currentChapter.NeededApplesToGetStars}";
        }

        public float CalculateAppleProgress()
        {
            Chapter currentChapter = CurrentChapter();
            // The float cast avoids integer division. For example, 5 of 20 gives 1 - 0.25 = 0.75,
            // so the value falls from 1 toward 0 as apples come in and turns negative past the
            // target (25 of 20 gives -0.25). A target of 0 would yield infinity or NaN; every
            // default chapter has a non-zero target.
            return 1.0f - ((float)currentChapter.CollectedApples / currentChapter.NeededApplesToGetStars);
        }

        private void CalculateStarForApples()
        {
            // Meeting the target exactly counts: 13 apples against a NeededApplesToGetStars of 13
            // earns the star.
            if (CurrentChapter().CollectedApples >= CurrentChapter().NeededApplesToGetStars)
            {
                CurrentChapter().Stars += 1;
            }
        }

        private void CalculateStarForDied()
        {
            // Inclusive upper limit. With NeededDeathsToGetStars 1, zero or one death earns the
            // star; chapter 1's limit of 0 needs a run with no deaths.
            if (CurrentChapter().Death <= CurrentChapter().NeededDeathsToGetStars)
            {
                CurrentChapter().Stars += 1;
            }
        }

        private void CalculateStarForElapsedTime()
        {
            // Compares whole seconds, because CalculateStars stores ElapsedTime already rounded;
            // the limit itself is inclusive.
            if (CurrentChapter().ElapsedTime <= CurrentChapter().NeededElapsedTimeToGetStars)
            {
                CurrentChapter().Stars += 1;
            }
        }

        private void CalculateStageStars()
        {
            // Rebuilt from BestStars, so a weaker replay cannot lower the total and replaying a
            // chapter is never counted twice.
            TotalEarnedStars = 0;
            foreach (Stage stage in Stages)
            {
                foreach (Chapter chapter in stage.Chapters)
                {
                    TotalEarnedStars += chapter.BestStars;
                }
            }

            // Unlock next stage if logic fulfilled
            for (int i = 0; i < Stages.Count; i++)
            {
                // Stages are checked in list order, and the loop stops at the first threshold not
                // reached; since thresholds rise stage by stage, the later ones would fail too.
                // For example, a total of 24 passes 10 and 23, opening stages 2 and 3, then fails
                // 37 and stops.
                if (TotalEarnedStars >= Stages[i].NeededStarsToGetActivateNextStage)
                {
                    // IsLast has to be set on the final list entry, otherwise Stages[i + 1] below
                    // would be read past the end.
                    if (!Stages[i].IsLast)
                    {
                        if (!Stages[i + 1].Unlocked)
                        {
                            Stages[i + 1].Active = true;
                            Stages[i + 1].Unlocked = true;
                        }

                        // The next stage's first chapter opens only once this stage's fifth
                        // chapter is Active, which FinishChapter sets when the fourth chapter is
                        // finished. Until then the next stage is unlocked but has no Active
                        // chapter, and a later call completes the step. The check on that first
                        // chapter means LastUnlockedStageIndex is set only once per stage.
                        if (Stages[i + 1].Unlocked && Stages[i].Chapters[4].Active && !Stages[i + 1].Chapters[0].Active)
                        {
                            Stages[i + 1].Chapters[0].Active = true;
                            LastUnlockedStageIndex = i + 1;
                        }
                    }
                }
                else
                {
                    break;
                }
            }
        }

        public void CalculateStars(float elapsedTime)
        {
            // Convert.ToInt32 rounds to the nearest integer and sends exact halves to the even
            // neighbour. For example, 15.4 s becomes 15 and 15.5 s becomes 16, so under chapter
            // 1's 15-second limit the first run earns the time star and the second does not.
            CurrentChapter().ElapsedTime = Convert.ToInt32(elapsedTime);
            // One star for completing the run; the apple and time checks can add one each. For
            // example, chapter 1 cleared with 14 apples in 12 s goes from 0 to 1, 2, then 3. This
            // only adds, so Stars must start at 0, which ResetToDefaultsCurrentChapter ensures
            // after each FinishChapter.
            CurrentChapter().Stars += 1;

            CalculateStarForApples();
            CalculateStarForElapsedTime();

            // Keeps only an improvement, so BestStars never drops; for example, a BestStars of 3
            // stays 3 after a 2-star run.
            if (CurrentChapter().Stars > CurrentChapter().BestStars)
            {
                CurrentChapter().BestStars = CurrentChapter().Stars;
            }

            // Nothing in this method saves. It reads the run values that FinishChapter clears, so
            // it has to run before FinishChapter, whose Save then stores the result.
            CalculateStageStars();
        }

        public void UnlockStage(int stageIndex)
        {
            // Opens just the stage; its chapters, LastUnlockedStageIndex and TotalEarnedStars stay
            // as they are.
            Stages[stageIndex].Unlocked = true;
            Stages[stageIndex].Active = true;

            Save();
        }

        public void UnlockNextStage()
        {
            // Nothing changes on the final stage. Otherwise the next stage opens regardless of
            // stars, and so does its first chapter when the current stage's fifth chapter is
            // Active, the same rule CalculateStageStars applies. Unlike UnlockStage, no Save
            // follows.
            if (!CurrentStage().IsLast)
            {
                NextStage().Active = true;
                NextStage().Unlocked = true;

                if (CurrentStage().Chapters[4].Active)
                {
                    LastUnlockedStageIndex = CurrentStageIndex + 1;
                    NextStage().Chapters[0].Active = true;
                }
            }
        }

        public void PlayChapter(int stageIndex, int chapterIndex)
        {
            // The indices are not range-checked; an invalid pair is saved as given and shows up as
            // an exception on the next CurrentStage or CurrentChapter call.
            CurrentStageIndex = stageIndex;
            CurrentChapterIndex = chapterIndex;

            Save();
        }

        public string PlayNextChapter()
        {
            // Steps through the fixed five-chapter layout instead of NextChapterIndex and checks
            // neither Active nor Unlocked. For example, stage 0 chapter 4 (Chapter5) becomes stage
            // 1 chapter 0 and returns "Chapter6". From the final stage's fifth chapter the stage
            // index passes the end of Stages and CurrentChapter throws before Save runs.
            if (CurrentChapterIndex == 4)
            {
                CurrentStageIndex += 1;
                CurrentChapterIndex = 0;
            }
            else
            {
                CurrentChapterIndex += 1;
            }
            // The name is read after the indices move, so the caller gets the name of the chapter
            // that is now current.
            var levelName = CurrentChapter().Name;

            Save();
            return levelName;
        }

        public void FinishChapter()
        {
            CurrentChapter().Finished = true;
            // Activates the next chapter inside the same stage. Finishing the fourth chapter makes
            // the fifth Active, which CalculateStageStars and UnlockNextStage wait for before
            // opening the next stage's first chapter; finishing a fifth chapter re-activates its
            // stage's first chapter.
            if (!CurrentChapter().IsLast)
            {
                NextChapter().Active = true;
            }

            // Zeroes Stars and the other run values so the next attempt starts clean. Save then
            // stores the Finished flag, the activation and any stars CalculateStars recorded
            // earlier.
            ResetToDefaultsCurrentChapter();
            Save();
        }
    }
}
