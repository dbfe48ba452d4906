/*
 * Student subclass for local caching that copies id, names and course_id from a Student and
 * records the current session user as dbTeacherId.
 */
using SQLite;

namespace TeacherPro
{
    class CacheStudent : Student
    {
        public int dbTeacherId { get; set; }

        public CacheStudent()
        {
        }

        public CacheStudent(Student student)
        {
            id = student.id;
            first_name = student.first_name;
            last_name = student.last_name;
            course_id = student.course_id;
            dbTeacherId = Session.I.CurrentUserId;
        }
    }
}
