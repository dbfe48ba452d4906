/*
 * Keeps the village state in the local save file: buildings, interior items, bead balance, chests,
 * completed quests and skin choice. Results are returned through callbacks. Init rebuilds a fixed
 * catalogue of buildings and of interior items per building id, and makes sure the save has
 * village and offlineConfig. It then seeds empty saved lists from the catalogue or refreshes
 * existing ones, and saves. Most public methods call Init first, then read or change
 * currentSave.offlineConfig (or currentSave.village for students) and save again. Chests live in
 * two lists, one for guests and one for other users, chosen by Session.I.IsGuest.
 */
using System.Collections.Generic;
using System.Linq;
using Api.Types;
using Saves;
using UnityEngine;

namespace Api.Village
{
    internal static class OfflineStore
    {
        /// <summary>
        /// Building catalogue, built anew by every Init call. When the save had no buildings, Init
        /// stores this very list in the save, so until the next Init it and the saved list are the
        /// same object.
        /// </summary>
        public static List<BuildingData> buildings;
        /// <summary>
        /// Interior items keyed by building id; item ids restart at 1 in each list. After Init it
        /// holds the fixed catalogue only while the save had no interiors; otherwise UpdateInterior
        /// replaces it with copies of the saved items, bought flags included.
        /// </summary>
        public static Dictionary<int, List<InteriorItemData>> interiorItemData;

        /// <summary>
        /// Every read calls SaveManager.InitSaveFile before returning SaveManager.currentSave, so
        /// callers need no separate setup, and one method may trigger it many times.
        /// </summary>
        public static SaveFile currentSave
        {
            get
            {
                SaveManager.InitSaveFile();
                return SaveManager.currentSave;
            }
        }

        public static void Init()
        {
            // The trailing array lists the ids a building requires, which
            // CalculateBuildingsAvailability later reads as required_ids. For example, 10 requires
            // 2, 3, 4 and 5, and 13 requires 6 and 7, while id 1 has none. Ids are matched by
            // value, so they need not be contiguous.
            var buildingsData = new List<BuildingData>();

            buildingsData.Add(new BuildingData(1, "Школа", 100, false, true, null));

            buildingsData.Add(new BuildingData(2, "Дом фермера", 500, false, false, new []{1}));
            buildingsData.Add(new BuildingData(3, "Дом фермера", 500, false, false, new []{1}));
            buildingsData.Add(new BuildingData(4, "Дом фермера", 500, false, false, new []{1}));
            buildingsData.Add(new BuildingData(5, "Дом фермера", 500, false, false, new []{1}));

            buildingsData.Add(new BuildingData(6, "Сарай фермера", 1000, false, false, new []{10}));
            buildingsData.Add(new BuildingData(7, "Сарай фермера", 1000, false, false, new []{10}));

            buildingsData.Add(new BuildingData(10, "Ферма", 700, false, false, new []{2, 3, 4, 5}));

            buildingsData.Add(new BuildingData(13, "Дом вчителя", 1500, false, false, new []{6, 7}));
            buildingsData.Add(new BuildingData(14, "Ринок", 2000, false, false, new []{13}));
            buildingsData.Add(new BuildingData(15, "Склад", 2500, false, false, new []{14}));
            buildingsData.Add(new BuildingData(16, "Склад", 2500, false, false, new []{14}));

            buildings = buildingsData;
            
            // Every catalogue item starts at price 100 with the last argument false, which is the
            // position UpdateInterior fills from isBuy. Dictionary.Add throws on a repeated key,
            // so each building id may appear only once here.
            var interiorData = new Dictionary<int, List<InteriorItemData>>();
            
            interiorData.Add(2, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Ліжко", 100, false),
                new InteriorItemData(2, "Комод", 100, false),
                new InteriorItemData(3, "Комод", 100, false),
                new InteriorItemData(4, "Перегородка", 100, false),
                new InteriorItemData(5, "Стіл", 100, false),
                new InteriorItemData(6, "Ваза", 100, false)
            });

