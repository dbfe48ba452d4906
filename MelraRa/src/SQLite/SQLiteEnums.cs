// sqlite-net-pcl brings these two enums; the build defines SQLITE_NET_PCL where it references the package.
#if !SQLITE_NET_PCL
namespace SQLite
{
    /// <summary>
    /// Whether creating a table made a new table or migrated an existing one.
    /// </summary>
    public enum CreateTableResult
    {
        Created,
        Migrated
    }

    /// <summary>
    /// Kind of row change reported to listeners.
    /// </summary>
    public enum NotifyTableChangedAction
    {
        Insert,
        Update,
        Delete
    }
}
#endif
