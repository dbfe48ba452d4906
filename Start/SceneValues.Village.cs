// The values the village, interior and bank scenes' files give their objects and the village jobs cannot run without.
using System;
using System.Collections.Generic;
using System.Linq;
using MelraRa.Helpers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.Characters.ThirdPerson;

sealed partial class SceneValues
{
    // The first scene's village panels and popups.
    static void VillagePanels(UIPrimeController prime)
    {
        // One popup panel per PopupType, named after it; the one with buttons labels two of them.
        var popups = Find<PopupController>();
        popups.warningPanels = Enum.GetNames(typeof(PopupType)).Select(n => (Popup)Named(popups.transform, n + "Popup", typeof(UIWarning))).ToArray();
        var buttons = (UIWarning)popups.warningPanels[(int)PopupType.Buttons];
        buttons.texts = new[] { "YesText", "NoText" }.Select(n => (TextMeshProUGUI)Named(buttons.transform, n, typeof(TextMeshProUGUI))).ToArray();
        // The building list's row; the skin and weather lists beside it, their rows with a labelled buy button.
        var construct = prime.buildingConstructPanel;
        Get<GameObject>(construct, "buildingItemPrefab").AddComponent<UIBuildingItem>();
        var skins = construct.GetComponent<UISkinSelectionPanel>();
        var weathers = construct.gameObject.AddComponent<UIWeatherSelectionPanel>();
        foreach (var row in new[] { Get<GameObject>(skins, "skinItemPrefab"), Get<GameObject>(weathers, "weatherItemPrefab") })
            Named(Get<Button>(row.AddComponent<UISkinItem>(), "buyButton").transform, "BuyText", typeof(TextMeshProUGUI));
        // The interior's floor toggles: the one switched on changes to its floor.
        var interior = prime.buildingInteriorPanel;
        Get<Toggle>(interior, "firstFloorToggle").onValueChanged.AddListener(on => { if (on) interior.ChangeFloor(1); });
        Get<Toggle>(interior, "secondFloorToggle").onValueChanged.AddListener(on => { if (on) interior.ChangeFloor(2); });
    }

