/*
 * Static helpers for an arithmetic trainer. They voice numbers by loading clips from per-language
 * resource folders and joining them into one clip, and they check each step of an example against
 * tables of allowed single-digit moves. They also parse and build bracketed sequence strings,
 * format times, transliterate Cyrillic text and build topic labels from UI theme buttons.
 * Validation runs CheckExample(topic, sequence), then CheckExample per step, then CheckNumbers per
 * digit column. The only shared mutable state is the transliteration map, built lazily on first
 * use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Api.Types;
using DG.Tweening;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Utils;

public static class SorobanUtility
{
	/// <summary>
	/// Nineteen values in falling order from 10 to 0.3. The array is public and mutable, so a
	/// change made by any caller is seen by all.
	/// </summary>
	public static float[] speedArray = new float[19]
	{
		10f, 7f, 5f, 4f, 3f, 2.5f, 2f, 1.8f, 1.6f, 1.4f,
		1.2f, 1f, 0.9f, 0.8f, 0.7f, 0.6f, 0.5f, 0.4f, 0.3f
	};

	/// <summary>
	/// Seventeen counts in rising order from 2 to 200.
	/// </summary>
	public static int[] actionsArray = new int[17]
	{
		2, 3, 4, 5, 6, 7, 8, 9, 10, 12,
		15, 20, 30, 50, 70, 100, 200
	};

	public static int[] TOPIC_SIZE = new int[5] { 25, 13, 13, 0, 10 };

	/// <summary>
	/// Maps the index of a set flag in a multiply topic array to its factor; index 8 gives 11, and
	/// GetTopicShortName skips indices of 10 and above.
	/// </summary>
	public static int[] MULTIPLY_TOPICS = new int[10] { 2, 3, 4, 5, 6, 7, 8, 9, 11, 12 };

	/// <summary>
	/// Filled by PrepareTranslit on the first GetTranslit call.
	/// </summary>
	private static Dictionary<string, string> transliter;

	/// <summary>
	/// Each entry lists single-digit moves such as "4+1", separated by spaces. Order matters:
	/// CheckNumbers searches from a topic's key back to the first key, so "B4" also allows every
	/// move listed under S1 to S9.
	/// </summary>
	public static Dictionary<string, string> allowedExamples = new Dictionary<string, string>
	{
		{ "S1", "0+1 1-1 2-1 3-1 4-1 6-1 7-1 8-1 9-1" },
		{ "S2", "1+1 0+2 2-2 3-2 4-2 7-2 8-2 9-2" },
		{ "S3", "2+1 1+2 0+3 3-3 4-3 8-3 9-3" },
		{ "S4", "3+1 2+2 1+3 0+4 4-4 9-4" },
		{ "S5", "5+1 6+1 7+1 8+1 5+2 6+2 7+2 5+3 6+3 5+4 0+5 1+5 2+5 3+5 4+5 5-5 6-5 7-5 8-5 9-5" },
		{ "S6", "0+6 1+6 2+6 3+6 6-6 7-6 8-6 9-6" },
		{ "S7", "0+7 1+7 2+7 7-7 8-7 9-7" },
		{ "S8", "0+8 1+8 8-8 9-8" },
		{ "S9", "0+9 9-9" },
		{ "B4", "1+4 2+4 3+4 4+4 5-4 6-4 7-4 8-4" },
		{ "B3", "2+3 3+3 4+3 5-3 6-3 7-3" },
		{ "B2", "3+2 4+2 5-2 6-2" },
		{ "B1", "4+1 5-1" },
		{ "F9", "1+9 2+9 3+9 4+9 6+9 7+9 8+9 9+9 0-9 1-9 2-9 3-9 5-9 6-9 7-9 8-9" },
		{ "F8", "2+8 3+8 4+8 7+8 8+8 9+8 0-8 1-8 2-8 5-8 6-8 7-8" },
		{ "F7", "3+7 4+7 8+7 9+7 0-7 1-7 5-7 6-7" },
		{ "F6", "4+6 9+6 0-6 5-6" },
		{ "F5", "5+5 6+5 7+5 8+5 9+5 0-5 1-5 2-5 3-5 4-5" },
		{ "F4", "6+4 7+4 8+4 9+4 0-4 1-4 2-4 3-4" },
		{ "F3", "7+3 8+3 9+3 0-3 1-3 2-3" },
		{ "F2", "8+2 9+2 0-2 1-2" },
		{ "F1", "9+1 0-1" },
		{ "FB6", "5+6 6+6 7+6 8+6 1-6 2-6 3-6 4-6" },
		{ "FB7", "5+7 6+7 7+7 2-7 3-7 4-7" },
		{ "FB8", "5+8 6+8 3-8 4-8" },
		{ "FB9", "5+9 4-9" }
	};

	/// <summary>
	/// Coroutine, so it must be run with StartCoroutine. The URL comes from the "ipUrl"
	/// command-line argument when present, otherwise a default. The callback is invoked once, with
	/// either the trimmed reply or an empty string.
	/// </summary>
	public static IEnumerator GetIP(Action<string> callback)
	{
		UnityWebRequest request = UnityWebRequest.Get(ApplicationEx.TryGetCmdArg("ipUrl", out var url) ? url : "http://icanhazip.com");
		yield return request.SendWebRequest();
		string text = request.downloadHandler.text;
		// A dotted IPv4 reply has exactly three dots; any other body, including an empty one,
		// yields an empty string.
		if (text.Count((char c) => c == '.') != 3)
		{
			callback(string.Empty);
			yield break;
		}
		callback(request.downloadHandler.text.Trim());
	}

	public static bool IsProperEmail(this string email)
	{
		string[] array = email.Split('@');
		bool hasValidAtParts = array.Length == 2 && array[0].Length > 0 && array[1].Length > 0 && !array[1].StartsWith(".");
		string[] array2 = email.Split('.');
		bool hasValidDotParts = array2.Length > 1 && array2[0].Length > 0 && array2[array2.Length - 1].Length > 0;
		if (hasValidAtParts && hasValidDotParts)
		{
			return true;
		}
		return false;
	}

	public static string GenerateNumberStr(int capacity)
	{
		string text = string.Empty;
		for (int i = 0; i < capacity; i++)
		{
			// Random.Range with int bounds excludes the upper bound, so each digit is 1 to 9 and
			// never zero; a capacity of 0 or less returns an empty string.
			text += UnityEngine.Random.Range(1, 10);
		}
		return text;
	}

	/// <summary>
	/// Produces "[2,3,11]" with no spaces or quotes, and "[]" for an empty array; the result is
	/// also logged.
	/// </summary>
	public static string GenerateMultFactorString(int[] factors)
	{
		string text = "[";
		for (int i = 0; i < factors.Length; i++)
		{
			text += factors[i];
			if (i < factors.Length - 1)
			{
				text += ",";
			}
		}
		text += "]";
		DebugEx.Log(text);
		return text;
	}

	/// <summary>
	/// Inverse of GetSequenceString: "[\"+5\", \"-3\"]" gives {"+5", "-3"}. An empty or all-space
	/// input throws on the index, and so does an item made of a single quote.
	/// </summary>
	public static string[] ParseSequenceStr(string seqStr)
	{
		string text = seqStr.Trim();
		// The closing bracket is removed before the opening one, so "[]" becomes "" and the split
		// returns an empty array.
		text = (text[text.Length - 1].Equals(']') ? text.Substring(0, text.Length - 1) : text);
		text = (text[0].Equals('[') ? text.Substring(1) : text);
		string[] array = text.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = array[i].Trim();
			array[i] = (array[i][array[i].Length - 1].Equals('"') ? array[i].Substring(0, array[i].Length - 1) : array[i]);
			array[i] = (array[i][0].Equals('"') ? array[i].Substring(1) : array[i]).Trim();
		}
		return array;
	}

	public static int[] ParseSequenceStr([CanBeNull] string[] seqStrArray)
	{
		if (seqStrArray == null)
		{
			return Array.Empty<int>();
		}
		int[] array = new int[seqStrArray.Length];
		for (int i = 0; i < seqStrArray.Length; i++)
		{
			// int.Parse accepts a leading sign, so "+5" gives 5; any non-numeric item throws
			// FormatException.
			array[i] = int.Parse(seqStrArray[i]);
		}
		return array;
	}

	/// <summary>
	/// Wraps each item in quotes and joins with commas, e.g. {"+5","-3"} gives ["+5","-3"]; the
	/// closing bracket is added after the last item.
	/// </summary>
	public static string GetSequenceString(string[] seqStrArray)
	{
		string text = "[";
		for (int i = 0; i < seqStrArray.Length; i++)
		{
			text = text + "\"" + seqStrArray[i] + "\"";
			if (i <= seqStrArray.Length - 2)
			{
				text += ",";
			}
			else
			{
				text += "]";
			}
		}
		return text;
	}

	/// <summary>
	/// Numbers beyond ±9999 are split: the thousands count is voiced with its sign, then a thousand
	/// clip, then the remainder without a sign. For 25300 that gives PLUS, 25, thousand, 300; for
	/// 25000 the remainder adds no clips.
	/// </summary>
	public static AudioClip[] AudioSequence(int number)
	{
		if (Mathf.Abs(number) > 9999)
		{
			return CreateAudio(number / 1000).Append(GetThousand(number)).Concat(CreateAudio(number - number / 1000 * 1000, isFirst: false))
				.ToArray();
		}
		return CreateAudio(number);
	}

	/// <summary>
	/// Picks the thousand clip form from the second digit of |number|, only when number/1000 is at
	/// least 20. For 21500 the suffix is "1", for 23000 it is "2", and for 25000 or any negative
	/// number there is no suffix.
	/// </summary>
	public static AudioClip GetThousand(int number)
	{
		string text = Path.Combine(Path.Combine(Session.AUDIO_PATH, Session.VOICEOVER_PATH, Session.Language.ToString()), Session.AUDIO_NUMBERS_PATH);
		int num = int.Parse(Mathf.Abs(number).ToString()[1].ToString());
		string text2 = ((number / 1000 >= 20) ? ((num == 1) ? "1" : ((num <= 1 || num >= 5) ? "" : "2")) : "");
		return Resources.Load<AudioClip>(Path.Combine(text, "thousand" + text2));
	}

	/// <summary>
	/// Resources.Load returns null for a missing clip, so the array may hold nulls; Combine skips
	/// them.
	/// </summary>
	private static AudioClip[] CreateAudio(int number, bool isFirst = true)
	{
		List<AudioClip> list = new List<AudioClip>();
		string text = Path.Combine(Session.AUDIO_PATH, Session.VOICEOVER_PATH, Session.Language.ToString());
		text = Path.Combine(text, Session.AUDIO_NUMBERS_PATH);
		// A sign clip is added for every first part, so zero and positive numbers both start with
		// PLUS.
		if (isFirst)
		{
			if (number < 0)
			{
				list.Add(Resources.Load<AudioClip>(Path.Combine(text, "MINUS")));
			}
			else
			{
				list.Add(Resources.Load<AudioClip>(Path.Combine(text, "PLUS")));
			}
		}
		if (number == 0)
		{
			// Zero gives PLUS then "0" as a first part, and no clips at all as a remainder.
			if (isFirst)
			{
				list.Add(Resources.Load<AudioClip>(Path.Combine(text, "0")));
			}
			return list.ToArray();
		}
		string text2 = Mathf.Abs(number).ToString();
		for (int i = 0; i < text2.Length; i++)
		{
			// Count of digits from this position to the end, including the current one.
			int num = text2.Length - i;
			int num2 = int.Parse(text2[i].ToString());
			int num3 = 0;
			// Tens with a nonzero digit are voiced together with the units as one clip, and the
			// loop skips the units. For 4523 the clips are 4000, 500 and 23.
			if (num == 2 && num2 != 0)
			{
				num3 = int.Parse(text2.Substring(i, 2));
				i++;
			}
			else
			{
				if (num2 == 0)
				{
					continue;
				}
				// Zero digits are skipped, so 4503 gives 4000, 500 and 3.
				num3 = num2 * (int)Mathf.Pow(10f, num - 1);
			}
			list.Add(Resources.Load<AudioClip>(Path.Combine(text, num3.ToString())));
		}
		return list.ToArray();
	}

	/// <summary>
	/// One note clip per decimal digit. For negative numbers each nonzero digit uses a "-" name, so
	/// -105 loads "-1", "0" and "-5".
	/// </summary>
	public static AudioClip[] NoteSequence(int number)
	{
		List<AudioClip> list = new List<AudioClip>();
		bool flag = number < 0;
		string text = Mathf.Abs(number).ToString();
		for (int i = 0; i < text.Length; i++)
		{
			string text2 = text[i].ToString();
			if (flag && !text2.Equals("0"))
			{
				text2 = "-" + text2;
			}
			list.Add(Resources.Load<AudioClip>(Path.Combine(Session.NOTES_PATH, text2)));
		}
		return list.ToArray();
	}

	/// <summary>
	/// Joins the clips end to end. It returns null for null or empty input, and when every clip is
	/// null or has no samples.
	/// </summary>
	public static AudioClip Combine(params AudioClip[] clips)
	{
		if (clips == null || clips.Length == 0)
		{
			return null;
		}
		int num = 0;
		for (int i = 0; i < clips.Length; i++)
		{
			if (!(clips[i] == null))
			{
				num += clips[i].samples * clips[i].channels;
			}
		}
		float[] array = new float[num];
		// The total is reused as the write offset for the second pass.
		num = 0;
		for (int j = 0; j < clips.Length; j++)
		{
			if (!(clips[j] == null))
			{
				float[] array2 = new float[clips[j].samples * clips[j].channels];
				clips[j].GetData(array2, 0);
				array2.CopyTo(array, num);
				num += array2.Length;
			}
		}
		if (num == 0)
		{
			return null;
		}
		// The result is always created with one channel at 44100 Hz; samples are copied as they
		// come, with no resampling or channel mixing.
		AudioClip audioClip = AudioClip.Create("Combine", num, 1, 44100, stream: false);
		audioClip.SetData(array, 0);
		return audioClip;
	}

	public static string GetTopicShortName(GameType gameType, int[] topic)
	{
		string topicName;
		return GetTopicShortName(gameType, topic, out topicName);
	}

	/// <summary>
	/// For Multiply, each nonzero flag index maps through MULTIPLY_TOPICS. {1,0,0,0,0,0,0,0,1}
	/// gives the localized prefix plus "2, 11" and topicName "M11", and topicName stays "M2" when
	/// no index is in range. Other game types read theme buttons instead.
	/// </summary>
	public static string GetTopicShortName(GameType gameType, int[] topic, out string topicName)
	{
		if (gameType == GameType.Multiply)
		{
			List<int> list = new List<int>();
			for (int i = 0; i < topic.Length; i++)
			{
				if (topic[i] != 0)
				{
					list.Add(i);
				}
			}
			string text = Session.GetLanguageString("multiplierTopic") + " ";
			topicName = "M2";
			for (int j = 0; j < list.Count; j++)
			{
				int num = list[j];
				if (num < MULTIPLY_TOPICS.Length)
				{
					string text2 = ((j < list.Count - 1) ? ", " : string.Empty);
					text = text + MULTIPLY_TOPICS[num] + text2;
					topicName = "M" + MULTIPLY_TOPICS[num];
				}
			}
			return text;
		}
		List<int> list2 = new List<int>();
		for (int k = 0; k < topic.Length; k++)
		{
			// Only flags equal to exactly 1 count here, unlike the nonzero test in the Multiply
			// branch.
			if (topic[k] == 1)
			{
				list2.Add(k);
			}
		}
		// PlusMinus reads themePlusAndMinusPanel; every other type reads themePlusMinusPanel.
		// Inactive buttons are included.
		UIThemeBtn[] array = ((gameType != GameType.PlusMinus) ? Singleton<UIThemesManager>.I.themePlusMinusPanel.GetComponentsInChildren<UIThemeBtn>(includeInactive: true) : Singleton<UIThemesManager>.I.themePlusAndMinusPanel.GetComponentsInChildren<UIThemeBtn>(includeInactive: true));
		List<KeyValuePair<ThemeType, string>> list3 = new List<KeyValuePair<ThemeType, string>>();
		ThemeType themeType = ThemeType.None;
		string text3 = "";
		for (int l = 0; l < list2.Count; l++)
		{
			UIThemeBtn[] array2 = array;
			foreach (UIThemeBtn uIThemeBtn in array2)
			{
				if (list2[l] == uIThemeBtn.id)
				{
					ThemeType themeType2 = uIThemeBtn.themeType;
					string text4 = uIThemeBtn.GetComponentInChildren<TextMeshProUGUI>(includeInactive: true).text.Trim();
					// The last matching button decides topicName; when its label is a digit,
					// topicName takes the shape of an allowedExamples key such as "B4".
					themeType = themeType2;
					text3 = text4;
					list3.Add(new KeyValuePair<ThemeType, string>(themeType2, text4));
				}
			}
		}
		string text5 = "";
		switch (themeType)
		{
		case ThemeType.Simple:
			text5 = "S";
			break;
		case ThemeType.Bro:
			text5 = "B";
			break;
		case ThemeType.Friend:
			text5 = "F";
			break;
		case ThemeType.BroFriend:
			text5 = "FB";
			break;
		default:
			// Reached when no flag matched a button id, because themeType is then still None.
			throw new ArgumentOutOfRangeException();
		}
		topicName = text5 + text3;
		string text6 = string.Empty;
		ThemeType themeType3 = ThemeType.None;
		// Consecutive entries of one theme share a single level heading. (Simple,"1"),
		// (Simple,"2"), (Bro,"4") give level-for-Simple "1, 2", then level-for-Bro "4", where each
		// level string is "topicLevel" plus the theme's numeric value.
		for (int m = 0; m < list3.Count; m++)
		{
			if (list3[m].Key == themeType3)
			{
				text6 = text6 + ", " + list3[m].Value;
				continue;
			}
			themeType3 = list3[m].Key;
			if (text6.Length > 0)
			{
				text6 += ", ";
			}
			text6 = text6 + Session.GetLanguageString("topicLevel" + (int)list3[m].Key) + " " + list3[m].Value;
		}
		return text6;
	}

	/// <summary>
	/// A delay of 0.6 or more gives a flat 10 seconds; otherwise the bonus grows with sequence
	/// length. A delay of 0.45 with 20 steps gives 10 + 1.6 × 20 = 42, and a delay of 0.2 with 20
	/// steps gives 10 + 5 × 0.2 × 20 = 30.
	/// </summary>
	public static float GetBonusTime(float delay, int sequenceLength)
	{
		float num ;
		if (delay >= 0.6f)
		{
			num = 10f;
		}
		else if ((double)delay >= 0.5)
		{
			num = 10f + 1.5f * (float)sequenceLength;
		}
		else if ((double)delay >= 0.4)
		{
			num = 10f + 1.6f * (float)sequenceLength;
		}
		else if ((double)delay >= 0.3)
		{
			num = 10f + 1.5f * (float)sequenceLength;
		}
		else
		{
			num = 10f + 5f * delay * (float)sequenceLength;
		}
		return num;
	}

	/// <summary>
	/// Maps one character at a time and copies unmapped characters as they are, so "Щука" becomes
	/// "Schuka"; a null source throws.
	/// </summary>
	public static string GetTranslit(string sourceText)
	{
		if (transliter == null)
		{
			PrepareTranslit();
		}
		string text = string.Empty;
		for (int i = 0; i < sourceText.Length; i++)
		{
			if (transliter.ContainsKey(sourceText[i].ToString()))
			{
				text += transliter[sourceText[i].ToString()];
			}
			else
			{
				text += sourceText[i];
			}
		}
		return text;
	}

	/// <summary>
	/// Truncates to whole seconds and never caps minutes: 3725 seconds gives "62:05". FormatTime
	/// switches to an hours field instead.
	/// </summary>
	public static string TimeFormatter(float t)
	{
		int num = (int)(t / 60f);
		int num2 = (int)(t - (float)(num * 60));
		return ((num < 10) ? "0" : string.Empty) + num + ":" + ((num2 < 10) ? "0" : string.Empty) + num2;
	}

	/// <summary>
	/// With a parent, only that hierarchy is searched. With none, the UIPrimeController object is
	/// searched when its instance check passes, and then every loaded scene root. A component can
	/// be listed twice when that object also lies in a loaded scene.
	/// </summary>
	public static List<T> FindAllObjectsOfType<T>(GameObject parent = null)
	{
		List<T> list = new List<T>();
		// Records the caller's null before parent is reassigned; this choice decides whether
		// scenes are scanned.
		bool flag = parent == null;
		if (parent == null && Singleton<UIPrimeController>.CheckInstance(true))
		{
			parent = Singleton<UIPrimeController>.I.gameObject;
		}
		if (parent != null)
		{
			list.AddRange(parent.GetComponentsInChildren<T>(includeInactive: true));
		}
		if (flag)
		{
			for (int i = 0; i < UnityEngine.SceneManagement.SceneManager.sceneCount; i++)
			{
				UnityEngine.SceneManagement.Scene sceneAt = UnityEngine.SceneManagement.SceneManager.GetSceneAt(i);
				if (!sceneAt.isLoaded)
				{
					continue;
				}
				GameObject[] rootGameObjects = sceneAt.GetRootGameObjects();
				foreach (GameObject gameObject in rootGameObjects)
				{
					list.AddRange(gameObject.GetComponentsInChildren<T>(includeInactive: true));
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Builds a map for 33 lowercase and 33 uppercase letters, then assigns the finished map to the
	/// field in one step.
	/// </summary>
	private static void PrepareTranslit()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary.Add("а", "a");
		dictionary.Add("б", "b");
		dictionary.Add("в", "v");
		dictionary.Add("г", "g");
		dictionary.Add("д", "d");
		dictionary.Add("е", "e");
		dictionary.Add("ё", "yo");
		dictionary.Add("ж", "zh");
		dictionary.Add("з", "z");
		dictionary.Add("и", "i");
		dictionary.Add("й", "j");
		dictionary.Add("к", "k");
		dictionary.Add("л", "l");
		dictionary.Add("м", "m");
		dictionary.Add("н", "n");
		dictionary.Add("о", "o");
		dictionary.Add("п", "p");
		dictionary.Add("р", "r");
		dictionary.Add("с", "s");
		dictionary.Add("т", "t");
		dictionary.Add("у", "u");
		dictionary.Add("ф", "f");
		dictionary.Add("х", "h");
		dictionary.Add("ц", "c");
		dictionary.Add("ч", "ch");
		dictionary.Add("ш", "sh");
		dictionary.Add("щ", "sch");
		dictionary.Add("ъ", "j");
		dictionary.Add("ы", "i");
		dictionary.Add("ь", "j");
		dictionary.Add("э", "e");
		dictionary.Add("ю", "yu");
		dictionary.Add("я", "ya");
		dictionary.Add("А", "A");
		dictionary.Add("Б", "B");
		dictionary.Add("В", "V");
		dictionary.Add("Г", "G");
		dictionary.Add("Д", "D");
		dictionary.Add("Е", "E");
		dictionary.Add("Ё", "Yo");
		dictionary.Add("Ж", "Zh");
		dictionary.Add("З", "Z");
		dictionary.Add("И", "I");
		dictionary.Add("Й", "J");
		dictionary.Add("К", "K");
		dictionary.Add("Л", "L");
		dictionary.Add("М", "M");
		dictionary.Add("Н", "N");
		dictionary.Add("О", "O");
		dictionary.Add("П", "P");
		dictionary.Add("Р", "R");
		dictionary.Add("С", "S");
		dictionary.Add("Т", "T");
		dictionary.Add("У", "U");
		dictionary.Add("Ф", "F");
		dictionary.Add("Х", "H");
		dictionary.Add("Ц", "C");
		dictionary.Add("Ч", "Ch");
		dictionary.Add("Ш", "Sh");
		dictionary.Add("Щ", "Sch");
		dictionary.Add("Ъ", "J");
		dictionary.Add("Ы", "I");
		dictionary.Add("Ь", "J");
		dictionary.Add("Э", "E");
		dictionary.Add("Ю", "Yu");
		dictionary.Add("Я", "Ya");
		transliter = dictionary;
	}

	/// <summary>
	/// "3/10" becomes "4/10". The count is not capped, so "10/10" becomes "11/10"; parts after the
	/// second are dropped; input that does not parse is returned unchanged.
	/// </summary>
	public static string GetNextCyclesDone(string cycles_done)
	{
		string[] array = cycles_done.Split('/');
		if (array.Length >= 2 && int.TryParse(array[0], out var result) && int.TryParse(array[1], out var result2))
		{
			return $"{result + 1}/{result2}";
		}
		return cycles_done;
	}

	/// <summary>
	/// Indices 0–7 give level 1 with 2–9, 8–11 give level 2 with 4 down to 1, 12–20 give level 3
	/// with 9 down to 1, and 21–24 give level 4 with 6–9. For example, 15 gives level 3 with 6;
	/// anything above 24 gives "".
	/// </summary>
	public static string ThemeToString(int topic)
	{
		string text = "";
		if (topic <= 7)
		{
			text = $"{Session.GetLanguageString("topicLevel1")} {topic + 2}";
		}
		else if (topic <= 11)
		{
			text = $"{Session.GetLanguageString("topicLevel2")} {5 - (topic - 7)}";
		}
		else if (topic <= 20)
		{
			text = $"{Session.GetLanguageString("topicLevel3")} {10 - (topic - 11)}";
		}
		else if (topic <= 24)
		{
			text = $"{Session.GetLanguageString("topicLevel4")} {topic - 20 + 5}";
		}
		return text;
	}

	/// <summary>
	/// Returns the highest index with a nonzero flag, or 0 if none, shifted by 12 for Plus and
	/// Minus: {1,1,0,1,0} with Plus gives 15.
	/// </summary>
	public static int GetMaxTopic(GameType gameType, int[] topics)
	{
		int num = 0;
		for (int num2 = topics.Length - 1; num2 >= 0; num2--)
		{
			if (topics[num2] != 0)
			{
				num = num2;
				break;
			}
		}
		if (gameType == GameType.Plus || gameType == GameType.Minus)
		{
			num += 12;
		}
		return num;
	}

	/// <summary>
	/// A zero right digit always passes. An unknown topic starts from the last key and so allows
	/// every table. "4+1" fails for "S3", because only S1 to S3 are searched, and passes for "B1".
	/// </summary>
	public static bool CheckNumbers(int leftNumber, int rightNumber, string topic)
	{
		if (rightNumber == 0)
		{
			return true;
		}
		List<string> list = allowedExamples.Keys.ToList();
		int num = list.IndexOf(topic);
		if (num < 0)
		{
			num = list.Count - 1;
		}
		// A negative right digit already carries its minus sign, so only "+" is added.
		string text = string.Concat(leftNumber, (rightNumber > 0) ? "+" : "", rightNumber);
		for (int num2 = num; num2 >= 0; num2--)
		{
			string text2 = list[num2];
			string[] array = allowedExamples[text2].Split();
			for (int i = 0; i < array.Length; i++)
			{
				if (array[i] == text)
				{
					DebugEx.Log($"{text2}: {text}");
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// The first operation is the starting value, and each later one is checked against the running
	/// total until the first failure. An empty operations array throws, and a single operation
	/// returns true.
	/// </summary>
	public static bool CheckExample(string topic, GameSequence sequence)
	{
		Operation[] operations = sequence.operations;
		bool result = true;
		int num = operations[0].GetNumber();
		for (int i = 1; i < operations.Length; i++)
		{
			int number = operations[i].GetNumber();
			result = CheckExample(num, number, topic);
			if (!result)
			{
				break;
			}
			num += number;
		}
		return result;
	}

	/// <summary>
	/// Checks each digit column on its own, after padding with zeros, with no carry between
	/// columns. 21 - 11 under "S1" checks "2-1" and "1-1", and both pass.
	/// </summary>
	public static bool CheckExample(int leftNumber, int rightNumber, string topic)
	{
		string text = leftNumber.ToString();
		string text2 = Mathf.Abs(rightNumber).ToString();
		int val = Mathf.Max(text.Length, text2.Length);
		text = text.PadLeft(val, '0');
		text2 = text2.PadLeft(val, '0');
		bool result = true;
		for (int i = 0; i < val; i++)
		{
			int num = int.Parse(text[i].ToString());
			// Every digit of a negative right number is negated; zero digits stay 0 and pass.
			int rightNumber2 = int.Parse(text2[i].ToString()) * ((rightNumber <= 0) ? (-1) : 1);
			if (!CheckNumbers(num, rightNumber2, topic))
			{
				result = false;
				break;
			}
		}
		DebugEx.Log($"{leftNumber} {((rightNumber < 0) ? "" : "+")} {rightNumber}: {topic} = {result}");
		return result;
	}

	public static bool CheckExample(int leftNumber, int rightNumber, int topic_id)
	{
		return CheckExample(leftNumber, rightNumber, AccessStatus.TopicIdToNew(topic_id));
	}

	/// <summary>
	/// Any value other than 0, 50 or 100 throws, with the value as the message.
	/// </summary>
	public static string OpnumToString(int value)
	{
		switch (value)
		{
		case 0:
			return "no";
		case 50:
			return "fifty";
		case 100:
			return "hundred";
		default:
			throw new NotImplementedException(value.ToString());
		}
	}

	/// <summary>
	/// Each left number has exactly the given number of digits (10^(d-1) up to 10^d - 1), and the
	/// factors cycle: {3,7} with count 3 gives ?x3, ?x7, ?x3. An empty factors array throws
	/// DivideByZeroException once count is positive.
	/// </summary>
	public static GameSequence GetMultSeq(int[] factors, int digits, int count)
	{
		int num = (int)Mathf.Pow(10f, digits - 1);
		int num2 = (int)Mathf.Pow(10f, digits);
		List<string> list = new List<string>();
		for (int i = 0; i < count; i++)
		{
			int num3 = UnityEngine.Random.Range(num, num2);
			int num4 = factors[i % factors.Length];
			list.Add($"{num3}x{num4}");
		}
		return new GameSequence(list);
	}

	/// <summary>
	/// Applies only to two-digit requests with an opnum. "+25" with four_hundred becomes "+415";
	/// fifty and hundred leave the item unchanged, and other values rewrite it with a "+" prefix.
	/// </summary>
	[Obsolete("Use GetSeq instead")]
	public static void ApplyOpnum(SequenceResponse sequence, SequenceRequest request)
	{
		if (request.digits != 2 || string.IsNullOrEmpty(request.opnum))
		{
			return;
		}
		int num = int.Parse(sequence.sequence[0]);
		switch (request.opnum)
		{
		case "fifty":
		case "hundred":
			return;
		case "four_hundred":
			num += 390;
			break;
		case "five_hundred":
			num += 490;
			break;
		}
		sequence.sequence[0] = $"+{num}";
	}

	/// <summary>
	/// Negative input is clamped to zero. Output is "mm:ss" below one hour and "hh:mm:ss" from one
	/// hour on, so 75.6 gives "01:15".
	/// </summary>
	public static string FormatTime(float timer)
	{
		if (timer < 0f)
		{
			timer = 0f;
		}
		DateTime time = new DateTime().AddSeconds(timer);
		if (time.Hour >= 1)
		{
			return time.ToString("hh:mm:ss", CultureInfo.InvariantCulture);
		}
		return time.ToString("mm:ss", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// UTF-8 bytes encoded as Base64, so "abc" gives "YWJj"; a null string throws.
	/// </summary>
	public static string GetBase64(this string text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}
}
