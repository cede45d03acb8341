/*
 * Shows messages one at a time with up to two optional buttons, queuing any that arrive while one
 * is displayed. A null currentMessage means nothing is shown. The first message activates the
 * screen through UIController, and later ones wait in storedMessages in arrival order. A message
 * with a button stays until a button is pressed, while one without buttons fades out by itself.
 * Either way, PopMessage shows the next queued message or, when none is left, clears
 * currentMessage and hides the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace GridUI
{
	public class MessageScreen
		: GameScreen
	{
		[SerializeField]
		CanvasGroup canvasGroup;

		[SerializeField]
		TextMeshProUGUI messageText;

		[SerializeField]
		TextMeshProUGUI button1Text;

		[SerializeField]
		TextMeshProUGUI button2Text;

		[SerializeField]
		Button button1;

		[SerializeField]
		Button button2;

		[SerializeField]
		float visibleTime;

		[SerializeField]
		float fadeTime;

		/************************************************************************/

		protected List<MessageStore> storedMessages;
		protected MessageStore currentMessage;

		/// <summary>
		/// One queued message: its text, the button labels (null or empty hides that button) and
		/// the action each button runs.
		/// </summary>
		public class MessageStore
		{
			public string message;
			public string button1Text;
			public string button2Text;
			public Action onButton1;
			public Action onButton2;
		}

		/************************************************************************/

		public override void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
		{
			base.Initialise(prefabManager, spriteManager);
			storedMessages = new List<MessageStore>();
			button1.onClick.AddListener(Button1);
			button2.onClick.AddListener(Button2);
		}

		public void AddMessage(string message,
		                       string button1Text = null, Action onButton1 = null,
		                       string button2Text = null, Action onButton2 = null)
		{
			MessageStore messageStore = new MessageStore()
			{
				message = message,
				button1Text = button1Text,
				button2Text = button2Text,
				onButton1 = onButton1,
				onButton2 = onButton2
			};

			if (currentMessage == null) // there's no message displayed
			{
				UIController.instance.SetActive(this, true, suppressMessage: false);
				SetMessage(messageStore);
			}
			else // record this message to be displayed at a later point
			{
				storedMessages.Add(messageStore);
			}
		}

		public void SetMessage(MessageStore messageStore)
		{
			currentMessage = messageStore;

			// A previous fade may have left alpha near zero, so every new message starts fully
			// opaque.
			canvasGroup.alpha = 1f;

			messageText.text = currentMessage.message;

			if (string.IsNullOrEmpty(currentMessage.button1Text)) // if text is empty, hide button
			{
				button1.gameObject.SetActive(false);
			}
			else
			{
				button1.gameObject.SetActive(true);
				button1Text.text = currentMessage.button1Text;
			}

			if (string.IsNullOrEmpty(currentMessage.button2Text)) // if text is empty, hide button
			{
				button2.gameObject.SetActive(false);
			}
			else
			{
				button2.gameObject.SetActive(true);
				button2Text.text = currentMessage.button2Text;
			}

			if(string.IsNullOrEmpty(currentMessage.button1Text) && string.IsNullOrEmpty(currentMessage.button2Text))
			{
				StartCoroutine(CoFade());
			}	
		}

		protected void PopMessage()
		{
			if (storedMessages.Count > 0)
			{
				// The head of the list is shown and then removed, so messages display first in,
				// first out.
				SetMessage(storedMessages[0]);
				storedMessages.RemoveAt(0);
			}
			else
			{
				currentMessage = null;
				UIController.instance.SetActive(this, false, suppressMessage: false);		
			}
		}

		void Button1()
		{
			// The action runs before popping, so a message it adds while this one is current is
			// queued rather than shown over it.
			if (currentMessage.onButton1 != null) currentMessage.onButton1();
			PopMessage();
		}

		void Button2()
		{
			if (currentMessage.onButton2 != null) currentMessage.onButton2();
			PopMessage();
		}

		IEnumerator CoFade()
		{
			// Counts down from visibleTime and stays opaque until the time left drops below
			// fadeTime, then fades linearly: with visibleTime 3 and fadeTime 1 it is fully visible
			// for 2 seconds and fades over the last one.
			for (float time = visibleTime; time > 0f; time -= Time.deltaTime)
			{
				if (time < fadeTime)
				{
					canvasGroup.alpha = time / fadeTime;
				}

				yield return null;
			}
			
			PopMessage();
		}
	}
}
