using Api;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Saves;
/// <summary>
/// Keeps the quest list, the single active quest id and their mirror in the save file in step;
/// every change to a quest's flags is written to both and then saved.
/// </summary>
public class QuestController : Singleton<QuestController>
{
    [SerializeField] private List<Quest> quests;

    /// <summary>
    /// -1 means no active quest; IsActiveQuest and GetActiveQuest test for exactly this value.
    /// </summary>
    private int activeQuestId = -1;

    private SaveFile saveFile
    {
        get
        {
            // Makes sure a save exists before every read, so callers never see a null currentSave
            // from this property.
            SaveManager.InitSaveFile();
            return SaveManager.currentSave;
        }
    }

    void Start()
    {
        Quest.OnQuestCompleted += OnCompletedQuest;

        LoadQuestsFromSave();
        ActivateNextQuest();
    }

    void OnDisable()
    {
        Quest.OnQuestCompleted -= OnCompletedQuest;
    }

    private void LoadQuestsFromSave()
    {
        if (saveFile.quests == null)
        {
            saveFile.quests = new List<QuestData>();
        }

        // First run: the quest order is shuffled once and stored, so later launches keep the same
        // random order.
        if (saveFile.quests.Count < 1)
        {
            ShuffleQuests(quests.Count);

            foreach(var quest in quests)
            {
                saveFile.quests.Add(new QuestData(quest));
            }
            saveFile.Save();
        }
        else
        {
            // Копируем данные из сохранений
            saveFile.quests.RemoveAll(data => !quests.Any(q => q.id == data.id));
            quests = saveFile.quests.ConvertAll(
                data =>

                    quests.FirstOrDefault(q => q.id == data.id)
            );

            // Обновляем свойства квестов
            foreach (QuestData quest in saveFile.quests)
            {
                if (quest != null)
                {
                    var q = quests.FirstOrDefault(x => x.id == quest.id);

                    if (q == null)
                        continue;

                    q.IsActive = quest.isActive;
                    q.IsCompleted = quest.isCompleted;

                    if (q.IsActive)
                    {
                        activeQuestId = q.id;
                    }
                }
            }
        }
    }

    private void OnCompletedQuest(Quest quest)
    {
        // Отправляем запрос, что квест выполнен
        VillageApi.CompleteQuest(quest.id, (success) =>
        {
            // Обновляем статистику квестов
            VillageApi.GetQuestsStats((state) =>
            {
                // Обновляем статистику квестов
                WalkTimerController.questsCompletedToday = state.today;

                // Если мы находимся в меню выбора игр, то обновляем информацию о количестве квестов
                SimpleGameManager.I?.UpdateQuestsCompletedText();
            });

            // First throws if the completed quest is not in the save list.
            QuestData questData = saveFile.quests.First(x => x.id == quest.id); // Находим клиентский квест
            questData.isActive = false; // Квест не активен
            questData.isCompleted = true; // Он выполнен

            // After the last quest in the stored order, all but the last two are reset and all but
            // the last are reshuffled; with 5 quests, indexes 0 to 3 are reset and 0 to 3 are
            // shuffled.
            if (quest.id == quests[quests.Count - 1].id)
            {
                // The reset runs inside a server callback, so it may land after the Save below and
                // then saves on its own.
                ResetQuests(0, quests.Count - 2);

                ShuffleQuests(quests.Count - 1);
                var savedQuests = saveFile.quests;
                saveFile.quests = quests.ConvertAll(q => savedQuests.First(d => d.id == q.id));
            }
            else if (quest.id == 1)
            {
                // Completing quest id 1 clears the completed flag of the last quest in the order.
                ResetQuests(quests.Count - 1, quests.Count - 1);
            }

            saveFile.Save(); // Сохраняемся
            activeQuestId = -1; // Уст-ем id активного квеста на какое-нибудь число, которое не используется в коде. я использовал -1
            // Not called at once: a guest's completion answers here inside Quest.Complete, which stops
            // the completed quest (and hides the arrow) only after this.
            Invoke(nameof(ActivateNextQuest), 0f);
        });
    }

    /// <summary>
    /// Hands the player the quest that the backend (for a guest, the offline store) names active,
    /// unless one is active already.
    /// </summary>
    private void ActivateNextQuest()
    {
        VillageApi.GetQuests(list =>
        {
            QuestData next = list?.FirstOrDefault(x => x.isActive);
            if (next != null && !IsActiveQuest())
                SetActiveQuest(quests.First(x => x.id == next.id));
        });
    }

    public Quest[] GetQuests()
    {
        return quests.ToArray();
    }

    public bool CompletedMaximumNumberOfQuests()
    {
        if (quests == null || quests.Count == 0)
            return true;

        // An empty or missing quest list counts as the daily maximum reached.
        return WalkTimerController.questsCompletedToday >= WalkTimerController.quantityTasks;
    }

    public void SetActiveQuest(Quest quest)
    {
        quests.First(x => x.id == quest.id).IsActive = true;
        saveFile.quests.First(x => x.id == quest.id).isActive = true;
        // The backend counts only today's quests, so one completed on an earlier day comes back.
        quests.First(x => x.id == quest.id).IsCompleted = false;
        saveFile.quests.First(x => x.id == quest.id).isCompleted = false;
        saveFile.Save();
        activeQuestId = quest.id;
    }

    public void StopCurrentQuest()
    {
        // Throws if no quest is active, because First finds nothing for id -1.
        QuestData questData = saveFile.quests.First(x => x.id == activeQuestId);
        questData.isActive = false;
        questData.isCompleted = false;

        quests.First(x => x.id == activeQuestId).IsActive = false;
        quests.First(x => x.id == activeQuestId).IsCompleted = false;

        activeQuestId = -1;
        saveFile.Save();
    }

    public bool IsActiveQuest()
    {
        return activeQuestId != -1;
    }

    public Quest GetActiveQuest()
    {
        if (activeQuestId == -1)
            return null;

        return quests.First(x => x.id == activeQuestId);
    }

    void ResetQuests(int startIndex, int endIndex)
    {
        VillageApi.ResetCompletedQuests(success =>
        {
            for (int j = startIndex; j <= endIndex; j++)
            {
                // Indexes in quests and saveFile.quests must point at the same quest, which holds
                // while both lists keep the same order.
                quests[j].IsCompleted = false;
                saveFile.quests[j].isCompleted = false;
            }
            saveFile.Save();
        });
    }

    /// <summary>
    /// Fisher-Yates shuffle over the first count entries only; entries from count on keep their
    /// place. A count of 0 or 1 changes nothing.
    /// </summary>
    private void ShuffleQuests(int count)
    {
        while (count > 1)
        {
            count--;
            // The int overload of Random.Range excludes its upper bound, so count + 1 lets an
            // entry stay where it is.
            var rand = Random.Range(0, count + 1);
            var temp = quests[rand];
            quests[rand] = quests[count];
            quests[count] = temp;
        }
    }
}

public class QuestData
{
    public int id;
    public bool isActive;
    public bool isCompleted;

    public QuestData()
    {

    }

    public QuestData(int id, bool isActive, bool isCompleted)
    {
        this.id = id;
        this.isActive = isActive;
        this.isCompleted = isCompleted;
    }

    public QuestData(Quest quest) : this(quest.id, quest.IsActive, quest.IsCompleted)
    { }
}
