/*
 * Keeps the village's buildings, bead balance and walk-timer values in step with the server
 * config. UpdateConfig runs on Start. It shows the loading panel, fetches the config, and then
 * applies bonuses, buildings, chests and walk times inside one callback before passing the config
 * to the caller. UpdateBuilding stores the config in _config, so UpdateChests, UpdateWalkingTime
 * and the bead methods read the most recently fetched data and depend on that step having run.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;

public class BuildingConstructController : Singleton<BuildingConstructController>
{
    [SerializeField] private Building[] buildings;
    private Saves.VillageConfig _config;
    /// <summary>
    /// Cap that AddBeads clamps to. UpgradeMaxBeadsCount raises it for this instance only.
    /// </summary>
    private int maxBeadsCount = 3000;
#region MonoBehaviour
    void Start()
    {
        UpdateConfig();
        Singleton<BuildingSigns>.I?.OnLanguageChange();
    }
#endregion

    #region Public Metods
    public void UpdateConfig(System.Action<Saves.VillageConfig> callback = null)
    {
        Singleton<UIPrimeController>.I.GoLoadingPanel(true);
        Api.VillageApi.GetConfig(delegate(Saves.VillageConfig config)
        {
            Singleton<UIPrimeController>.I.GoLoadingPanel(false);
            UpdateVillageBonuses();
            UpdateBuilding(config);
            UpdateChests();
            UpdateWalkingTime();
            
            callback?.Invoke(config);
        });
    }

    /// <summary>
    /// Matches config entries to local buildings by Id and copies over the price, the built and
    /// available flags and the prerequisite ids. Afterwards, any building whose Price is -1 is
    /// dropped and the array is rebuilt from what remains. A null building list still stores the
    /// config but leaves the array untouched.
    /// </summary>
    private void UpdateBuilding(Saves.VillageConfig config)
    {
        _config = config;
        if (config.buildings == null) return;

        // ToDictionary throws if two buildings share an Id.
        var dictById = buildings.ToDictionary(x => x.Id);
        
        foreach (var b in config.buildings)
        {
            if (dictById.TryGetValue(b.id, out var building))
            {
                building.Price       = b.price;
                building.IsBuild     = b.isBuild;
                building.IsAvailable = b.isAvailable;
                building.RequiredIds = b.required_ids;
                MapRequiredBuildings(building, dictById);
            }
        }
        
        // Keys are copied with ToList first, because the dictionary can't be modified while it is
        // being enumerated.
        var restKeys = dictById
            .Where(kv => kv.Value.Price == -1)
            .Select(kv => kv.Key)
            .ToList();

        foreach (var id in restKeys)
        {
            dictById.Remove(id);
        }

        buildings = dictById.Values.ToArray();
    }
    
    /// <summary>
    /// Guests get one spawn attempt for each guest chest in the config. Other players get a single
    /// chest with id "1" and 0 beads, and only when haveUserChest is set.
    /// </summary>
    public void UpdateChests()
    {
        if (Singleton<Session>.I.IsGuest)
        {
            if (_config.guestChests == null) return;

            for (int i = 0; i < _config.guestChests.Count; i++)
            {
                Singleton<ChestController>.I.TryToSpawn(_config.guestChests[i].id, _config.guestChests[i].beads);
            }
        }
        else
        {
            if (_config.haveUserChest)
            {
                var c = new ChestData("1", 0);
                Singleton<ChestController>.I?.TryToSpawn(c.id, c.beads);
            }
        }
    }

    public void UpdateVillageBonuses()
    {
        foreach (var building in buildings)
        {
            if(building != null)
            {
                Singleton<BuildingBonusProvider>.I?.SetBonus(building);
            }
        }
    }

    /// <summary>
    /// Resolves prerequisite ids to buildings and skips ids with no match, so RequiredIds {2, 7}
    /// with only 2 known yields a one-element array. Null or empty ids give an empty array rather
    /// than null.
    /// </summary>
    public void MapRequiredBuildings(Building building, Dictionary<int, Building> buildingById) 
    {
        if (building.RequiredIds == null || building.RequiredIds.Length == 0)
        {
            building.RequiredBuildings = new Building[0];
            return;
        }
        
        building.RequiredBuildings = building.RequiredIds
            .Select(id =>  buildingById.TryGetValue(id, out var b) ? b : null)
            .Where(b => b != null)
            .ToArray();
    }

    /// <summary>
    /// The callback runs only on success; a failed request invokes nothing.
    /// </summary>
    public void ConstructBuilding(Building building, System.Action<Building> callback)
    {
        Api.VillageApi.ConstructBuilding(building, (bool success) =>
        {
            if(success)
            {
                callback?.Invoke(building);
            }
        });
    }

    public int GetBeadsBalance()
    {
        return _config.beads;
    }

    /// <summary>
    /// Clamps the addition so the balance stays within maxBeadsCount: with 2900 beads and a 3000
    /// cap, adding 250 sends only 100. The local balance changes only when the follow-up GetConfig
    /// returns.
    /// </summary>
    public void AddBeads(int beads)
    {
        if(_config.beads >= maxBeadsCount)
        {
            return;
        }

        int addBeads = beads;
        if(_config.beads + beads > maxBeadsCount)
        {
            addBeads =  maxBeadsCount - _config.beads;
        }

        Api.VillageApi.AddBeads(addBeads);
        Api.VillageApi.GetConfig(config => _config = config);
    }

    public void UpgradeMaxBeadsCount(int additionalCount) => maxBeadsCount += additionalCount;

    public bool CanConstructBuilding(Building building)
    {
        return _config.beads >= building.Price;
    }

    /// <summary>
    /// An unknown id returns false.
    /// </summary>
    public bool IsBuildingconstructed(int id)
    {
        return buildings.FirstOrDefault(x => x.Id == id)?.IsBuild ?? false;
    }

    public Building[] GetBuildings() => buildings;

    /// <summary>
    /// questsCompletedToday is set when the stats request returns, which is after the other three
    /// values.
    /// </summary>
    public void UpdateWalkingTime()
    {
        WalkTimerController.quantityTasks = _config.quantityTasks;
        WalkTimerController.timerSeconds = _config.walkingTime;
        WalkTimerController.canWalk = _config.canWalk;
        Api.VillageApi.GetQuestsStats(res => WalkTimerController.questsCompletedToday = res.today);
    }
#endregion
}