    static void Village()
    {
        // The buildings, by the ids of the village config, each named after its type (a language key), faded in once
        // built, with a door into its interior.
        var construct = Find<BuildingConstructController>();
        var names = new[] { "School", "Farmhouse (1)", "Farmhouse (2)", "Farmhouse (3)", "Farmhouse (4)", "Barn (1)", "Barn (2)", "Farm", "TeacherHouse", "Market", "Warehouse (1)", "Warehouse (2)" };
        var ids = new[] { 1, 2, 3, 4, 5, 6, 7, 10, 13, 14, 15, 16 };
        Set(construct, "buildings", ids.Select((id, i) =>
        {
            var building = (Building)Named(construct.transform, names[i], typeof(Building), typeof(FadeInEffect));
            building.Id = id;
            Set(Named(building.transform, "Door", typeof(DoorTrigger)), "building", building);
            return building;
        }).ToArray());
        // The farmhouses stand in a row. Each one's farmer, a prefab that walks, comes out in front of it and walks his
        // route (an object whose children are its points): a square from where he comes out.
        var provider = Find<BuildingBonusProvider>();
        var farmer = Prefab(Named(provider.transform, "Farmer", typeof(Transform)).gameObject, typeof(VillagerMovement));
        var trajectories = Find<VillagerTrajectoryManager>();
        var bonuses = new List<VillagerBonusData>();
        var routes = new List<Transform>();
        for (var n = 1; n <= 4; n++)
        {
            var spawn = new Vector3(20f * n, 0f, 52f);
            construct.transform.Find($"Farmhouse ({n})").position = spawn + new Vector3(0f, 0f, 8f);
            bonuses.Add(new VillagerBonusData { vilaggerPrefabs = new[] { farmer }, villagerSpawnPositions = new[] { spawn } });
            var route = Named(trajectories.transform, $"FarmerRoute ({n})", typeof(Transform)).transform;
            route.position = spawn;
            foreach (var point in new[] { new Vector3(12f, 0f, 0f), new Vector3(12f, 0f, -12f), new Vector3(0f, 0f, -12f), Vector3.zero })
                Named(route, "Point", typeof(Transform)).transform.localPosition = point;
            routes.Add(route);
        }
        Set(provider, "farmhouseBonuses", bonuses);
        Set(trajectories, "farmerTrajectories", routes.ToArray());

        // The walking grandfather, a prefab: its manager, the player (tagged for the triggers) with its controls,
        // the hint's text, the quest panel's back button and the camera that follows him.
        var idle = Find<IdleToWalker>();
        var walker = Prefab(Get<GameObject>(idle, "walkingGrandpaPrefab"), typeof(SimpleGameManager)).GetComponent<SimpleGameManager>();
        walker.player.gameObject.AddComponent<ThirdPersonUserControl>();
        walker.player.gameObject.tag = "Player";
        Named(walker.windowsHint.transform, "WindowsHintText", typeof(TextMeshProUGUI));
        Get<TMP_Text>(walker.questPanel, "backText").transform.SetParent(Named(walker.questPanel.transform, "BackButton", typeof(Button)).transform, false);
        walker.cinemachineBrain.gameObject.AddComponent<Camera>();
        // The walk's map is saved hidden (M opens it). The corners of the ground that it shows, around the school and the
        // walk's start.
        Get<GameObject>(walker, "mapPanel").SetActive(false);
        var bounds = Find<Billiard.Bounds>();
        Get<Transform>(bounds, "lower").position = new Vector3(-100f, 0f, -100f);
        Get<Transform>(bounds, "upper").position = new Vector3(100f, 0f, 100f);

        // The quests about the village, by the ids the backend counts.
        var quests = Find<QuestController>();
        Set(quests, "quests", Enumerable.Range(1, 8).Select(id =>
        {
            var quest = (Quest)Named(quests.transform, "Quest" + id, typeof(Quest));
            quest.id = id;
            return quest;
        }).ToList());

        // Where chests may stand, and the chest itself, opened by its animation.
        var chests = Find<ChestController>();
        Set(chests, "spawnPositions", Enumerable.Range(1, 3).Select(i => Named(chests.transform, "ChestPlace " + i, typeof(Transform)).transform).ToArray());
        Prefab(Get<GameObject>(chests, "chestPrefab"), typeof(Chest), typeof(Animator));

        // The summer village's weathers, each shown by its effect and heard during a walk.
        var weather = Find<WeatherController>();
        Set(weather, "seasons", new[]
        {
            new SeasonWeatherSet { seasonId = "Summer", defaultPreset = Weather(weather, "Sunny"), available = new List<WeatherPreset> { Weather(weather, "Rain"), Weather(weather, "Fog") } }
        });

        // The ATM: its manager, and its screen, a prefab of pages that go back to the menu. Its first page is the
        // login; the shop's rows show store products.
        var atm = Find<AtmLoader>();
        var bank = typeof(BankUIManager).Assembly;
        Named(atm.transform, "AtmManager", bank.GetType("Bank.AtmManager"));
        var ui = Prefab(atm.uiPrefab, typeof(BankUIManager)).GetComponent<BankUIManager>();
        var menu = (UIPage)Named(ui.transform, "BankMenuPage", typeof(BankMenuPage));
        ui.startPage.name = "LoginPage";
        foreach (var page in new[] { ui.startPage, menu }.Concat(new[] { "BankShopPage", "Bank.CartPage", "Bank.ProductView", "Bank.TransactionAccPage",
            "Bank.TransactionAmountPage", "Bank.TransactionNotePage", "Bank.ChargePage", "Bank.CashPage" }.Select(n => (UIPage)Named(ui.transform, n.Replace("Bank.", ""), bank.GetType(n)))))
        {
            foreach (var link in new[] { page.previousPage, page.nextPage }.Where(p => p != null))
                DestroyImmediate(link.gameObject);
            page.previousPage = page == menu || page == ui.startPage ? null : menu;
            page.nextPage = null;
        }
        var store = ui.GetComponentInChildren<BankShopPage>(true).productList.virtualList;
        store.prefab = Named(store.transform, "ProductRow", typeof(Bank.ProductUI)).gameObject;
        store.prefab.GetComponent<Bank.ProductUI>().mode = Bank.ProductMode.StoreView;
        var cart = ui.GetComponentInChildren<CartProductList>(true).virtualList;
        cart.prefab = Named(cart.transform, "CartRow", typeof(Bank.CartProductUI)).gameObject;
    }

