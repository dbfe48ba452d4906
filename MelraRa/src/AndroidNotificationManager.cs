/// <summary>
/// Empty singleton that only inherits Singleton&lt;AndroidNotificationManager&gt; and adds no
/// members.
/// </summary>
public class AndroidNotificationManager : Singleton<AndroidNotificationManager>
{
}
