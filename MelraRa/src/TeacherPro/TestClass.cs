/*
 * Data classes with settable properties, shaped for deserializing a summary message: the flags and
 * ids in SummaryJson, plus the counters and stats list in AppMsg.
 */
using System.Collections.Generic;
using MelraRa;
using UnityEngine;
namespace TeacherPro
{
	class SummaryJson
	{
		public AppMsg appMsg { get; set; }
		public bool finalBit { get; set; }
		public bool assigned { get; set; }
		public bool testClass { get; set; }
		public bool isMaster { get; set; }
		public bool timeRq { get; set; }
		public bool ntpTime { get; set; }
		public bool motoHours { get; set; }
		public bool poweringOff { get; set; }
		public int dataIdRaw { get; set; }
		public int dataId { get; set; }
	}
	class AppMsg
	{
		public int okNum { get; set; }
		public int okAverageMs { get; set; }
		public int dummy { get; set; }
		public long testHash { get; set; }
		public int a0 { get; set; }
		public int a1 { get; set; }
		public int a2 { get; set; }
		public int a3 { get; set; }
		public int a4 { get; set; }
		public int a5 { get; set; }
		public int a6 { get; set; }
		public int a7 { get; set; }
		/// <summary>
		/// offset and count are stored as received; nothing here connects them to the stats list.
		/// </summary>
		public int offset { get; set; }
		public int count { get; set; }
		public List<int> stats { get; set; }
	}
}
