namespace Api
{
    /// <summary>
    /// Lesson socket event, parsed from the event name; none comes first so that an unknown name
    /// leaves the default.
    /// </summary>
    public enum WSApiEvent
    {
        none,
        connect_student,
        disconnect_student,
        connect_teacher,
        disconnect_teacher,
        sequance,
        info_group_student,
        status_eabacus,
        statistic_student,
        info_lesson,
        result,
        stat_teacher,
        start_lesson_response
    }
}
