using System;
using System.Collections.Generic;

namespace MelviNor.NinjaWorm.Core
{
    [Serializable]
    public class Stage
    {
        public int id;
        public string name;
        public bool available;
        public bool active;
        public bool isLast;
        public int neededStarsToGetActivateNextStage;
        public bool unlocked;
        public List<Chapter> chapters = new List<Chapter>();

        public int Id { get => id; set => id = value; }
        public string Name { get => name; set => name = value; }
        public bool Available { get => available; set => available = value; }
        public bool Active { get => active; set => active = value; }
        public bool IsLast { get => isLast; set => isLast = value; }
        public int NeededStarsToGetActivateNextStage { get => neededStarsToGetActivateNextStage; set => neededStarsToGetActivateNextStage = value; }
        public bool Unlocked { get => unlocked; set => unlocked = value; }
        public List<Chapter> Chapters { get => chapters; set => chapters = value; }
    }
}
