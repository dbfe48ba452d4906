/*
 * Defines the bonus kinds a Building applies once built: chat access, correct-answer amounts
 * published through static properties, and villagers spawned at given positions with optional
 * walking trajectories.
 */
using UnityEngine;

public class ChatAccessBonus : IBuildingBonus
{
    /// <summary>
    /// Static and never reset here, so it stays true after the first School bonus is applied.
    /// </summary>
    public static bool accessToChat;
    
    public void ApplyBonus(Building building)
    {
        accessToChat = true;
        Singleton<UIPrimeController>.I.gameTypePanel.EnableChatButtonToGuest();
    }
}

public class CorrectAnswerBonus : IBuildingBonus
{
    public static int BonusAmount { get; private set; } = 1;
    public static int WinStreakBonusAmount { get; private set; } = 1;

    private int bonusAmount;
    private int winStreakBonusAmount;

    public CorrectAnswerBonus(int bonusAmount, int winStreakBonusAmount = 1)
    {
        this.bonusAmount = bonusAmount;
        this.winStreakBonusAmount = winStreakBonusAmount;
    }

    public void SetWinStreakBonusAmount(int winStreakBonusAmount)
    {
        this.winStreakBonusAmount = winStreakBonusAmount;
    }

    public void ApplyBonus(Building building)
    {
        // Copies this instance's amounts into the statics, so the last applied bonus wins; a
        // SetWinStreakBonusAmount call only shows up after the next ApplyBonus.
        BonusAmount = bonusAmount;
        WinStreakBonusAmount = winStreakBonusAmount;
    }
}

public class VillagerBonus : IBuildingBonus
{
    public int Amount { get; private set; }
    public GameObject[] VillagerPrefab { get; private set; }
    public Vector3[] SpawnPosition { get; private set; }
    public Transform[][] VillagerTrajectory { get; private set; }

	public VillagerBonus(GameObject[] villagerPrefab, Vector3[] spawnPosition, Transform[][] villagerTrajectory = null, int amount = 1)
	{
		VillagerPrefab = villagerPrefab;
		SpawnPosition = spawnPosition;
		VillagerTrajectory = villagerTrajectory;
		Amount = amount;
	}

	/// <summary>
	/// With a non-null prefab array, the do-while always spawns at least one villager, even when
	/// Amount is zero. The prefab and spawn arrays, and the trajectory array when given, each need at least Amount entries.
	/// </summary>
	public void ApplyBonus(Building building)
	{
		if(VillagerPrefab == null)
			return;

		int i = 0;
		do
		{
			// Index i pairs prefab, position and trajectory: a herbalist house with Amount 2
			// spawns prefab 0 at position 0 on trajectory 0, then prefab 1 at position 1 on
			// trajectory 1; rotation is always identity.
			GameObject farmer = GameObject.Instantiate(VillagerPrefab[i], SpawnPosition[i], Quaternion.identity);
			VillagerMovement villagerMovement = farmer.GetComponent<VillagerMovement>();
			// With a trajectory array, every spawned prefab needs a VillagerMovement component.
			if (VillagerTrajectory != null)
				villagerMovement.SetTrajectory(VillagerTrajectory[i]);
			++i;
		} while (i < Amount);
	}
}
