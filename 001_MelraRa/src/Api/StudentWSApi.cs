namespace Api
{
	/// <summary>
	/// Holds no members.
	/// </summary>
	internal class StudentWSApi
	{
	}
}