            interiorData.Add(3, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Ліжко", 100, false),
                new InteriorItemData(2, "Перегородка", 100, false),
                new InteriorItemData(3, "Сундук", 100, false),
                new InteriorItemData(4, "Сундук", 100, false),
                new InteriorItemData(5, "Картина", 100, false),
                new InteriorItemData(6, "Стіл", 100, false),
                new InteriorItemData(7, "Комод", 100, false)
            });

            interiorData.Add(4, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Ліжко", 100, false),
                new InteriorItemData(2, "Вазон", 100, false),
                new InteriorItemData(3, "Перегородка ", 100, false),
                new InteriorItemData(4, "Ширма", 100, false),
                new InteriorItemData(5, "Стійка для кімоно", 100, false),
                new InteriorItemData(6, "Статуя", 100, false),
                new InteriorItemData(7, "Книжкова полиця", 100, false)
            });

            interiorData.Add(5, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Перегородка", 100, false),
                new InteriorItemData(2, "Стіл", 100, false),
                new InteriorItemData(3, "Книдкова шафа", 100, false),
                new InteriorItemData(4, "Стіл", 100, false),
                new InteriorItemData(5, "Бонсай", 100, false),
                new InteriorItemData(6, "Ліхтар", 100, false),
                new InteriorItemData(7, "Ваза", 100, false),
                new InteriorItemData(8, "Бонсай", 100, false),
                new InteriorItemData(9, "Ваза", 100, false),
                new InteriorItemData(10, "Декорація", 100, false)
            });

            interiorData.Add(13, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Ліхтар", 100, false),
                new InteriorItemData(2, "Ліхтар", 100, false),
                new InteriorItemData(3, "Стіл", 100, false),
                new InteriorItemData(4, "П'єдистал", 100, false),
                new InteriorItemData(5, "Стенд для мечів", 100, false)
            });

            interiorData.Add(17, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Гак для каміна", 100, false),
                new InteriorItemData(2, "Cундук", 100, false),
                new InteriorItemData(3, "Прядало", 100, false),
                new InteriorItemData(4, "Комод", 100, false),
                new InteriorItemData(5, "Парасолька", 100, false),
                new InteriorItemData(6, "Ваза", 100, false),
                new InteriorItemData(7, "світильник", 100, false),
                new InteriorItemData(8, "Ліжко", 100, false),
                new InteriorItemData(9, "Ширма", 100, false),
                new InteriorItemData(10, "Перегородка", 100, false),
                new InteriorItemData(11, "Писемний стіл", 100, false),
                new InteriorItemData(12, "Стенд для мечів", 100, false)
            });

            interiorData.Add(18, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Гак для каміна", 100, false),
                new InteriorItemData(2, "Cундук", 100, false),
                new InteriorItemData(3, "Прядало", 100, false),
                new InteriorItemData(4, "Комод", 100, false),
                new InteriorItemData(5, "Сундук", 100, false),
                new InteriorItemData(6, "Плакат", 100, false),
                new InteriorItemData(7, "Ліжко", 100, false),
                new InteriorItemData(8, "Ширма ", 100, false),
                new InteriorItemData(9, "Писемний стіл", 100, false),
                new InteriorItemData(10, "Статуя ", 100, false),
                new InteriorItemData(11, "Книжкова шафа", 100, false)
            });

            interiorData.Add(19, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Стіл", 100, false),
                new InteriorItemData(2, "Комод", 100, false),
                new InteriorItemData(3, "Полиці", 100, false),
                new InteriorItemData(4, "Килим", 100, false),
                new InteriorItemData(5, "Плакат", 100, false),
                new InteriorItemData(6, "Шкаф для книг", 100, false),
                new InteriorItemData(7, "Ліжко", 100, false)
            });

            interiorData.Add(20, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Перегородка", 100, false),
                new InteriorItemData(2, "Килим", 100, false),
                new InteriorItemData(3, "Ліжко", 100, false),
                new InteriorItemData(4, "Писемний стіл", 100, false),
                new InteriorItemData(5, "Бонсай 1", 100, false),
                new InteriorItemData(6, "П'єдистал", 100, false),
                new InteriorItemData(7, "Комод 1", 100, false),
                new InteriorItemData(8, "Комод 2", 100, false),
                new InteriorItemData(9, "Статуя", 100, false),
                new InteriorItemData(10, "Бонсай 2", 100, false),
                new InteriorItemData(11, "Стійка для кімоно", 100, false),
                new InteriorItemData(12, "Статуя 2", 100, false),
                new InteriorItemData(13, "Місце медитації", 100, false)
            });

            interiorData.Add(21, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Книжкова полиця 1", 100, false),
                new InteriorItemData(2, "Книжкова полиця 2", 100, false),
                new InteriorItemData(3, "Книжкова полиця 3", 100, false),
                new InteriorItemData(4, "Стіл", 100, false),
                new InteriorItemData(5, "Книжкова полиця", 100, false),
                new InteriorItemData(6, "Шафа", 100, false),
                new InteriorItemData(7, "Стіл", 100, false),
                new InteriorItemData(8, "Сундук", 100, false),
                new InteriorItemData(9, "Ваза", 100, false),
                new InteriorItemData(10, "Плакат 1", 100, false),
                new InteriorItemData(11, "Плакат 2", 100, false)
            });

            interiorData.Add(22, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Комод", 100, false),
                new InteriorItemData(2, "Картина", 100, false),
                new InteriorItemData(3, "Тумба для взуття", 100, false),
                new InteriorItemData(4, "Cтатуя", 100, false),
                new InteriorItemData(5, "Книжкова полиця ", 100, false),
                new InteriorItemData(6, "Cтіл", 100, false),
                new InteriorItemData(7, "Декорація на стіну", 100, false),
                new InteriorItemData(8, "Стенд для катан", 100, false),
                new InteriorItemData(9, "Стенд для обладунків", 100, false),
                new InteriorItemData(10, "Перегородка", 100, false),
                new InteriorItemData(11, "Писемний стіл", 100, false),
                new InteriorItemData(12, "Ширма", 100, false),
                new InteriorItemData(13, "Ліжко", 100, false),
                new InteriorItemData(14, "Бонсай", 100, false),
                new InteriorItemData(15, "Картина", 100, false),
                new InteriorItemData(16, "Килим", 100, false)
            });

            interiorData.Add(24, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Килим", 100, false),
                new InteriorItemData(2, "Стенд для катан", 100, false),
                new InteriorItemData(3, "Стенд для обладунків", 100, false),
                new InteriorItemData(4, "Стенд для кімоно", 100, false),
                new InteriorItemData(5, "Ваза 1", 100, false),
                new InteriorItemData(6, "Ваза 2", 100, false),
                new InteriorItemData(7, "Книжкова полиця", 100, false),
                new InteriorItemData(8, "Комод", 100, false),
                new InteriorItemData(9, "Полиця", 100, false),
                new InteriorItemData(10, "Вазон", 100, false),
                new InteriorItemData(11, "Плакат", 100, false)
            });

            interiorData.Add(28, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Коробка для пожертв", 100, false),
                new InteriorItemData(2, "Плакат 1", 100, false),
                new InteriorItemData(3, "Плакат 2", 100, false),
                new InteriorItemData(4, "Стенд з бюстом", 100, false),
                new InteriorItemData(5, "Світильник 1", 100, false),
                new InteriorItemData(6, "Світильник 2", 100, false)
            });

            interiorData.Add(29, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Стенд зі статуєю", 100, false),
                new InteriorItemData(2, "Ваза 1", 100, false),
                new InteriorItemData(3, "Ваза 2", 100, false),
                new InteriorItemData(4, "Сундук", 100, false),
                new InteriorItemData(5, "Перегородка 1", 100, false),
                new InteriorItemData(6, "Перегородка 2", 100, false),
                new InteriorItemData(7, "Світильники", 100, false),
                new InteriorItemData(8, "Плакати", 100, false),
                new InteriorItemData(9, "Забутони", 100, false)
            });

            interiorData.Add(30, new List<InteriorItemData>
            {
                new InteriorItemData(1, "П'єдестал 1", 100, false),
                new InteriorItemData(2, "П'єдестал 2", 100, false),
                new InteriorItemData(3, "Килим", 100, false),
                new InteriorItemData(4, "Світильник", 100, false),
                new InteriorItemData(5, "Світильник", 100, false),
                new InteriorItemData(6, "Стіл", 100, false),
                new InteriorItemData(7, "Стенд для кімоно", 100, false),
                new InteriorItemData(8, "Артефакт 1: рунічна статуя", 100, false),
                new InteriorItemData(9, "Артефакт 2 : Стародавнє святилище", 100, false),
                new InteriorItemData(10, "Артефакт 3: Статуя охоронця", 100, false),
                new InteriorItemData(11, "Артефакт 4: Містична скриня", 100, false),
                new InteriorItemData(12, "Артефакт 5: Стародавній ліхтар", 100, false),
            });

            interiorData.Add(11, new List<InteriorItemData>
            {
                new InteriorItemData(1, "Писемний стіл", 100, false),
                new InteriorItemData(2, "Книжкова шафа", 100, false),
                new InteriorItemData(3, "Комод", 100, false),
                new InteriorItemData(4, "Стіл", 100, false),
                new InteriorItemData(5, "Стенд для кімоно", 100, false),
                new InteriorItemData(6, "Плакат", 100, false),
                new InteriorItemData(7, "Світильник", 100, false),
                new InteriorItemData(8, "Ліжко", 100, false),
                new InteriorItemData(9, "Килим", 100, false),
            });

            interiorItemData = interiorData;
            
            // Both configs must exist because later methods, such as the skin accessors,
            // dereference village and offlineConfig without their own null checks.
            if (currentSave.village == null)
            {
                currentSave.village = new VillageConfig();
            }

            if (currentSave.offlineConfig == null)
            {
                currentSave.offlineConfig = new VillageConfig();
            }

            // A missing or empty saved list takes the whole catalogue. Otherwise only price and
            // required ids are copied onto saved buildings with matching ids, so their built state
            // survives. Catalogue buildings absent from the save are not added, and saved
            // buildings absent from the catalogue stay.
            if (currentSave.offlineConfig.buildings == null || currentSave.offlineConfig.buildings.Count == 0)
            {
                currentSave.offlineConfig.buildings = buildings;
            }
            else
            {
                foreach (var buildingData in buildings)
                {
                    UpdateBuilding(buildingData.id, buildingData.price, buildingData.required_ids);
                }
            }

            // Interiors follow the same rule. An empty save takes the catalogue dictionary itself,
            // shared with interiorItemData. A filled one is kept as it is and only copied back
            // into interiorItemData, so catalogue changes do not reach an existing save.
            if (currentSave.offlineConfig.buildingsInterior == null || currentSave.offlineConfig.buildingsInterior.Count == 0)
            { 
                currentSave.offlineConfig.buildingsInterior = interiorItemData;
            }
            else
            {
                UpdateInterior();
            }
            
            // Init always ends in a save, so even read-only calls such as GetBalance write the
            // save file.
            Save();
        }

        /// <summary>
        /// Only an entry already in the save is changed, and an unknown id is ignored. The array
        /// reference is stored, not copied. It neither initialises nor saves, so it expects
        /// offlineConfig.buildings to exist and relies on the caller to save, as Init does.
        /// </summary>
        public static void UpdateBuilding(int buildingId, int newPrice, int[] requiredIds)
        {
            var building = currentSave.offlineConfig.buildings.FirstOrDefault(b => b.id == buildingId);
            if (building != null)
            {
                building.price = newPrice;
                building.required_ids = requiredIds;
            }
        }

        public static void GetConfig(System.Action<bool, VillageConfig> callback)
        {
            // The callback always receives true and the config object held by the save, so changes
            // it makes to that object stay in memory and are written by the next save.
            Init();
            callback?.Invoke(true, currentSave.offlineConfig);
        }

        public static void GetBalance(System.Action<UserBalance> callback)
        {
            Init();
            callback?.Invoke(new UserBalance() { balance = currentSave.offlineConfig.beads });
        }

        public static void GetBuildingInterior(int id, System.Action<List<InteriorItemData>> callback)
        {
            Init();
            // The indexer throws KeyNotFoundException for an id with no list in interiorItemData.
            // Because Init re-copies the saved interiors first, the list reflects purchases made
            // through ConstructBuildingInterior.
            callback?.Invoke(interiorItemData[id]);
        }

        public static void UpdateInterior()
        {
            // Builds a fresh dictionary of new InteriorItemData objects from the saved interiors,
            // so editing the returned lists does not touch the save, and keys present only in the
            // catalogue disappear. It expects buildingsInterior to be non-null, which Init checks
            // before calling it.
            interiorItemData = new Dictionary<int, List<InteriorItemData>>();
            foreach (var ite in currentSave.offlineConfig.buildingsInterior)
            {
                var items = new List<InteriorItemData>(ite.Value.Count);
                foreach (var it in ite.Value)
                {
                    items.Add(new InteriorItemData(it.id, it.name, it.price, it.isBuy));
                }

                interiorItemData.Add(ite.Key, items);
            }
        }

        public static void CompleteQuest()
        {
            Init();
            // The counter lives only in offlineConfig and is what GetQuestsStats and
            // GetWalkingTime report.
            currentSave.offlineConfig.questsCompleted++;
            Save();
        }

        public static void ResetCompletedQuests()
        {
            Init();
            currentSave.offlineConfig.questsCompleted = 0;
            Save();
        }

        /// <summary>
        /// The saved quests in their stored order; the first one not completed is the active one.
        /// </summary>
        public static void GetQuests(System.Action<List<QuestData>> callback)
        {
            Init();
            // Init does not create currentSave.quests, so it must already exist. When every quest
            // is completed, next is null and no entry is marked active. The match uses reference
            // equality, so only that one object is flagged.
            var next = currentSave.quests.FirstOrDefault(q => !q.isCompleted);
            callback?.Invoke(currentSave.quests.ConvertAll(q => new QuestData(q.id, q == next, q.isCompleted)));
        }

        public static void GetQuestsStats(System.Action<QuestStatistics> callback)
        {
            Init();
            // Only the completed count comes from the save; the first and last arguments are fixed
            // values.
            var response = new QuestStatistics(0, currentSave.offlineConfig.questsCompleted, string.Empty);
            callback?.Invoke(response);
        }

        public static void GetUserChests(System.Action<bool, List<ChestData>> callback)
        {
            Init();
            // Always passes the userChests list, whatever the session type, and it may be null
            // when no chest was ever added there.
            callback?.Invoke(true, currentSave.offlineConfig.userChests);
        }

        // Добавление амулетов на баланс
        public static void AddBeads(int amount, System.Action<bool> callback)
        {
            Init();
            // The amount is added as given, so a negative value lowers the balance; the callback
            // always receives true after the save.
            currentSave.offlineConfig.beads += amount;
            Save();
            callback?.Invoke(true);
        }

        public static void AddOrIncreaseBeadsForChest(string id, int beads, System.Action<bool> callback = null)
        {
            // Does not call Init, so offlineConfig must already exist. When the session's list is
            // missing or empty, a chest with the given id is created. Otherwise the beads go to
            // IncreaseBeadsForRandomChest, the id is not used, and the callback gets true.
            if (Session.I.IsGuest)
            {
                if (currentSave.offlineConfig.guestChests == null || currentSave.offlineConfig.guestChests.Count == 0)
                {
                    AddChest(id, beads, callback);
                }
                else
                {
                    IncreaseBeadsForRandomChest(beads);
                    callback?.Invoke(true);
                }
            }
            else
            {
                if (currentSave.offlineConfig.userChests == null || currentSave.offlineConfig.userChests.Count == 0)
                {
                    AddChest(id, beads, callback);
                }
                else
                {
                    IncreaseBeadsForRandomChest(beads);
                    callback?.Invoke(true);
                }
            }
        }

        // Добавление сундука
        public static void AddChest(string id, int beads, System.Action<bool> callback)
        {
            Init();
            // Chest ids are not checked for duplicates, so a repeated id adds a second chest, and
            // ChestOpen then finds the first one. Lists are created lazily with capacity 1.
            if (Session.I.IsGuest)
            {
                if (currentSave.offlineConfig.guestChests == null)
                {
                    currentSave.offlineConfig.guestChests = new List<ChestData>(1);
                }
                currentSave.offlineConfig.guestChests.Add(new ChestData(id, beads));
            }
            else
            {
                if (currentSave.offlineConfig.userChests == null)
                {
                    currentSave.offlineConfig.userChests = new List<ChestData>(1);
                }
                currentSave.offlineConfig.userChests.Add(new ChestData(id, beads));
            }

            Save();
            callback?.Invoke(true);
        }

        public static void IncreaseBeadsForRandomChest(int beads)
        {
            Init();
            var chests = currentSave.offlineConfig.guestChests;
            // When the list read here is missing or empty, AddChest creates a chest with a fresh
            // Guid id and saves, and nothing else happens.
            if (chests == null || chests.Count == 0)
            {
                AddChest(System.Guid.NewGuid().ToString(), beads, null);
                return;
            }

            // UnityEngine.Random.Range with int arguments excludes the maximum, so with 3 chests
            // the index is 0, 1 or 2.
            var randomChestIndex = Random.Range(0, chests.Count);
            var randomChest = currentSave.offlineConfig.guestChests[randomChestIndex];
            // The chest is looked up again by id, so if two chests share that id the first one
            // receives the beads.
            currentSave.offlineConfig.guestChests.FirstOrDefault(x => x.id == randomChest.id).beads += beads;
            Save();
        }

        // Открытие сундука
        public static void ChestOpen(string id, System.Action<ChestOpenData> callback = null)
        {
            Init();
            if (Session.I.IsGuest)
            {
                // FindIndex gives -1 for an unknown id, and the indexer then throws before the
                // balance changes.
                var index = currentSave.offlineConfig.guestChests.FindIndex(x => x.id == id);
                currentSave.offlineConfig.beads += currentSave.offlineConfig.guestChests[index].beads;
                // The callback runs before the chest is removed and before the save, so code
                // inside it still sees the chest in the list and the new balance only in memory.
                callback?.Invoke(new ChestOpenData()
                {
                    earnedCoins = currentSave.offlineConfig.guestChests[index].beads
                });
                currentSave.offlineConfig.guestChests.RemoveAt(index);
            }
            else
            {
                var index = currentSave.offlineConfig.userChests.FindIndex(x => x.id == id);
                currentSave.offlineConfig.beads += currentSave.offlineConfig.userChests[index].beads;
                callback?.Invoke(new ChestOpenData()
                {
                    earnedCoins = currentSave.offlineConfig.userChests[index].beads
                });
                currentSave.offlineConfig.userChests.RemoveAt(index);
            }
            Save();
        }

        private static void Save()
        {
            // Goes through currentSave, so the save file is made ready again before writing.
            currentSave.Save();
        }

        public static void UpdateBuilding(List<BuildingData> buildingDataList)
        {
            Init();
            // Stores the caller's list object itself. The next Init still overwrites price and
            // required ids of matching entries from the catalogue, and an empty list is replaced
            // by the catalogue.
            currentSave.offlineConfig.buildings = buildingDataList;
            Save();
        }

        public static void ConstructBuilding(Building building)
        {
            Init();
            // The price is taken without comparing it to the balance, so beads can become
            // negative.
            currentSave.offlineConfig.beads -= building.Price;
            var savedBuilding = currentSave.offlineConfig.buildings?.Find(x => x.id == building.Id);
            // An existing entry only gets isBuild set; a building not yet in the save is added as
            // a new entry built from its id, type, price and required ids.
            if (savedBuilding != null)
            {
                savedBuilding.isBuild = true;
            }
            else
            {
                if (currentSave.offlineConfig.buildings == null)
                {
                    currentSave.offlineConfig.buildings = new List<BuildingData>();
                }

                savedBuilding = new BuildingData(building.Id, building.Type, building.Price, true, true,
                    building.RequiredIds);
                currentSave.offlineConfig.buildings.Add(savedBuilding);
            }

            Save();

            // Availability is recomputed after the built flag is set, so dependants of this
            // building unlock in the same call; once 2, 3, 4 and 5 are built, building 10 becomes
            // available. This saves a second time.
            CalculateBuildingsAvailability();
        }

        public static void ConstructBuildingInterior(int buildingId, InteriorItem interiorItem)
        {
            Init();
            // As in ConstructBuilding, the price is subtracted without a balance check. A missing
            // dictionary or list is created, and an item not yet listed is added already bought,
            // so a purchase works for any building id.
            currentSave.offlineConfig.beads -= interiorItem.Price;

            if (currentSave.offlineConfig.buildingsInterior == null)
            {
                currentSave.offlineConfig.buildingsInterior = new Dictionary<int, List<InteriorItemData>>();
            }
            
            if (!currentSave.offlineConfig.buildingsInterior.ContainsKey(buildingId))
            {
                currentSave.offlineConfig.buildingsInterior[buildingId] = new List<InteriorItemData>();
            }

            var interiorItems = currentSave.offlineConfig.buildingsInterior[buildingId];
            // Items are matched by id within this building's list only, since ids repeat across
            // buildings.
            var item = interiorItems.Find(x => x.id == interiorItem.Id);
            if (item != null)
            {
                item.isBuy = true;
            }
            else
            {
                item = new InteriorItemData(interiorItem.Id, interiorItem.Name, interiorItem.Price, true);
                interiorItems.Add(item);
            }

            Save();
        }

        private static void CalculateBuildingsAvailability()
        {
            // A building without required ids is always available. Otherwise it becomes
            // unavailable once a required building is found unbuilt. The scan stops at the first
            // required id with no entry in the list, keeping the value reached so far. For 13,
            // which requires 6 and 7, with 6 built and 7 not, the result is false.
            foreach(var building in currentSave.offlineConfig.buildings)
            {
                var isAvailable = true;
                if (building.required_ids == null || building.required_ids.Length == 0)
                {
                    building.isAvailable = isAvailable;
                    continue;
                }

                foreach (var building_id in building.required_ids)
                {
                    var requiredBuilding = currentSave.offlineConfig.buildings.FirstOrDefault(x => x.id == building_id);
                    if (requiredBuilding == null)
                    {
                        break;
                    }
                    
                    if (!requiredBuilding.isBuild)
                    {
                        isAvailable = false;
                        break;
                    }
                }

                building.isAvailable = isAvailable;
            }
            
            // Saves the new flags, so ConstructBuilding writes the save twice.
            Save();
        }

        public static void GetWalkingTime(System.Action<WalkData> callback)
        {
            // Does not call Init, so currentSave.offlineConfig must already exist. Apart from the
            // completed quest count, every value here is fixed.
            var wd = new WalkData();
            wd.quantityTasks = 9999;
            wd.questsCompleted = currentSave.offlineConfig.questsCompleted;
            wd.walkingTime = 180;
            wd.canWalk = true;
            callback?.Invoke(wd);
        }

        public static void GetSelectedSkinId(System.Action<int> callback)
        {
            Init();
            // Students keep their skin choice in currentSave.village and other sessions in
            // offlineConfig; all four skin methods use this split.
            if (Session.I.IsStudent)
            {
                callback?.Invoke(currentSave.village.selectedSkinId);
                return;
            }
            
            callback?.Invoke(currentSave.offlineConfig.selectedSkinId);
        }

        public static void SelectFatherSkin(int id)
        {
            Init();
            if (Session.I.IsStudent)
            {
                currentSave.village.selectedSkinId = id;
            }
            else
            {
                currentSave.offlineConfig.selectedSkinId = id;
            }
            
            Save();
        }
        
        public static bool GetSelectedSkin()
        {
            Init();
            if (Session.I.IsStudent)
            {
                return currentSave.village.selectedSkin;
            }

            return currentSave.offlineConfig.selectedSkin;
        }

        public static void SetSelectedSkin(bool value)
        {
            Init();
            // Unlike SelectFatherSkin, this does not save. The Init call saves before the change,
            // so the new value reaches the file only when a later call saves.
            if (Session.I.IsStudent)
            {
                currentSave.village.selectedSkin = value;
            }
            else
            {
                currentSave.offlineConfig.selectedSkin = value;
            }
        }
    }
}
