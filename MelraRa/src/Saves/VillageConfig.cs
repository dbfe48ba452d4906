/*
 * Village state: bead count, buildings, interiors keyed by an int, guest and user chests, task and
 * quest counters, walking flags and skin choice.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Saves
{
    public class VillageConfig
    {
        public int beads;
        public List<BuildingData> buildings;
        public Dictionary<int, List<InteriorItemData>> buildingsInterior;
        public List<ChestData> guestChests;
        public List<ChestData> userChests;
        public int quantityTasks;
        public int questsCompleted;
        public bool haveUserChest;
        public int walkingTime;
        public bool canWalk;
        public bool selectedSkin;
        /// <summary>
        /// Defaults to skin 1; the collections above stay null until assigned.
        /// </summary>
        public int selectedSkinId = 1;
    }
}
