/*
 * Fetches timing statistics for the current homework, decides whether the control step passed, and
 * reports the result to LessonsController.ContinueLesson(bool).
 */
using System.Collections.Generic;
using Utils;
using UnityEngine;
using System.Linq;
using MelraRa.TestGame;
using Api;
using Api.Types;

public class StatRequest : Singleton<StatRequest>
{
    private Homework _homework;
    [SerializeField] string _dataStat;
    Dictionary<string, int> stat;

    public void GetStat(Homework homework) => HomeworkApi.GetStat(homework, LoadStat);

    private void LoadStat(GameSequence sequence)
    {
        // Missing statistics count as a failed check.
        if (sequence.stat == null)
        {
            DebugEx.Log("Ошибка нет данных");
            LessonsController.I.ContinueLesson(false);
        }
        else
        {
            LessonsController.I.ContinueLesson(CheckOperations(sequence.stat));
        }
        
       
    }

    private bool CheckOperations(Dictionary<string, int> stat)
    {
        float checkTime;
        List<string> operations;
        LessonsController.I.GetOperationsAndTime(out checkTime, out operations);
        bool[] resultArray = new bool[operations.Count];
        // Each operation passes when its recorded value is nonzero and no more than checkTime, or
        // when it is 0, meaning no data; a missing key fails. With checkTime 3, values 2 and 0
        // pass and 4 fails. An empty operation list passes, because All is true on no elements.
        for(int i = 0; i < operations.Count; i++)
        {
            string currOper = operations[i];
            if (stat.ContainsKey(currOper))
            {
                if (stat[currOper] != 0)
                {
                    if (stat[currOper] <= checkTime)
                    {
                        resultArray[i] = true;
                    }
                    else
                    {
                        resultArray[i] = false;
                    }
                }
                else
                {
                    DebugEx.Log("данных нет");
                    resultArray[i] = true;
                }
                   
            }
            else
            {
                DebugEx.Log("такого ключа нет");
                resultArray[i] = false;
            }
                
        }
        return resultArray.All(r => r == true);
    } 
}
