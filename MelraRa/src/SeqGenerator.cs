/*
 * Builds a text report of example sequences. For each tuple it keeps requesting from Session until
 * it has the wanted number of distinct sequences, then writes the result to the log and to a file.
 * A coroutine on Session drives the requests one at a time. Each request waits for its callback
 * before the next one is sent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public class SeqGenerator
{
    public void Start()
    {

        Session.I.StartCoroutine(Run());

    }

    IEnumerator Run()
    {
        // The tuple fields, in order, are: game type, label, topic id, capacity, actions, wanted
        // count of distinct sequences, and a string passed as the sixth request argument.
        var items = new[]
        {
            (GameType.Plus, "друг 7", 2, Capacity.One, 15, 10, ""),
            (GameType.Plus, "друг 6", 3, Capacity.One, 15, 10, ""),
            (GameType.Plus, "друг 5", 4, Capacity.One, 15, 10, ""),
            (GameType.Plus, "друг 4", 5, Capacity.One, 15, 10, ""),
            (GameType.Plus, "друг 3", 6, Capacity.One, 15, 10, ""),
            (GameType.Plus, "друг 2", 7, Capacity.One, 15, 10, ""),
            (GameType.Plus, "друг 1", 8, Capacity.One, 15, 10, ""),

            (GameType.Minus, "друг 7", 2, Capacity.One, 15, 10, ""),
            (GameType.Minus, "друг 6", 3, Capacity.One, 15, 10, ""),
            (GameType.Minus, "друг 5", 4, Capacity.One, 15, 10, ""),
            (GameType.Minus, "друг 4", 5, Capacity.One, 15, 10, ""),
            (GameType.Minus, "друг 3", 6, Capacity.One, 15, 10, ""),
            (GameType.Minus, "друг 2", 7, Capacity.One, 15, 10, ""),
            (GameType.Minus, "друг 1", 8, Capacity.One, 15, 10, ""),

            (GameType.PlusMinus, "друг+брат 6", 21, Capacity.Two, 10, 20, ""),
            (GameType.PlusMinus, "друг+брат 7", 22, Capacity.Two, 10, 20, ""),
            (GameType.PlusMinus, "друг+брат 8", 23, Capacity.Two, 10, 20, ""),
            (GameType.PlusMinus, "друг+брат 9", 24, Capacity.Two, 10, 20, ""),

            (GameType.PlusMinus, "друг+брат 9", 24, Capacity.Three, 5, 20, ""),
            (GameType.Plus, "друг+брат 9", 12, Capacity.Three, 5, 20, ""),
            (GameType.Minus, "друг+брат 9", 12, Capacity.Three, 5, 20, "")
        };

        var sb = new StringBuilder();
        for(int i = 0; i < items.Length; i++)
        {
            var t = items[i];

            var results = new List<string>();

            // The header shows Item5 as the number of actions and Item6 as the wanted count.
            sb.AppendLine($"{GameTypeToString(t.Item1)} {t.Item2}; Разрядность:{t.Item4}; Действий: {t.Item5}; Количество: {t.Item6}");

            var count = 0;

            int requestCount = 0;
            // Stops once Item6 distinct sequences are gathered or after 100 requests, whichever
            // comes first. For example, the first tuple wants 10, so repeated sequences cost extra
            // requests up to that cap.
            while (count < t.Item6 && requestCount < 100)
            {
                bool wait = true;

                Session.I.RequestSorobanSequence(new[] { t.Item3 }, t.Item1, t.Item5, t.Item4, "", t.Item7, random: false, response =>
                {
                    wait = false;
                    // The parts of the returned sequence are joined into one string, so uniqueness
                    // is checked on the whole concatenated sequence.
                    string seq = response.sequence.Aggregate((s, s1) => s + s1) ?? "";
                    if (!results.Contains(seq))
                    {
                        results.Add(seq);
                        sb.AppendLine("\t" + seq);
                        count++;
                    }
                });

                requestCount++;

                // After sending, the coroutine yields a frame and then waits until the callback
                // clears wait, so requests never overlap.
                yield return new WaitForEndOfFrame();

                while (wait)
                    yield return null;
            }

            sb.AppendLine();

            yield return new WaitForEndOfFrame();
        }

        yield return new WaitForEndOfFrame();

        Debug.Log(sb);
        // The file is written to the working directory, and its name includes the local short
        // date.
        File.WriteAllText($"Примеры_{DateTime.Now.ToShortDateString()}.txt", sb.ToString());
    }

    /// <summary>
    /// Any type other than these three gives an empty label.
    /// </summary>
    private string GameTypeToString(GameType type)
    {
        switch (type)
        {
            case GameType.PlusMinus:
                return "Дед";
            case GameType.Plus:
                return "Флаш+";
            case GameType.Minus:
                return "Флаш-";
            default:
                return "";
        }
    }
}
