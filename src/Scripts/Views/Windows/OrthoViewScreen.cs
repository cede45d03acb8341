/*
 * Renders a top-down view of the grid's lerp object with UIController's orthographic camera into a
 * RenderTexture, copies it each frame into a Texture2D and shows that in a RawImage. Drawing
 * happens only while the grid is 3D, lerp data exists, and the application is focused and not
 * paused. Both textures are sized to the image rect and rebuilt on resize. SetState(false)
 * releases them when the window is hidden, paused or unfocused, and Update rebuilds them through
 * SetState(true) once conditions return.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace GridUI
{
	public class OrthoViewScreen
		: GameWindow
	{
		[SerializeField]
		RawImage image;

		[SerializeField]
		Button expandButton;

		Camera orthoCamera;
		RenderTexture renderTexture;
		Texture2D cameraTexture;
		Rect renderRect;
		/// <summary>
		/// Fallback size used when the image rect reports a zero or negative size.
		/// </summary>
		int width = 256;
		int height = 256;
		bool hadFailed = true;
		bool isPaused;
		bool isFocused = true;

		/************************************************************************/

		public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
		{
			base.Initialise(prefabManager, spriteManager);
			orthoCamera = UIController.instance.orthoCamera;
		}

		public override void SetActive(bool isActive)
		{
			base.SetActive(isActive);
			orthoCamera.gameObject.SetActive(isActive);
			SetState(isActive);
		}

		protected override void OnWindowResized()
		{
			width = (int)image.rectTransform.sizeDelta.x;
			height = (int)image.rectTransform.sizeDelta.y;

			if (width <= 0) width = 256;
			if (height <= 0) height = 256;

			if (cameraTexture != null) Destroy(cameraTexture);
			cameraTexture = new Texture2D(width, height, TextureFormat.ARGB32, false);
			image.texture = cameraTexture;

			renderRect = new Rect(0, 0, width, height);

			if (renderTexture != null) renderTexture.Release();
			renderTexture = new RenderTexture(width, height, 24);
			orthoCamera.targetTexture = renderTexture;
		}

		void Update()
		{
			bool validLerpGrid = (GridManager.instance.GetLerpData() != null);

			if (!GridManager.instance.IsGrid3D() || !validLerpGrid || !isFocused || isPaused) return; // only draws when in 3d mode

			// SetState(true) starts CoSetState, which builds both textures at once before its
			// first yield, so rendering can resume on the next frame.
			if ((renderTexture == null || cameraTexture == null))
			{
				SetState(true);
				return;
			}

			RenderGrid();
		}

		void RenderGrid()
		{
			GameObject lerpGrid = GridManager.instance.GetLerpData();
			if (lerpGrid == null) return; // in correct mode, but lerp data not available 

			// render to our RenderTexture
			orthoCamera.transform.position = new Vector3(lerpGrid.transform.position.x,
														  15f,
														  lerpGrid.transform.position.z);
			// The camera sits 15 units above the grid's x and z and looks straight down at y 0.
			orthoCamera.transform.LookAt(new Vector3(lerpGrid.transform.position.x,
													  0f,
													  lerpGrid.transform.position.z));

			orthoCamera.Render();

			// copy into our texture
			RenderTexture.active = renderTexture;
			// ReadPixels copies from the render texture made active just above; Apply uploads the
			// pixels for the RawImage, and active is reset to null afterwards.
			cameraTexture.ReadPixels(renderRect, 0, 0);
			cameraTexture.Apply();
			RenderTexture.active = null;
		}

		void OnApplicationPause(bool pauseStatus)
		{
			isPaused = pauseStatus;

			if(isPaused)
			{
				SetState(false);
			}
		}

		void OnApplicationFocus(bool focusStatus)
		{
			isFocused = focusStatus;

			if(!isFocused)
			{
				SetState(false);
			}
		}

		void SetState(bool state)
		{
			bool validLerpGrid = (GridManager.instance.GetLerpData() != null);

			if (state && validLerpGrid)
			{
				orthoCamera.enabled = true;
				image.color = Color.white;

				StartCoroutine(CoSetState());
			}
			else
			{
				// The target is detached before the texture is released so the camera does not
				// hold a released texture; the clear colour hides the last frame.
				orthoCamera.targetTexture = null;
				orthoCamera.enabled = false;

				if (renderTexture != null)
				{
					renderTexture.Release();
					renderTexture = null;
				}

				if (cameraTexture != null)
				{
					Destroy(cameraTexture);
					cameraTexture = null;
				}

				image.color = Color.clear;
			}
		}

		IEnumerator CoSetState()
		{
			// render twice to get actual active state
			// (yields due to recalculating canvas layout/anchors at end of frame)
			OnWindowResized();
			yield return null;
			OnWindowResized();
		}
	}
}
