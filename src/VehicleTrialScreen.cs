/*
 * Offers a randomly chosen locked vehicle as a free trial in a popup. The static SetupTrialOffer
 * must pick the vehicle first, and OnEnable then shows its name and a UI model. Accept, Decline or
 * gamepad Back all call TrialResponse, which records the choice, saves, plays the exit animation,
 * restarts the game and clears the pick.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class VehicleTrialScreen : MonoBehaviour
{
    /// <summary>
    /// -1 means no offer. OnEnable indexes vehicle data with it, so SetupTrialOffer must have
    /// returned true before the screen is enabled.
    /// </summary>
    private static int trialVehicle = -1;
    public static Action onTrialOpened, onTrialClosed;

    private Button accept;
    private Button decline;
    private Text header;
    private Text footer;
    
    private void Awake()
    {
        accept = transform.Find("Accept").GetComponent<Button>();
        accept.onClick.AddListener(() => {
            TrialResponse(true);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select, false, false);
        });

        decline = transform.Find("Decline").GetComponent<Button>();
        decline.onClick.AddListener(() => {
            TrialResponse(false);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select, false, false);
        });

        header = transform.Find("Header").GetComponentInChildren<Text>();
        footer = transform.Find("Footer").GetComponentInChildren<Text>();

        // The player's vehicle is hidden while the popup's own model is shown.
        GameManager.instance.playerVehicle.gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        header.text = Translation.Get("trialscreen.trialthiscar");
        footer.text = VehicleInfoSet.instance.data[trialVehicle].label.ToUpper();
        GameManager.instance.CreatUIVehicle(trialVehicle, false);

        if (onTrialOpened != null)
            onTrialOpened();

        Gamepad.SetFirstButtonForNavigation(accept);
    }

    private void Update()
    {
        if (Gamepad.GetButtonDown(Gamepad.Button.BACK))
        {
            TrialResponse(false);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select, false, false);
        }
    }

    /// <summary>
    /// Candidates are vehicles that are unowned, not special and sold in the store. An offer is
    /// made only if candidates exceed a fifth of all vehicles by integer division, so with 23
    /// vehicles at least 5 must be candidates.
    /// </summary>
    public static bool SetupTrialOffer()
    {
        trialVehicle = -1;

        VehicleInfo[] vehicles = VehicleInfoSet.instance.data;
        int vehicleCount = vehicles.Length;
        System.Collections.Generic.List<int> locked = new System.Collections.Generic.List<int>(vehicleCount);
        for (int i = 0; i < vehicleCount; i++)
        {
            if (!GameData.GetVehicleAvailable(i) && !vehicles[i].special && vehicles[i].available_store)
                locked.Add(i);
        }

        if (locked.Count > vehicleCount / 5)
            trialVehicle = locked[UnityEngine.Random.Range(0, locked.Count)];
        return trialVehicle >= 0;
    }

    private void TrialResponse(bool accept)
    {
        // Once the pick is reset to -1, any further response is ignored.
        if (trialVehicle < 0)
            return;
        if (accept)
        {
            StartScreen.quickRestart = false;
            GameData.ActivateTrial(trialVehicle);
        }
        else GameData.RejectTrial();

        GameData.Save();

        GetComponent<Animator>().SetTrigger("OnExit");

        GameManager.instance.Restart(false, true);
        // Logged before the pick is cleared, so analytics receives the offered vehicle.
        Analytics.FreeTrial(trialVehicle, accept, false);
        trialVehicle = -1;
    }
}
