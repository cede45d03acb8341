/*
 * Turns off wheel scrolling of the ScrollRect while the window is unfocused by setting its
 * sensitivity to zero. The value saved at unfocus, or at Initialise, is restored when focus
 * returns.
 */
using UnityEngine;
using UnityEngine.UI;

namespace GridUI
{
	public class ScrollWindow : GameWindow
	{
		[SerializeField] private ScrollRect scrollRect;

		float storedSensitivity;

		public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
		{
			base.Initialise(prefabManager, spriteManager);

			storedSensitivity = scrollRect.scrollSensitivity;
		}

		public override void SetFocus(bool isFocused)
		{
			base.SetFocus(isFocused);

			if(isFocused)
			{
				scrollRect.scrollSensitivity = storedSensitivity;
			}
			else
			{
				storedSensitivity = scrollRect.scrollSensitivity;
				scrollRect.scrollSensitivity = 0;
			}
		}
	}
}