    // The Soroban and school scenes' skin manager: the grandfather's skins, in the order of their ids (the character is put in
    // his chosen skin as the scene starts, before the village loads).
    static void Skins()
    {
        var skins = Find<SkinManager>();
        Set(skins, "skinPrefabs", new[] { "Standard", "NewYear", "Samurai" }.Select(n => Prefab(Named(skins.transform, n, typeof(Transform)).gameObject)).ToList());
    }

    static void HouseInterior()
    {
        // The interiors that the loader makes by the building's id, with their furniture by the catalogue's ids; the last
        // farmer's house has two floors.
        var loader = Find<BuildingInteriorLoader>();
        var furniture = new Dictionary<int, int> { { 2, 6 }, { 3, 7 }, { 4, 7 }, { 5, 10 }, { 13, 5 } };
        Set(loader, "houseInteriors", furniture.Select(p => Interior(loader.transform, p.Key, p.Value, p.Key == 5 ? 5 : p.Value)).ToArray());
        // The screen's button labels. The player walks the interior, with his body and camera, only after the switch,
        // and his stop button ends the walk.
        var ui = Find<UIHouseInterior>();
        foreach (var name in new[] { "exitButton", "interiorButton", "exploreButton" })
            Named(Get<Button>(ui, name).transform, name + "Text", typeof(TextMeshProUGUI));
        var view = Get<ViewSwitcherInterior>(ui, "viewSwitcher");
        var player = Get<PlayerMovementInterior>(view, "player");
        player.gameObject.AddComponent<Rigidbody>();
        Get<Button>(player, "stopWolkButton").onClick.AddListener(ui.StopWalk);
        player.gameObject.SetActive(false);
        Get<GameObject>(view, "playerCamera").SetActive(false);
    }

    static BuildingInterior Interior(Transform parent, int buildingId, int items, int firstFloor)
    {
        var interior = Prefab(Named(parent, "Interior " + buildingId, typeof(BuildingInterior)).gameObject).GetComponent<BuildingInterior>();
        Set(interior, "buildingId", buildingId);
        var floors = new[] { "FirstFloor", "SecondFloor" }.Select(n => Named(interior.transform, n, typeof(Transform)).transform).ToArray();
        var all = Enumerable.Range(1, items).Select(id =>
        {
            var item = (InteriorItem)Named(floors[id <= firstFloor ? 0 : 1], "Item " + id, typeof(InteriorItem));
            item.Id = id;
            item.Floor = id <= firstFloor ? 1 : 2;
            return item;
        }).ToArray();
        interior.FirstFloorInteriorItems = all.Where(i => i.Floor == 1).ToArray();
        interior.SecondFloorInteriorItems = all.Where(i => i.Floor == 2).ToArray();
        return interior;
    }

    static WeatherPreset Weather(WeatherController weather, string id)
    {
        var effect = new GameObject(id + "Effect");
        effect.transform.SetParent(weather.transform, false);
        effect.SetActive(false);
        return new WeatherPreset { id = id, displayNameKey = id + "WeatherText", effect = effect, audio = new AudioClip { name = id } };
    }

    static Component Named(Transform parent, string name, params Type[] types)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return types.Select(go.AddComponent).ToArray()[0];
    }

    // A prefab is no scene object: kept under an inactive holder, it gets no messages, and its copies start active.
    static GameObject Prefab(GameObject go, params Type[] types)
    {
        var holder = new GameObject(go.name + " (prefab)");
        holder.SetActive(false);
        holder.transform.SetParent(go.transform.parent, false);
        go.transform.SetParent(holder.transform, false);
        foreach (var type in types)
            go.AddComponent(type);
        return go;
    }
}
