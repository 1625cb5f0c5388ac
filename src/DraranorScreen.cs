/*
 * Builds a menu screen of links to store pages and social sites. Awake wires the back button, each
 * banner under the scroll content, and the two social buttons. Each banner's GameObject name is
 * its game code, and OpenGamePage maps that code to an analytics event and a URL. OnEnable records
 * which screen led here so that the gamepad Back or Action button in Update can return there. The
 * on-screen Back button instead always goes to Settings.
 */
using UnityEngine;
using UnityEngine.UI;
public class DraranorScreen : MonoBehaviour
{
    const string draranorInvaders_URL = "https://play.google.com/store/apps/details?id=com.brake.breakjourney";
    const string cartoonSurvivor_URL = "https://play.google.com/store/apps/details?id=com.brake.breakjourney";
    const string failyBrakes_URL = "https://play.google.com/store/apps/details?id=com.brake.breakjourney";
    const string failyRider_URL = "https://play.google.com/store/apps/details?id=com.brake.breakjourney";
    const string failyTumbler_URL = "https://play.google.com/store/apps/details?id=com.brake.breakjourney";
    const string failySkater_URL = "https://play.google.com/store/apps/details?id=com.brake.breakjourney";
    const string twitterURL = "https://twitter.com/";
    const string facebookURL = "https://www.facebook.com/";

    /// <summary>
    /// Screen to return to on gamepad input; set in OnEnable and never set to Credits.
    /// </summary>
    private HUDManager.Screen lastScreen;
    private Button backButton;

    void SetupButton(Transform t)
    {
        string gameCode = t.name;

        // A child named "FB" is deactivated and gets no listener, so its banner never shows.
        if (gameCode == "FB")   // Hide FB - not being used for this build /
        {
            t.gameObject.SetActive(false);
            return;
        }

        // gameCode is captured per call, so each banner's listener opens its own page even though
        // all are added in one loop.
        t.GetComponentInChildren<Button>().onClick.AddListener(() =>
        {
            OpenGamePage(gameCode);
        });
    }

    void Awake()
    {
        backButton = transform.Find("Back").GetComponent<Button>();
        backButton.onClick.AddListener(() =>
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back, false, false, null);
            HUDManager.instance.GoToScreen(HUDManager.Screen.Settings);
        });

        // Every direct child of the scroll content is treated as a banner; its name must match a
        // case in OpenGamePage or a click does nothing.
        foreach (Transform child in transform.Find("Landscape/Scroll View/Viewport/Content"))
            SetupButton(child);

        transform.Find("Landscape/Twitter").GetComponent<Button>()
            .onClick.AddListener(OpenTwitter);

        transform.Find("Landscape/Facebook").GetComponent<Button>()
            .onClick.AddListener(OpenFaceBook);
    }

    void OnEnable()
    {
        HUDManager.Screen screen = HUDManager.instance.GetLastScreen();

        // Coming here from Credits keeps the earlier origin, so gamepad Back skips past Credits
        // instead of bouncing back to it.
        if (screen != HUDManager.Screen.Credits)
            lastScreen = screen;
    }

    void Update()
    {
        // Either button is polled every frame while the screen is active and plays the back sound
        // before leaving.
        if (Gamepad.GetButtonDown(Gamepad.Button.BACK) ||
            Gamepad.GetButtonDown(Gamepad.Button.ACTION))
        {
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back, false, false, null);
            HUDManager.instance.GoToScreen(lastScreen);
        }
    }

    private void OpenGamePage(string game)
    {
        // Unknown codes fall through the switch with no analytics call and no URL opened.
        switch (game)
        {
            case "CS":
                Analytics.DraranorScreenBanner("CartoonSurvivor", true);
                Application.OpenURL(cartoonSurvivor_URL);
                break;
            case "SI":
                Analytics.DraranorScreenBanner("DraranorInvaders", true);
                Application.OpenURL(draranorInvaders_URL);
                break;
            case "FB":
                Analytics.DraranorScreenBanner("FailyBrakes", true);
                Application.OpenURL(failyBrakes_URL);
                break;
            case "FR":
                Analytics.DraranorScreenBanner("FailyRider", true);
                Application.OpenURL(failyRider_URL);
                break;
            case "FT":
                Analytics.DraranorScreenBanner("FailyTumbler", true);
                Application.OpenURL(failyTumbler_URL);
                break;
            case "FS":
                Analytics.DraranorScreenBanner("FailySkater", true);
                Application.OpenURL(failySkater_URL);
                break;
        }
    }

    private void OpenTwitter()
    {
        Application.OpenURL(twitterURL);
    }

    private void OpenFaceBook()
    {
        Application.OpenURL(facebookURL);
    }
}
