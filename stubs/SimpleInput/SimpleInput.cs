// Stands in for SimpleInput: an axis is the sum of the enabled joysticks' AxisInputs under its key, 0 until one is set (e.g. by a `set` command).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public static class SimpleInput
{
    internal static readonly List<AxisInput> axes = new List<AxisInput>();

    public static float GetAxis(string axis)
    {
        var value = 0f;
        foreach (var input in axes)
        {
            if (input.Key == axis)
                value += input.value;
        }
        return value;
    }

    public class AxisInput
    {
        public string Key;
        public float value;
    }
}

namespace SimpleInputNamespace
{
    public class Joystick : MonoBehaviour
    {
        public SimpleInput.AxisInput xAxis = new SimpleInput.AxisInput();
        public SimpleInput.AxisInput yAxis = new SimpleInput.AxisInput();

        private void OnEnable() => SimpleInput.axes.AddRange(new[] { xAxis, yAxis });

        private void OnDisable()
        {
            SimpleInput.axes.Remove(xAxis);
            SimpleInput.axes.Remove(yAxis);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            xAxis.value = 0f;
            yAxis.value = 0f;
        }
    }

    public class SimpleInputDragListener : MonoBehaviour { }
}
