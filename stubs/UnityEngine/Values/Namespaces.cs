// Stands in for Unity namespaces that project files import but take nothing from; one empty type keeps each namespace in Stubs.dll.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public Vector3 velocity;
        public bool SetDestination(Vector3 target) => false;
    }
}
namespace UnityEngine.Analytics { public static class AnalyticsEvent { } }
namespace UnityEngine.Assertions { public class AssertionException : System.Exception { } }
namespace UnityEngine.Profiling { public static class Profiler { } }
namespace UnityEngine.SocialPlatforms { public interface ILocalUser { } }
namespace UnityEngine.UIElements { public class VisualElement { } }
