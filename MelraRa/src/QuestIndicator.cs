using System.Collections;
using UnityEngine;

/// <summary>
/// Points an arrow from the player toward the active quest; it turns green within hideDistance and
/// hides after two seconds there.
/// </summary>
public class QuestIndicator : MonoBehaviour
{
    [SerializeField] private GameObject arrow; // Префаб индикатора
    [SerializeField] private Color arrowColor; // Цвет, которым будет стрелка до того как игрок придет к квеста
    [SerializeField] private Renderer arrowRenderer; // Рендер стрелки
    [SerializeField] private float hideDistance; // Расстояние до цели на котором стрелка будет скрыта

    private Vector3 questPosition;
    private Coroutine hideArrowCoroutine;
    private bool isCoroutineRunning = false;
    private bool showArrow = false;



    void OnEnable()
    {
        Quest.OnQuestActivated += OnQuestActivated;
        Quest.OnQuestStoped += HideArrow;
        Quest.OnQuestCompleted += HideArrow;
    }

    void Start()
    {
        arrow.SetActive(false);

        // Covers a quest that was already active before this object subscribed, such as one loaded
        // from the save.
        Quest quest = QuestController.I.GetActiveQuest();
        if (quest == null)
            return;

        OnQuestActivated(quest);
    }

    void OnDisable()
    {
        Quest.OnQuestActivated -= OnQuestActivated;
        Quest.OnQuestStoped -= HideArrow;
        Quest.OnQuestCompleted -= HideArrow;

    }

    void Update()
    {
        // A zero position means no target has been set yet.
        if (questPosition == Vector3.zero || !showArrow)
            return;

        Vector3 playerPosition = SimpleGameManager.I.GetPlayerPosition();

        // Стрелка будет смотреть на квест
        Vector3 direction = questPosition - playerPosition;
        // Flattened to the horizontal plane so the arrow only turns around the vertical axis.
        direction.y = 0;
        arrow.transform.rotation = Quaternion.LookRotation(direction);

        if (Vector3.Distance(playerPosition, questPosition) <= hideDistance)
        {
            arrowRenderer.material.color = Color.green; // Стрелка зеленая
            // The flag stops a new hide coroutine from starting on every frame the player stays
            // close.
            if (!isCoroutineRunning)
            {
                // Запускает корутину, которая через 2 секунды скроет стрелку
                hideArrowCoroutine = StartCoroutine(HideArrowAfterTime());
                isCoroutineRunning = true;
            }
        }
        else
        {
            if (isCoroutineRunning && hideArrowCoroutine != null)
            {
                // Если игрок отошел от квеста, то не скрываем стрелку
                StopCoroutine(hideArrowCoroutine);
                hideArrowCoroutine = null;
                isCoroutineRunning = false;
            }

            // Shows the arrow again when the player walks back out of range after it was hidden.
            arrow.SetActive(true);
            arrowRenderer.material.color = arrowColor;
        }
    }

    // Срабатывает когда квест станоится активным
    public void OnQuestActivated(Quest quest)
    {
        showArrow = true;
        questPosition = quest.gameObject.transform.position;
        arrowRenderer.material.color = arrowColor;
        arrow.SetActive(true);
    }

    // Срабатывает по окончанию квеста (и по его окончанию, и по остановке)
    public void HideArrow(Quest quest)
    {
        showArrow = false;
        arrow.SetActive(false);
    }

    IEnumerator HideArrowAfterTime()
    {
        yield return new WaitForSeconds(2f);
        arrow.SetActive(false);
        hideArrowCoroutine = null;
        isCoroutineRunning = false;
    }
}
