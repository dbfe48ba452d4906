/*
 * Per-student result record, in one of three kinds: device-based, online, or none. The constructor
 * used fixes the type and which source field is set; the other source fields stay unset.
 */
using System;
using MelraRa;
using MelraRa.WebSocketApi.Types;
using TeacherPro;
using Api;
using Lean.Gui;
using UnityEngine;

namespace TeacherPro
{
	[Serializable]
	public class Stat
	{
		public TorleLix soroban;
		public StatType type;
		public MelraRa.WebSocketHelper.Msg<MelraRa.WebSocketHelper.Types.TestClass1Summary>  summary;
		public MelraRa.WebSocketHelper.Msg<MelraRa.WebSocketHelper.Types.TestClass1Stats>   stat;
		public double okAverageMs;
		public int okNum;
		public int count;
		public int mistakes;
		public string mistakesText;
		public ResultEvent resultEvent;
		public Student student;
		internal int digits;
		internal int actions;
		/// <summary>
		/// Throws if student is null.
		/// </summary>
		public int UserId => student.UserId;
		/// <summary>
		/// Null for a Stat with no device.
		/// </summary>
		public string MAC => soroban?.MAC;
		public Stat(TorleLix sor, Student student)
		{
			soroban = sor;
			this.student = student;
			type = StatType.TorleLix;
		}
		public Stat(ResultEvent result, Student student)
		{
			resultEvent = result;
			this.student = student;
			type = StatType.Online;
		}

		public Stat(Student student)
		{
			this.student = student;
			type = StatType.None;
		}
	}
}
