/*
 * An empty MonoBehaviour with no fields or behaviour of its own.
 */
using UnityEngine;

namespace MelraRa.DevHelpers
{
  public class ReconnectTester : MonoBehaviour
  {
  }
}
