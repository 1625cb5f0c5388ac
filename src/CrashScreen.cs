/*
 * Runs the post-crash panel's two buttons and its gamepad input. Ending goes to the end screen
 * with the buttons locked, and screenshot mode can be entered by button or gamepad. While a
 * gamepad has a time-control button selected, the action button holds slow or fast time.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CrashScreen : MonoBehaviour {
		Button endButton;
		Button screenshotButton;
		void Awake() {			
			endButton = transform.Find("EndButton").GetComponent<Button>();
			endButton.onClick.AddListener(OnEndClicked);

			screenshotButton = transform.Find("Screenshot").GetComponent<Button>();
			screenshotButton.onClick.AddListener(() => { 
				GameManager.instance.ScreenshotMode(); 
				AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			});

		}
		void OnEnable() {
			// Re-enabled every time the panel shows, undoing the lock set by OnEndClicked.
			EnableInteraction(true);

			Gamepad.SetFirstButtonForNavigation(endButton);
		}
		void EnableInteraction(bool enable) {
			endButton.interactable = enable;
			screenshotButton.interactable = enable;
		}
		void OnEndClicked() {
			// Buttons are locked before moving on and stay locked until the next OnEnable.
			EnableInteraction(false);
			HUDManager.instance.GoToEndScreen();
			AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		}

		void Update() {
			// Back ends the crash view unless a popup is open.
			if (!PopupDialog.anInstanceIsActive && Gamepad.GetButtonDown(Gamepad.Button.BACK)) {
				OnEndClicked();
			}
			
			if (Gamepad.GetButtonDown(Gamepad.Button.SCREENSHOT) && CameraManager.instance != null) {
				 GameManager.instance.ScreenshotMode();
				 AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
			}
			
			// Action down and up press and release the time direction of the selected control.
			if (Gamepad.UsingGamepad() && EventSystem.current.currentSelectedGameObject != null) {
				var control = EventSystem.current.currentSelectedGameObject.GetComponent<TimeControlButton>();
				if (control != null) {
					if (Gamepad.GetButtonDown(Gamepad.Button.ACTION)) {
							if (control.direction == TimeControlButton.Direction.Rewind)
									TimeScaleController.instance.SlowButtonDown();
							if (control.direction == TimeControlButton.Direction.Fast)
									TimeScaleController.instance.FastButtonDown();
					}
					if (Gamepad.GetButtonUp(Gamepad.Button.ACTION)) {
							if (control.direction == TimeControlButton.Direction.Rewind)
									TimeScaleController.instance.SlowButtonUp();
							if (control.direction == TimeControlButton.Direction.Fast)
									TimeScaleController.instance.FastButtonUp();
					}
					// While one direction is selected the other is released every frame, and with
					// no time control selected both are, so no hold outlives its selection.
					if (control.direction == TimeControlButton.Direction.Rewind)
										TimeScaleController.instance.FastButtonUp();
							if (control.direction == TimeControlButton.Direction.Fast)
										TimeScaleController.instance.SlowButtonUp();
				}
				else {
						TimeScaleController.instance.SlowButtonUp();
						TimeScaleController.instance.FastButtonUp();
				}
				
			}
		}
}
