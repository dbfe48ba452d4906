using System;
using System.Collections.Generic;
using System.Globalization;
using Api.Types;

namespace Api
{
	public class OlympiadApi
	{
		/// <summary>
		/// playTime is sent with four decimals, for example 12.5 becomes "12.5000". The decimal
		/// separator is always a period, whatever the current culture.
		/// </summary>
		public static void WriteStat(int levelId, int correctAnswers, float playTime, Action<PayloadBase> callback = null)
		{
			var data = new Dictionary<string, string>
			{
				{"level_id",levelId.ToString()},
				{"answer_correct",correctAnswers.ToString()},
				{"play_time",playTime.ToString("0.0000", CultureInfo.InvariantCulture)},
			};

			ApiHelper.Post<PayloadBase>("/panel/olympiad/stat", data, callback, "results", true);
		}

		/// <summary>
		/// The olympiad id is sent as level_id, the same key WriteStat uses.
		/// </summary>
		public static void GetStat(int olympicId, Action<OlympicStatisticsRequest> callback)
		{
			ApiHelper.Get(
				$"/panel/olympiad/stat?level_id={olympicId}",
				callback
				);
		}

	}
}
