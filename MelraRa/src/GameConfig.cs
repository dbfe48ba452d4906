public class GameConfig
{
	public const int AssetsVersion = 1;
	/// <summary>
	/// A const false makes any branch that tests it unreachable at compile time.
	/// </summary>
	public const bool CheckAccess = false;
}
