/*
 * Static wrappers that call panel endpoints through ApiHelper, passing a relative path, the
 * caller's callback and, for most, a key string such as "list" or "statistic". Large size values
 * in the query strings request a single big page. When Session.TestVar3 is set, group and student
 * lookups skip the network and answer synchronously from the TProApp cache, or with null for all
 * students.
 */
using System;
using System.Collections.Generic;
using Api.Types;
using TeacherPro;

namespace Api
{
	internal static class UserApi
	{
		public static void GetStat(Action<List<Statistic>> callback)
		{
			ApiHelper.Get("panel/user/stat", callback, "statistic");
		}

		public static void GetSimulatorStat(Action<List<Statistic>> callback)
		{
			ApiHelper.Get("panel/user/stat/simulator", callback, "statistic");
		}

		public static void GetCards(Action<List<CardResponse>> callback)
		{
			ApiHelper.Get("panel/user/arcard", callback, "cardResponse");
		}

		public static void GetAwards(Action<Awards> callback)
		{
			ApiHelper.Get("panel/awards", callback);
		}

		public static void GetMessage(Action<string> callback)
		{
			ApiHelper.Get("panel/groups/getmessage", callback, "message");
		}

		public static void GetLastTopic(Action<AccessStatus> callback)
		{
			ApiHelper.Get("panel/students/last-topic", callback);
		}

		/// <summary>
		/// Every field is sent as a string, with ints converted by ToString, plus a fixed addGroup
		/// flag of "true"; price and lesson_time go through unchanged.
		/// </summary>
		public static void AddGroup(string course_start_date, int course_type, string groupName, int lesson_day, string lesson_time, string price, int school_id, Action<PayloadBase> callback)
		{
			var url = "panel/groups";

            var data = new Dictionary<string, string>
            {
                { "addGroup", "true" },
                { "course_start_date", course_start_date },
                { "course_type", course_type.ToString() },
                { "groupName", groupName },
                { "lesson_day", lesson_day.ToString() },
                { "lesson_time", lesson_time },
                { "price", price },
                { "school_id", school_id.ToString() },
            };

            ApiHelper.Post(url, data, callback, "results");
		}

		public static void GetGroups(Action<List<Group>> callback)
		{
			if (Session.TestVar3)
			{
				callback?.Invoke(TProApp.GetGroupsFromCache());
			}
			else
			{
				// Unlike the other list calls, this one also passes Converter.Group to ApiHelper.
				ApiHelper.Get("panel/groups?size=9999", callback, "list", Converter.Group);
			}
		}

		public static void GetStudents(int groupId, Action<List<Student>> callback)
		{
			if (Session.TestVar3)
			{
				callback?.Invoke(TProApp.GetStudentFromCache(groupId));
			}
			else
			{
				var studentsUrl = $"panel/groups/{groupId}/students?page=0&" + "size=9999&orderBy=null&order=null";
				ApiHelper.Get(studentsUrl, callback, "list");
			}
		}

		public static void GetAllStudents(Action<List<Student>> callback)
		{
			if (Session.TestVar3)
			{
				// Callers get null here, not an empty list, and must check for it.
				callback?.Invoke(null);
				return;
			}
			// The filter value is a fixed, pre-encoded string and is sent as is.
			var studentsUrl = "panel/students?page=0&size=999999&orderBy=null&order=null&"
			                  + "filter=JTdCJTIyc3RhdHVzJTIyJTNBJTIyMCUyMiU3RA";

			ApiHelper.Get(studentsUrl, callback, "list");
		}

		public static void GetOffices(Action<List<Office>> callback)
		{
			var officesUrl = "panel/offices/?size=" + "999";
			ApiHelper.Get(officesUrl, callback, "list");
		}

		public static void GetDedAsset(Action<AssetBundleUrlResponse> callback)
		{
			var url = "unity/getDedAsset";

			var data = new Dictionary<string, string>
			{
				{ "platform", "1" },
			};

			// Posts platform "1" with an empty key and RequestTarget.None, unlike the other calls
			// in this class.
			ApiHelper.Post<AssetBundleUrlResponse>(url, data, callback, "", true, RequestTarget.None);
		}
	}
}
