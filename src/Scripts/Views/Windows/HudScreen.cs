/*
 * Drives a status bar of indicator images for the connection, edit, lock, fault, dyno, unsaved and
 * focus states, and registers this screen's keyboard shortcuts with ActionManager when it is
 * initialised. The connection state is kept in connectionState and shown by one of three images.
 * The searching and connected images flash through a single coroutine tracked in flashCo. The
 * connection setters always record the state but only touch images while the object is active in
 * the hierarchy, so SetActive replays the stored state when the screen is shown again. Each key
 * handler acts only on the Down action and hands the work to GridManager, UIController,
 * MenuManager or VelroTroManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GridUI
{
	public class HudScreen
		: GameScreen
	{
		[SerializeField]
		Image ecuDisconnectedImage;
		[SerializeField]
		Image ecuSearchingImage;
		[SerializeField]
		Image ecuConnectedImage;
		[SerializeField]
		Image editDisabledImage;
		[SerializeField]
		Image unsavedDataImage;
		[SerializeField]
		Image lockedImage;
		[SerializeField]
		Image dynoImage;
		[SerializeField]
		Image faultImage;
		[SerializeField]
		Image focusHighlight;

		public GameObject menuParent;

		public Menu tabMenu;

		Coroutine flashCo;

		enum ConnectionState
		{
			Disconnected,
			Searching,
			Connected,
		}

		/// <summary>
		/// Last requested connection state, kept even while the screen is inactive so that
		/// SetActive can redraw it; StopFlash relies on flashCo so only one image flashes at a
		/// time.
		/// </summary>
		ConnectionState connectionState;

		/************************************************************************/

		public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
		{
			base.Initialise(prefabManager, spriteManager);

			// N shrinks and M grows the label scale by 0.1 per press; DeltaLabelScale picks which
			// labels from whether left Shift is held.
			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				DeltaLabelScale(action, -0.1f);
			}
			, gameObject,
			KeyCode.N);

			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				DeltaLabelScale(action, 0.1f);
			}
			, gameObject,
			KeyCode.M);

			ActionManager.instance.AddKeyAction(AutoConnect, gameObject, KeyCode.K);
			ActionManager.instance.AddKeyAction(LabelAllPoints, gameObject, KeyCode.J);
			ActionManager.instance.AddKeyAction(AutoSelectPoint, gameObject, KeyCode.P);

			// Number keys pick grids by index: keys 1 through 9 give indices 0 through 8, and key
			// 0 gives index 9.
			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				SetGrid(action, 0);
			}
			, gameObject,
			KeyCode.Alpha1);

			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				SetGrid(action, 1);
			}
			, gameObject,
			KeyCode.Alpha2);

			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				SetGrid(action, 2);
			}
			, gameObject,
			KeyCode.Alpha3);

			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				SetGrid(action, 3);
			}
			, gameObject,
			KeyCode.Alpha4);

			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				SetGrid(action, 4);
			}
			, gameObject,
			KeyCode.Alpha5);

			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				SetGrid(action, 5);
			}
			, gameObject,
			KeyCode.Alpha6);

			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				SetGrid(action, 6);
			}
			, gameObject,
			KeyCode.Alpha7);

			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				SetGrid(action, 7);
			}
			, gameObject,
			KeyCode.Alpha8);

			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				SetGrid(action, 8);
			}
			, gameObject,
			KeyCode.Alpha9);

			ActionManager.instance.AddKeyAction((ActionManager.ActionType action) =>
			{
				SetGrid(action, 9);
			}
			, gameObject,
			KeyCode.Alpha0);

			// At start the edit-disabled and disconnected images are shown and every other
			// indicator is hidden, matching the Disconnected state recorded below.
			faultImage.gameObject.SetActive(false);
			editDisabledImage.gameObject.SetActive(true);
			dynoImage.gameObject.SetActive(false);
			lockedImage.gameObject.SetActive(false);
			unsavedDataImage.gameObject.SetActive(false);
			ecuConnectedImage.gameObject.SetActive(false);
			ecuSearchingImage.gameObject.SetActive(false);
			ecuDisconnectedImage.gameObject.SetActive(true);
			connectionState = ConnectionState.Disconnected;
		}
		
		public override void SetActive(bool isActive)
		{
			base.SetActive(isActive);

			// Coroutines cannot start on an inactive object and deactivating an object stops them,
			// so the connection image and any flashing are rebuilt from connectionState each time
			// the screen is shown.
			if (isActive)
			{
				switch (connectionState)
				{
					case ConnectionState.Disconnected:
						SetDisconnected();
						break;

					case ConnectionState.Searching:
						SetSearching();
						break;

					case ConnectionState.Connected:
						SetConnected();
						break;
				}
			}
		}

		public void SetFocus(bool isFocused)
		{
			focusHighlight.gameObject.SetActive(isFocused);
		}

		public void SetEditMode(bool isDisabled)
		{
			editDisabledImage.gameObject.SetActive(isDisabled);
		}

		public void SetLocked(bool isLocked)
		{
			lockedImage.gameObject.SetActive(isLocked);
		}

		public void SetHasFault(bool hasFault)
		{
			faultImage.gameObject.SetActive(hasFault);
		}

		public void SetDynoConnected(bool dynoConnected)
		{
			dynoImage.gameObject.SetActive(dynoConnected);
		}

		void SetGrid(ActionManager.ActionType action, int index)
		{
			// Anything but Down is ignored, so only the press itself switches grids.
			if (action != ActionManager.ActionType.Down) return;

			GridManager.instance.SetGrid(index);
		}

		void AutoConnect(ActionManager.ActionType action)
		{
			if (action != ActionManager.ActionType.Down) return; // only trigger on down
	
			// Only acts when the manager exists and has no serial handler yet; otherwise the key
			// does nothing.
			if (VelroTroManager.instance != null && !VelroTroManager.instance.HasSerialHandler())
			{
				VelroTroManager.instance.SetSerialPortName(string.Empty); // clear port name
				VelroTroManager.instance.SetAutomaticConnectMode(true); // reset automatic port connection
			}
		}

		void LabelAllPoints(ActionManager.ActionType action)
		{
			if (action != ActionManager.ActionType.Down) return;

			MenuManager.instance.SetLabelAllPoints();
			MenuManager.instance.ClearActiveButtons();
		}

		void AutoSelectPoint(ActionManager.ActionType action)
		{
			if (action != ActionManager.ActionType.Down) return;

			// Each press flips the global auto-select flag, so two presses restore the original
			// mode.
			GridFlags.autoSelectMode = !GridFlags.autoSelectMode;
			MenuManager.instance.ClearActiveButtons();
		}

		void DeltaLabelScale(ActionManager.ActionType action, float deltaScale)
		{
			if (action != ActionManager.ActionType.Down) return;

			// With left Shift held the grid's axis text is scaled; otherwise the floating text is
			// scaled, with the grid's 2D mode passed along.
			if (Input.GetKey(KeyCode.LeftShift))
			{
				GridManager.instance.DeltaAxisTextScale(deltaScale);
			}
			else
			{
				UIController.instance.DeltaFloatingTextScale(deltaScale, GridManager.instance.IsGrid2D());
			}
		}

		public void SetDisconnected()
		{
			connectionState = ConnectionState.Disconnected;
			if (gameObject.activeInHierarchy)
			{
				// Disconnected does not flash, so any running flash is stopped and the
				// disconnected image is shown steadily.
				StopFlash();
				ecuConnectedImage.gameObject.SetActive(false);
				ecuSearchingImage.gameObject.SetActive(false);
				ecuDisconnectedImage.gameObject.SetActive(true);
			}
		}

		public void SetSearching()
		{
			connectionState = ConnectionState.Searching;
			if (gameObject.activeInHierarchy)
			{
				// StartCoroutine runs CoFlashImage up to its first yield at once, so its StopFlash
				// call halts the previous flash before flashCo is overwritten with the new handle.
				flashCo = StartCoroutine(CoFlashImage(ecuSearchingImage));
				ecuConnectedImage.gameObject.SetActive(false);
				ecuDisconnectedImage.gameObject.SetActive(false);
			}
		}

		public void SetConnected()
		{
			connectionState = ConnectionState.Connected;
			if (gameObject.activeInHierarchy)
			{
				// Same flashing as searching but on the connected image; the loop keeps toggling
				// it until another state is set.
				flashCo = StartCoroutine(CoFlashImage(ecuConnectedImage));
				ecuDisconnectedImage.gameObject.SetActive(false);
				ecuSearchingImage.gameObject.SetActive(false);
			}
		}

		public void SetUnsavedChanges(bool isUnsaved)
		{
			unsavedDataImage.gameObject.SetActive(isUnsaved);
		}

		/// <summary>
		/// Stops any earlier flash, shows the image, then toggles its visibility every 0.5 seconds
		/// with no end, giving one on-off cycle per second; only StopCoroutine or deactivating the
		/// object ends it.
		/// </summary>
		IEnumerator CoFlashImage(Image image)
		{
			StopFlash();
			image.gameObject.SetActive(true);

			for (; ; )
			{
				yield return new WaitForSeconds(0.5f);
				image.gameObject.SetActive(!image.gameObject.activeSelf);
			}
		}

		void StopFlash()
		{
			if (flashCo != null) StopCoroutine(flashCo);
		}
	}
}
