// Stands in for Tymski's SceneReference: a scene named by its path.
using System;

namespace Tymski
{
    [Serializable]
    public class SceneReference
    {
        public string ScenePath { get; set; } = string.Empty;
    }
}
