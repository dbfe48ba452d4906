using System;
using UnityEngine;

namespace Components.Calendars
{
    /// <summary>
    /// One month of the calendar with the selected dates.
    /// </summary>
    public class MonthView : MonoBehaviour
    {
        public DateTime FirstDateOfSelection { get; private set; }

        /// <summary>
        /// Moves the view to the date and selects that day.
        /// </summary>
        public void SetDate(DateTime date)
        {
            FirstDateOfSelection = date.Date;
        }
    }
}
