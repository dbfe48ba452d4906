/*
 * Holds test settings in the Unity Inspector: a mode, a hidden hash, a match timeout, a
 * reorderable list of game steps, an offset limited to 0–200 and a target number. It has no
 * methods.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MelraRa.WebSocketHelper;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace MelraRa.DevHelpers
{
  public class TestStepDev : MonoBehaviour
  {
    public TestMode testMode;
    [HideInInspector] public uint testHash;
    public ushort timeOutMatch;
    [ReorderableList] public List<TestGame.GameStep> steps;
    [Range(0, 200)] public byte testOfs = 10;
    public uint tgtNumber = 99;
  }
}
