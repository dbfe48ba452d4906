/*
 * Plain data types: CycleInfo holds three day counters, and HomeworkList.InitJson gives each
 * Homework its raw JSON from json["results"] by index.
 */
using System.Collections.Generic;
using Api.Types;
using Newtonsoft.Json;

namespace Api
{
	public class CycleInfo
	{
		public int days_performed;
		public int days_done;
		public int days_all;
	}

	public class HomeworkList : ApiJson
	{
		public List<Homework> results;

		internal void InitJson()
		{
			if (results != null)
			{
				for (int i = 0; i < results.Count; i++)
				{
					results[i]._json = json["results"][i];
				}
			}
		}
	}
}
