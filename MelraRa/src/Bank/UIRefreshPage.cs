/*
 * Page base that calls UpdateData on Show when not yet loaded or when CartManager reports edits,
 * clearing that flag; going back resets loaded.
 */
using System;
using MelraRa.Helpers;

namespace Bank
{
	public class UIRefreshPage : UIPage
	{
		[NonSerialized]
		public bool loaded;

		public override void Show()
		{
			base.Show();

			if (!loaded || CartManager.I.edited)
			{
				CartManager.I.edited = false;
				UpdateData();
			}
		}

		public override void ToPrevious()
		{
			base.ToPrevious();
			loaded = false;
		}

		public virtual void UpdateData()
		{
		}
	}
}
