/*
 * Village game calls that branch on the session role: students reach server2Url endpoints with
 * RequestTarget.User and a Bearer header, while other users read and write Village.OfflineStore.
 * Results come back through callbacks, and offline writes report true right after the store call.
 * GetConfig and GetBuildingInterior chain several requests, each started from the previous one's
 * callback, and assemble one result before calling back.
 */
using Api.Types;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace Api
{
	public static class VillageApi
	{
		/// <summary>
		/// Read on each access, so a change to ApiHelper.server2Url affects every later request.
		/// </summary>
		public static string ApiUrl => ApiHelper.server2Url;

		internal static void GetConfig(Action<Saves.VillageConfig> callback)
		{
			if (Session.I.IsStudent)
			{
				var config = new Saves.VillageConfig();
				// The three requests run one after another, each inside the previous callback, so
				// config is complete only when the walking-time reply arrives, and callback runs
				// once.
				GetBuildings(
					(List<BuildingData> buildings) =>
					{
						config.buildings = buildings;
						GetBalance(
							(UserBalance userBalance) =>
							{
								// Balance fills beads and haveUserChest; the four walking fields
								// come from WalkData.
								config.beads = userBalance.balance;
								config.haveUserChest = userBalance.chest;
								GetWalkingTime(
									(WalkData walkTime) =>
									{
										config.quantityTasks = walkTime.quantityTasks;
										config.questsCompleted = walkTime.questsCompleted;
										config.walkingTime = walkTime.walkingTime;
										config.canWalk = walkTime.canWalk;
										callback?.Invoke(config);
									}
								);
							}
						);
					}
				);
			}
			else
			{
				Village.OfflineStore.GetConfig(
					(bool success, Saves.VillageConfig config) =>
					{
						// If the store reports failure, callback is never invoked.
						if (success)
						{
							Village.OfflineStore.GetWalkingTime(
								(WalkData walkTime) =>
								{
									config.quantityTasks = walkTime.quantityTasks;
									config.questsCompleted = walkTime.questsCompleted;
									config.walkingTime = walkTime.walkingTime;
									config.canWalk = walkTime.canWalk;
									callback?.Invoke(config);
								}
							);
						}
					}
				);
			}
		}

		internal static void GetBuildings(Action<List<BuildingData>> callback)
		{
			ApiHelper.Get($"{ApiUrl}game/buildings",
						callback: callback,
						target:RequestTarget.User,
						auth: AutorizationHeader.Bearer);
		}

		internal static void GetBuildingInterior(int id, Action<List<InteriorItemData>> callback)
		{
			// Capacity 12 is only an initial size; the list grows as items are added.
			var allFurniture = new List<InteriorItemData>(12);
			if (Session.I.IsStudent)
			{
				GetFurniture(id,
						(List<InteriorItemData> showcaseFurniture) =>
						{
							// Null lists are skipped, so callers always get a list: showcase items
							// first, then purchased ones, or an empty list if both are null.
							if (showcaseFurniture != null)
							{
								allFurniture.AddRange(showcaseFurniture);
							}
							GetPurchasedFurniture(id, (List<InteriorItemData> purchasedFurniture) =>
							{
								if (purchasedFurniture != null)
								{
									allFurniture.AddRange(purchasedFurniture);
								}
								callback?.Invoke(allFurniture);
							});
						}
				);
			}
			else
			{
				Village.OfflineStore.GetBuildingInterior(id, callback);
			}
		}

		private static void GetPurchasedFurniture(int id, Action<List<InteriorItemData>> callback)
		{
			ApiHelper.Get($"{ApiUrl}game/furniture/{id}",
						callback: callback,
						target: RequestTarget.User,
						auth: AutorizationHeader.Bearer);
		}

		private static void GetFurniture(int id, Action<List<InteriorItemData>> callback)
		{
			ApiHelper.Get($"{ApiUrl}game/furniture/showcase/{id}",
						callback: callback,
						target: RequestTarget.User,
						auth: AutorizationHeader.Bearer);
		}

		internal static void ConstructInterior(int buildingId, InteriorItem item, Action<bool> callback)
		{
			if (Session.I.IsStudent)
			{
				// The server path sends only item.Id; buildingId is used just by the offline
				// store.
				PostConstructBuildingInterior(item.Id, callback);
			}
			else
			{
				Village.OfflineStore.ConstructBuildingInterior(buildingId, item);
				callback?.Invoke(true);
			}
		}

		internal static void PostConstructBuildingInterior(int itemId, Action<bool> callback)
		{
			ApiHelper.PostJson($"{ApiUrl}game/furniture/buy",
								new { furniture_id = itemId },
								(List<ConstructInteriorData> res) =>
								{
									// The response list is not inspected; any reply that reaches
									// this lambda reports true.
									callback?.Invoke(true);
								},
								string.Empty,
								true,
								RequestTarget.User,
								AutorizationHeader.Bearer,
								true);
		}

		internal static void GetQuests(Action<List<QuestData>> callback)
		{
			if (Session.I.IsStudent)
			{
				ApiHelper.Get($"{ApiUrl}game/quests",
						callback: callback,
						target: RequestTarget.User,
						auth: AutorizationHeader.Bearer);
			}
			else
			{
				Village.OfflineStore.GetQuests(callback);
			}
		}

		internal static void GetQuestsStats(Action<QuestStatistics> callback)
		{
			if (Session.I.IsStudent)
			{
				ApiHelper.Get($"{ApiUrl}game/quests/stats",
					callback: callback,
					target: RequestTarget.User,
					auth: AutorizationHeader.Bearer);
			}
			else
			{
				Village.OfflineStore.GetQuestsStats(callback);
			}
		}

		internal static void CompleteQuest(int questId, Action<QuestCompleteData> callback)
		{
			if (Session.I.IsStudent)
			{
				PostCompleteQuest(questId, callback);
			}
			else
			{
				// The offline path ignores questId and answers with a new default
				// QuestCompleteData.
				Village.OfflineStore.CompleteQuest();
				callback?.Invoke(new QuestCompleteData());
			}
		}

		internal static void PostCompleteQuest(int questId, Action<QuestCompleteData> callback)
		{
			ApiHelper.PostJson($"{ApiUrl}game/quests/complete",
				new { quest_id = questId},
				(QuestCompleteData res) =>
				{
					callback?.Invoke(res);
				},
				string.Empty,
				true,
				RequestTarget.User,
				AutorizationHeader.Bearer,
				true);
		}

		internal static void ResetCompletedQuests(Action<bool> callback)
		{
			// Always uses the offline store, whatever the session role.
			Village.OfflineStore.ResetCompletedQuests();
			callback?.Invoke(true);
		}

		internal static void GetBalance(Action<UserBalance> callback)
		{
			if (Session.I.IsStudent)
			{
				ApiHelper.Get($"{ApiUrl}game/balance",
						callback:callback,
						target: RequestTarget.User,
						auth: AutorizationHeader.Bearer);
			}
			else
			{
				Village.OfflineStore.GetBalance(callback);
			}
		}

		internal static void ChestOpen(string id, Action<ChestOpenData> callback)
		{
			if (Session.I.IsStudent)
			{
				// The server call takes no id; id matters only to the offline store.
				GetChestOpen(callback);
			}
			else
			{
				Village.OfflineStore.ChestOpen(id, callback);
			}
		}

		internal static void GetChestOpen(Action<ChestOpenData> callback)
		{
			ApiHelper.Get($"{ApiUrl}game/chest/open",
					callback: callback,
					target: RequestTarget.User,
					auth: AutorizationHeader.Bearer);
		}

		internal static void AddBeads(int beads, Action<bool> callback = null)
		{
			// Only guests change the offline store; every caller still receives true.
			if (Session.I.IsGuest)
			{
				Village.OfflineStore.AddBeads(beads, null);
			}
			callback?.Invoke(true);
		}

		internal static void ConstructBuilding(Building building, Action<bool> callback)
		{
			// Reads the role through Singleton<Session>.I, while the other methods here use
			// Session.I.
			if (Singleton<Session>.I.IsStudent)
			{
				PostConstructBuilding(building, callback);
			}
			else
			{
				Village.OfflineStore.ConstructBuilding(building);
				callback?.Invoke(true);
			}
		}

		internal static void PostConstructBuilding(Building building, Action<bool> callback)
		{
			ApiHelper.PostJson($"{ApiUrl}game/buildings/construct",
								new { building_id=building.Id},
								(ConstructBuildingData response) =>
								{
									// Like the interior purchase, the response is not inspected
									// and the callback gets true.
									callback?.Invoke(true);
								},
								string.Empty,
								true,
								RequestTarget.User,
								AutorizationHeader.Bearer,
								true);
		}

		internal static void RewardsSeq(string topic, Operation[] operations, int digit)
		{
			// Fire-and-forget post: no callback is given, so the reply is not handled.
			ApiHelper.PostJson<object>($"{ApiUrl}game/rewards-seq",
								new { 
									topic=topic,
									operations = operations,
									digit_count = digit
								},
								null,
								"results",
								true,
								RequestTarget.User,
								AutorizationHeader.Bearer,
								false
								);
		}

        internal static void RewardsMultSeq(string topic, GameSequence sequence, int digit, float showTime)
		{
            // Only the operation at index 1 is sent, so the sequence must yield at least two
            // operations.
            var val = new CommitOperations(sequence.operations);

			var mops = new List<Operation>() { val.operations[1] };
			// Each '+' in that operation becomes 'x', for example "3+4" becomes "3x4".
			mops[0].operation = mops[0].operation.Replace('+', 'x');
			// Scaled by 1000 and truncated to int: showTime 1.25 gives 1250, and 0.0019 gives 1.
			mops[0].time = (int)(showTime * 1000);
			ApiHelper.PostJson<object>($"{ApiUrl}game/rewards-seq",
								new
								{
									topic = topic,
									operations = mops,
									digit_count = digit
								},
								null,
								"results",
								true,
								RequestTarget.User,
								AutorizationHeader.Bearer,
								false
								);
		}

        public static void AddChest(string id, int beads, Action<bool> callbak = null)
        {
            // Always writes to the offline store, with no role check; the callback goes to the
            // store.
            Village.OfflineStore.AddChest(id, beads, callbak);
        }

		internal static void GetWalkingTime(Action<WalkData> callback)
		{
			// Always calls the server, with no role check; the offline GetConfig path uses the
			// store's own walking time instead.
			ApiHelper.Get($"{ApiUrl}game/wolking-time",
					callback: callback,
					target: RequestTarget.User,
					auth: AutorizationHeader.Bearer);
		}
	}
}
