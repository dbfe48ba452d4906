/*
 * Loads the server state of the interior that BuildingInteriorLoader created and handles buying
 * its items. When the loaded event arrives, it shows the loading panel and reads the building id
 * from PlayerPrefs. It copies price and bought state from the config into matching items on both
 * floors. It then fetches the bead balance, raises OnInit and hides the panel. Purchases go
 * through ConstructInterior, which refreshes the cached balance before reporting back.
 */
using System;
using UnityEngine;

public class BuildingInteriorController : Singleton<BuildingInteriorController>
{
	/// <summary>
	/// Raised only after both the config and the balance have arrived, so listeners such as
	/// FloorSwitch see items in their final active state and CanConstructInterior already has a
	/// balance.
	/// </summary>
	public static System.Action<BuildingInterior> OnInit;
	public int CurrentFloor { get; private set; } = 1;


    private int buildingId;
    private int beads;

    private void Start()
    {
        BuildingInteriorLoader.OnHouseInteriorLoaded += GetInteriorData;
    }

    private void OnDestroy()
    {
        BuildingInteriorLoader.OnHouseInteriorLoaded -= GetInteriorData;
    }

    public void GetInteriorData(BuildingInterior interior)
    {
        Singleton<UIPrimeController>.I.GoLoadingPanel(true);

        // Written by DoorTrigger before the interior scene loads; GetInt returns 0 when the key is
        // missing.
        buildingId = PlayerPrefs.GetInt("buildingId");
        //íàõîäæ. Id çäàíèÿ(Area), èç êàêîãî ìåñòà ïåðåøëè
        Api.VillageApi.GetBuildingInterior(buildingId, config =>
        {
	       //Èòåðàöèÿ data-êîíôèãà êîíêðåòíûõ çäàíèé  -> data-êîíêðåòíîãî çäàíèÿ
            for (int i = 0; i < interior.FirstFloorInteriorItems.Length; i++)
            {
                // Every config entry is checked for each item, so if two entries share an id the
                // later one wins; items with no entry keep their serialized price and built state.
                for (int j = 0; j < config.Count; j++) 
                {
                    if (interior.FirstFloorInteriorItems[i].Id == config[j].id)
                    {
						//Çàïèñûâàåì çàãðóæåííûå config ïàðàìåòðû
                        interior.FirstFloorInteriorItems[i].Price = config[j].price;
                        // Setting IsBuild activates or hides the item's GameObject, so unbought
                        // items vanish from the scene.
                        interior.FirstFloorInteriorItems[i].IsBuild = config[j].isBuy;
                    }
                }
            }
            for (int i = 0; i < interior.SecondFloorInteriorItems.Length; i++)
            {
                for (int j = 0; j < config.Count; j++)
                {
                    if (interior.SecondFloorInteriorItems[i].Id == config[j].id)
                    {
                        interior.SecondFloorInteriorItems[i].Price = config[j].price;
                        interior.SecondFloorInteriorItems[i].IsBuild = config[j].isBuy;
                    }
                }
            }

            Api.VillageApi.GetBalance(balance =>
            {
	            //Ïðè óñïåøíîé çàãðóçêå èíòåðüåð çäàíèÿ, åãî
	            //ÿíâëÿåòñÿ àêòèâíûì
                beads = balance.balance;
                OnInit?.Invoke(interior);
                Singleton<UIPrimeController>.I.GoLoadingPanel(false);
            });
        });
    }

    public bool CanConstructInterior(InteriorItem item)
    {
        // Equal counts pass: 100 beads against a price of 100 returns true; the cached balance is
        // used, not a fresh server value.
        if (beads >= item.Price) 
        {
            return true;
        }
        return false;
    }

    public int GetBeadsBalance() 
    {
        return beads;
    }

    public void ConstructInterior(InteriorItem item, Action<InteriorItem> callback)
    {
//Ïðè îáðàùåíèè ê APi ïðîèñõîäèò çàêóïêà àêòèòèé
        Api.VillageApi.ConstructInterior(buildingId, item, success =>
        {
            // On failure neither the balance nor the callback is touched, so the caller gets no
            // response.
            if (success)
            {
                Api.VillageApi.GetBalance(balance =>
                {
                    beads = balance.balance;
                    callback?.Invoke(item);
                });
            }
        });
    }

    public void SetCurrentFloor(int floor)
    {
        CurrentFloor = floor;
    }
}
