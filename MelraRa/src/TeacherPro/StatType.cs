/*
 * Stat kinds and student UI kinds; Filled and Empty carry Obsolete, so any use of them raises a
 * compiler warning.
 */
using System;

namespace TeacherPro
{
    public enum StatType
    {
        None = 0,
        TorleLix = 1,
        Online = 2,
        [Obsolete]
        Filled = 3,
        [Obsolete]
        Empty = 4,
    }

    public enum UIStudentType
    {
        Simple,
        Remote,
        Class
    }
}
