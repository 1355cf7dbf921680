/*
 * Holds one chapter's setup and progress. It covers the apple, death and time thresholds for
 * stars, the current run's counts, the best results, the stage and last checkpoint, and the link
 * to the next chapter. Each public field has a matching property that reads and writes it
 * directly, so both routes share one value.
 */
using System;

namespace MelviNor.NinjaWorm.Core
{
    /// <summary>
    /// The attribute marks the class for serializers that read public fields, which is why the data
    /// sits in public fields rather than in auto-properties.
    /// </summary>
    [Serializable]
    public class Chapter
    {
        public int id;
        public string name;
        public bool available;
        public bool active;
        public bool finished;
        public int neededApplesToGetStars;
        public int neededDeathsToGetStars;
        public int neededElapsedTimeToGetStars;
        public int collectedApples;
        public int death;
        public int elapsedTime;
        public int stars;
        public int bestStars;
        public int bestCollectedApples;
        public int bestDeath;
        public int bestElapsedTime;
        public int stage;
        public int lastPassedCheckpoint;
        public bool isLast;
        /// <summary>
        /// Read together with isLast, which marks the final chapter; nothing in this class keeps
        /// the two consistent.
        /// </summary>
        public int nextChapterIndex;

        public int Id { get => id; set => id = value; }
        public string Name { get => name; set => name = value; }
        public bool Available { get => available; set => available = value; }
        public bool Active { get => active; set => active = value; }
        public bool Finished { get => finished; set => finished = value; }
        public int NeededApplesToGetStars { get => neededApplesToGetStars; set => neededApplesToGetStars = value; }
        public int NeededDeathsToGetStars { get => neededDeathsToGetStars; set => neededDeathsToGetStars = value; }
        public int NeededElapsedTimeToGetStars { get => neededElapsedTimeToGetStars; set => neededElapsedTimeToGetStars = value; }

        public int CollectedApples { get => collectedApples; set => collectedApples = value; }
        public int Death { get => death; set => death = value; }
        public int ElapsedTime { get => elapsedTime; set => elapsedTime = value; }
        public int Stars { get => stars; set => stars = value; }
        public int BestStars { get => bestStars; set => bestStars = value; }
        public int BestCollectedApples { get => bestCollectedApples; set => bestCollectedApples = value; }
        public int BestDeath { get => bestDeath; set => bestDeath = value; }
        public int BestElapsedTime { get => bestElapsedTime; set => bestElapsedTime = value; }
        public int Stage { get => stage; set => stage = value; }
        public int LastPassedCheckpoint { get => lastPassedCheckpoint; set => lastPassedCheckpoint = value; }
        public bool IsLast { get => isLast; set => isLast = value; }
        public int NextChapterIndex { get => nextChapterIndex; set => nextChapterIndex = value; }

        /// <summary>
        /// Prints only the id, for example "Id: 3", so logs tell chapters apart by id alone.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Id: {0}", Id);
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy. Every field is a value type or an immutable
        /// string, so changing the copy's counts or best results leaves the original untouched.
        /// </summary>
        public Chapter Clone()
        {
            return (Chapter)this.MemberwiseClone();
        }
    }
}
