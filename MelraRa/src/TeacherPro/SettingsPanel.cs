/*
 * Panel type with no members of its own beyond the base Panel.
 */
using UnityEngine;

namespace TeacherPro
{
	public class SettingsPanel : Panel {

	}

}
