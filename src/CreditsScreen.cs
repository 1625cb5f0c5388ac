/*
 * Shows the credits with a back button and gamepad back, both returning to settings, and
 * translates the English role headings in the credit text once at Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreditsScreen : MonoBehaviour {
		Button backButton;
		public Text targetText;
		void Awake() {

			backButton = transform.Find("Back").GetComponent<Button>();
			backButton.onClick.AddListener(() => { 
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back); 
				HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
			});

			// The serialized reference is replaced by the Text found at this child path.
			targetText = transform.Find("Text (1)/BrakesCredits").GetComponent<Text>();
		}

		void Start() {
			LocalizeCredits();
		}

		void OnEnable() {
			Gamepad.SetFirstButtonForNavigation(backButton);
		}

		void Update() {
			if (Gamepad.GetButtonDown(Gamepad.Button.BACK)) {
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back); 
				HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
			}
		}

		/// <summary>
		/// Headings are swapped by plain substring replacement, so order matters. "Lead 3D Artist"
		/// must be replaced before "3D Art", or its "3D Art" part would be translated alone,
		/// leaving "ist" behind.
		/// </summary>
		void LocalizeCredits() {
			string text = targetText.text;
			text = text.Replace("Created By", Translation.Get("credits.createdby"));
			text = text.Replace("Producers", Translation.Get("credits.producers"));
			text = text.Replace("Lead Designer", Translation.Get("credits.leaddesigner"));
			text = text.Replace("Lead Programmer", Translation.Get("credits.leadprogrammer"));
			text = text.Replace("Lead 3D Artist", Translation.Get("credits.leadartist"));
			text = text.Replace("Programming", Translation.Get("credits.programming"));
			text = text.Replace("3D Art", Translation.Get("credits.3dart"));
			text = text.Replace("Marketing & Social Media", Translation.Get("credits.marketing"));
			text = text.Replace("Animation", Translation.Get("credits.animation"));
			text = text.Replace("Audio", Translation.Get("credits.audio"));
			text = text.Replace("2D Art & Concept", Translation.Get("credits.concept"));
			text = text.Replace("Music", Translation.Get("settings.music"));

			targetText.text = text;
		}
}
