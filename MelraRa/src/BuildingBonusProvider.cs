/*
 * Chooses the bonuses a building grants from its Type and stores them on the building. A School
 * gets chat access. A Farmhouse or Herbalist's House gets villagers whose prefabs and spawn
 * positions come from inspector lists, indexed by the number in the building's name. The walking
 * trajectories come from VillagerTrajectoryManager. A type matching none of the three checks
 * leaves Bonuses unchanged.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class VillagerBonusData
{
	public GameObject[] vilaggerPrefabs;
	public Vector3[] villagerSpawnPositions;
}

public class BuildingBonusProvider : Singleton<BuildingBonusProvider>
{
	[SerializeField] private List<VillagerBonusData> farmhouseBonuses;

	//Бонус, заточенный под порядок создания домиков с Herbalists на Scene
	[SerializeField] public List<VillagerBonusData> herbalistBonuses;

    public void SetBonus(Building building)
    {
        if (building.Type.Contains("School"))
        {
            SetBuildingBonuses(building, new IBuildingBonus[]
            {
                new ChatAccessBonus()
            });
            return;
        }
        if (building.Type.Contains("Farmhouse"))
        {
            var fh = building.Name.Split(' ');
            // Name ends with the number taken from the GameObject name, e.g. '... 2', which gives
            // index 1, so the second list entry and farmer trajectory 1 are used; list entries are
            // ordered by that number starting at 1.
            var id = Convert.ToInt32(fh[fh.Length - 1]) - 1;
            SetBuildingBonuses(building, new IBuildingBonus[]
            {
                new VillagerBonus(farmhouseBonuses[id].vilaggerPrefabs, farmhouseBonuses[id].villagerSpawnPositions,
	                new Transform[][]{
		                Singleton<VillagerTrajectoryManager>.I.GetFarmerTrajectory(id)
	                })
            });
            return;
        }
        if(building.Type.Contains("Herbalist's House"))
        {
	        var hh = building.Name.Split(' ');
	        var id = Convert.ToInt32(hh[hh.Length - 1]) - 1; //1, 2, 3 Id домика
	        // Each herbalist house takes two consecutive trajectories: index 0 uses 0 and 1, index
	        // 2 uses 4 and 5.
	        SetBuildingBonuses(building,
		        new IBuildingBonus[]
		        {
			        new VillagerBonus(herbalistBonuses[id].vilaggerPrefabs, herbalistBonuses[id].villagerSpawnPositions,
						//Настройка траектории для каждого домика для анимации ходьбы
				        new Transform[][]
				        {
					        Singleton<VillagerTrajectoryManager>.I.GetHerbalistTrajectory(id*2),
					        Singleton<VillagerTrajectoryManager>.I.GetHerbalistTrajectory(id*2+1)
				        },
						2) // 2 - Кол-во травников
		        });
	        return;
        }
	}

	private void SetBuildingBonuses(Building building, IBuildingBonus[] buildingBonuses)
    {
        // Only replaces the array; Building applies it when IsBuild is next set to true.
        building.Bonuses = buildingBonuses;
    }
}
