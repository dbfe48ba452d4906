/*
 * Builds a local database copy of a Group from selected fields. It stamps the current user as
 * dbTeacherId and stores Title in dbName, so Title returns that value later.
 */
using SQLite;

namespace TeacherPro
{
    public class CacheGroup :Group
    {

        public CacheGroup()
        {
        }
        
        public CacheGroup(Group group)
        {
            school_id = group.school_id;
            lesson_day = group.lesson_day;
            lesson_time = group.lesson_time;
            price = group.price;
            dbTeacherId = Session.I.CurrentUserId;
            id = group.id;
            dbName = group.Title;
        }
        
    }
}
