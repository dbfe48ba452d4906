/*
 * Panel subtype that adds no behavior; it only opens and closes as a base Panel.
 */
using UnityEngine;

namespace TeacherPro
{
    public class HelpPanel : Panel
    {
    }
}
