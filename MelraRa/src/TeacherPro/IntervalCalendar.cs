using UnityEngine;

namespace Components.Calendars
{
    /// <summary>
    /// Calendar for picking a date interval; the month view holds the shown month and the selection.
    /// </summary>
    public class IntervalCalendar : MonoBehaviour
    {
        public MonthView m_BigMonthView;
    }
}
