/*
 * Panel with two buttons: exit quits the application and back closes this panel.
 */
using UnityEngine;
using Lean.Gui;

namespace TeacherPro
{
	public class SchoolsPanel : Panel {

		[SerializeField] LeanButton exitBtn;
		[SerializeField] LeanButton backBtn;


		void Start () {

			exitBtn.OnClick.AddListener (() => {

				Application.Quit ();
			});

			backBtn.OnClick.AddListener (() => {
				Close ();
			});

		}

	}


}
