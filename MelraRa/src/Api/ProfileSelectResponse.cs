/*
 * Serializable ApiError subtype carrying a token string that defaults to empty.
 */
namespace Api
{
	[System.Serializable]
	public class ProfileSelectResponse : ApiError{

		public string token =  string.Empty;

	}
}
