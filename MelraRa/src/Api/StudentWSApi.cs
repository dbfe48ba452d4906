using MelraRa.WebSocketApi.Types;

namespace Api
{
	/// <summary>
	/// What a student sends to the teacher over the lesson socket; the teacher's handler takes
	/// status_eabacus and statistic_student with a string payload.
	/// </summary>
	internal class StudentWSApi
	{
		public static void SendAbacusInfo(string json)
		{
			UtilsApi.wsApi.SendRequest(WSAPICommands.GetCommand("status_eabacus", json));
		}

		public static void SendStatInfo(string json)
		{
			UtilsApi.wsApi.SendRequest(WSAPICommands.GetCommand("statistic_student", json));
		}
	}
}
