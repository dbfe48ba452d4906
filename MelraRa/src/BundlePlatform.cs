/// <summary>
/// Platform folder of the asset bundles; the name is part of the bundle path.
/// </summary>
public enum BundlePlatform
{
    StandaloneWindows64
}
