/*
 * Maps Android TV remotes and game controllers onto a fixed set of logical buttons and axes, and
 * drives UI navigation from whichever device was used last. Each frame, Update rebuilds the device
 * list and switches to any device showing input. It then either pushes that device's mappings into
 * the scene's DraranorStandaloneInputModule or resets them when touch or Escape is seen. The
 * static accessors read the current mapping through the single shared instance, so they return
 * neutral values until Create has run. Button-focus helpers keep a remembered first button (with a
 * push/pop stack), and an optional direction-sequence listener raises OnDraranorSecretCode.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class Gamepad : MonoBehaviour
{
    /// <summary>
    /// Enum order is the index into every axis-name array, and COUNT bounds the per-frame axis
    /// scan. Y axes have odd values, which GetAxisInversion relies on.
    /// </summary>
    public enum Axis
    {
        L_JOYSTICK_X,
        L_JOYSTICK_Y,
        R_JOYSTICK_X,
        R_JOYSTICK_Y,
        D_PAD_X,
        D_PAD_Y,
        COUNT
    }

    /// <summary>
    /// Enum order is the index into every key-mapping array, so each such array needs exactly COUNT
    /// (nine) entries in this order.
    /// </summary>
    public enum Button
    {
        UP,
        DOWN,
        LEFT,
        RIGHT,
        ACTION,
        BACK,
        CAMERA,
        MENU,
        SCREENSHOT,
        COUNT
    }

    private const float GAMEPAD_POLL_TIME = 1.0f;
    public static Gamepad instance = null;
    /// <summary>
    /// Sentinel meaning no key is bound to a logical button; the lookups treat it as never pressed.
    /// </summary>
    private const KeyCode BUTTON_NOT_BOUND = KeyCode.Print;
    private const string AXIS_NOT_BOUND = null;
    private class InputDevice
    {
        public string name;
        public string[] axisMapping;
        public bool[] axisInversionMapping;
        public KeyCode[] keyMapping;
        public DraranorStandaloneInputModule.CustomDirectionLogic axisLogic1;
        public DraranorStandaloneInputModule.CustomDirectionLogic axisLogic2;
    }
    /// <summary>
    /// Fallback mapping installed whenever no gamepad is active, so BACK and MENU still answer to
    /// Escape and Menu.
    /// </summary>
    private static readonly KeyCode[] keyMappingsAndroid = new KeyCode[] {
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        BUTTON_NOT_BOUND,
        KeyCode.Escape,
        BUTTON_NOT_BOUND,
        KeyCode.Menu,
        BUTTON_NOT_BOUND
    };
    /// <summary>
    /// Binds all four directions, so DirectionPadIsButtons accepts this mapping and the UI module
    /// navigates with it.
    /// </summary>
    private static readonly KeyCode[] keyMappingsAndroidRemote = new KeyCode[] {
        KeyCode.UpArrow,
        KeyCode.DownArrow,
        KeyCode.LeftArrow,
        KeyCode.RightArrow,
        KeyCode.KeypadEnter,
        KeyCode.Escape,
        BUTTON_NOT_BOUND,
        KeyCode.Menu,
        BUTTON_NOT_BOUND
    };
    private static readonly KeyCode[] keyMappingsAndroidController = new KeyCode[] {
		BUTTON_NOT_BOUND,
		BUTTON_NOT_BOUND,
		BUTTON_NOT_BOUND,
		BUTTON_NOT_BOUND,
		KeyCode.JoystickButton0,
		KeyCode.JoystickButton1,
		KeyCode.JoystickButton3,
		KeyCode.Menu,
		KeyCode.JoystickButton2
    };
    /// <summary>
    /// Six axis names in Axis order; the last two are read as the D-pad, so a controller's D-pad
    /// comes from axes rather than buttons.
    /// </summary>
    private static string[] axisMappingsAndroidController = new string[]
    {
        "X axis",
        "Y axis",
        "3rd axis",
        "4th axis",
        "5th axis",
        "6th axis"
    };
    /// <summary>
    /// One entry per Y axis in the order left stick, right stick, D-pad, as indexed by
    /// GetAxisInversion.
    /// </summary>
    private static bool[] axisInversionMappingsAndroidController = new bool[]
    {
        true,
        true,
        true
    };

    private DraranorStandaloneInputModule.CustomDirectionLogic axisLogic1;
    private DraranorStandaloneInputModule.CustomDirectionLogic axisLogic2;
    private bool[] currentAxisInversionMapping;
    private KeyCode[] currentKeyMapping;
    private string[] currentAxisMapping;
    /// <summary>
    /// Holds the previously remembered buttons, so a nested menu can restore its parent's first
    /// button when it closes.
    /// </summary>
    private Stack<UnityEngine.UI.Button> firstSelectedButtonForNavigationStack = new Stack<UnityEngine.UI.Button>();
    private DraranorStandaloneInputModule inputModule;
    private UnityEngine.UI.Button firstSelectedButtonForNavigation;
    /// <summary>
    /// Forces the next gamepad frame to reselect and highlight the remembered button even when the
    /// current selection is valid.
    /// </summary>
    private bool bHighlightSelected;
    private float nextGamepadCheck = 0.0f;
    private List<InputDevice> mInputDevices = new List<InputDevice>();
    /// <summary>
    /// Caches devices by their raw joystick name, so mappings are built once per name and reused on
    /// later frames.
    /// </summary>
    private Dictionary<string, InputDevice> previousDevices = new Dictionary<string, InputDevice>();
    /// <summary>
    /// Static so DisableInputModule resets the module only once per fall back from a gamepad;
    /// SwitchToDevice clears it again.
    /// </summary>
    private static bool bAlreadyDisabledInputModule = false;

    /// <summary>
    /// Must run before any static accessor returns real input, since they all go through instance.
    /// </summary>
    public static void Create()
    {
        instance = Global.instance.gameObject.AddComponent<Gamepad>();
    }

    /// <summary>
    /// True only when UP, DOWN, LEFT and RIGHT (the first four entries) are all bound, e.g. the
    /// remote mapping but not the controller one.
    /// </summary>
    private bool DirectionPadIsButtons(KeyCode[] mapping)
    {
        for (int i = 0; i < 4; i++)
            if (mapping[i] == BUTTON_NOT_BOUND)
                return false;

        return true;
    }

    /// <summary>
    /// Only odd axis values (the Y axes) can be inverted. Index ((axis+1)&gt;&gt;1)-1 gives
    /// L_JOYSTICK_Y 1→0, R_JOYSTICK_Y 3→1, D_PAD_Y 5→2.
    /// </summary>
    private static bool GetAxisInversion(Axis axis)
    {
        return instance.currentAxisInversionMapping != null && 
             (((axis & Axis.L_JOYSTICK_Y) != 0) && instance.currentAxisInversionMapping[((((int)axis) + 1) >> 1) - 1]);
    }

    /// <summary>
    /// Also flags the button for highlighting, so Update reselects it on the next gamepad frame
    /// even if it is not selected here.
    /// </summary>
    public static void SetFirstButtonForNavigation(UnityEngine.UI.Button firstButton)
    {
        if (!instance)
            return;

        instance.firstSelectedButtonForNavigation = firstButton;
        instance.bHighlightSelected = true;

        if (UsingGamepad() && firstButton != null)
            firstButton.Select();
    }

    public static void PushFirstButtonForNavigation(UnityEngine.UI.Button firstButton)
    {
        if (!instance)
            return;

        // Saves the current button (possibly null) before replacing it, so
        // PopFirstButtonForNavigation can restore it.
        instance.firstSelectedButtonForNavigationStack.Push(instance.firstSelectedButtonForNavigation);
        SetFirstButtonForNavigation(firstButton);
    }

    public static void PopFirstButtonForNavigation()
    {
        if (!instance)
            return;

        // Stack.Pop throws on an empty stack, so each call must pair with an earlier Push.
        SetFirstButtonForNavigation(instance.firstSelectedButtonForNavigationStack.Pop());
    }

    public static UnityEngine.UI.Button GetFirstButtonForNavigation()
    {
        if (!instance)
            return null;

        return instance.firstSelectedButtonForNavigation;
    }

    private KeyCode GetKeyCodeFromButton(Button button)
    {
        return currentKeyMapping != null ? this.currentKeyMapping[(int)button] : BUTTON_NOT_BOUND;
    }

    /// <summary>
    /// GetButton, GetButtonUp and GetButtonDown resolve the logical button through the current
    /// mapping, so the same call follows whichever device is active.
    /// </summary>
    public static bool GetButton(Button button)
    {
        if (!instance)
            return false;

        KeyCode keycode = instance.GetKeyCodeFromButton(button);
        return keycode != BUTTON_NOT_BOUND && Input.GetKey(keycode);
    }

    public static bool GetButtonUp(Button button)
    {
        if (!instance)
            return false;

        KeyCode keycode = instance.GetKeyCodeFromButton(button);
        return keycode != BUTTON_NOT_BOUND && Input.GetKeyUp(keycode);
    }

    public static bool GetButtonDown(Button button)
    {
        if (!instance)
            return false;

        KeyCode keycode = instance.GetKeyCodeFromButton(button);
        return keycode != BUTTON_NOT_BOUND && Input.GetKeyDown(keycode);
    }

    private string GetAxisNameFromMapping(Axis axis)
    {
        return currentAxisMapping != null ? currentAxisMapping[(int)axis] : AXIS_NOT_BOUND;
    }

    public static float GetAxis(Axis axis)
    {
        if (!instance)
            return 0.0f;

        string axisName = instance.GetAxisNameFromMapping(axis);
        // With no axis name (remote or no gamepad), only the D-pad axes have a value, built from
        // the direction buttons. E.g. LEFT and RIGHT both held gives -1 + 1 = 0.
        if (axisName == AXIS_NOT_BOUND)
        {
            if (axis == Axis.D_PAD_X)
                return (GetAxisInversion(Axis.D_PAD_X) ? -1 : 1) * ((GetButton(Button.LEFT) ? -1 : 0) + (GetButton(Button.RIGHT) ? 1 : 0));
            else if (axis == Axis.D_PAD_Y)
                return (GetAxisInversion(Axis.D_PAD_Y) ? -1 : 1) * ((GetButton(Button.DOWN) ? -1 : 0) + (GetButton(Button.UP) ? 1 : 0));

            return 0.0f;
        }

        // Inversion flips the sign, so a stick read as 0.8 on an inverted Y axis returns -0.8.
        return (GetAxisInversion(axis) ? -1 : 1) * Input.GetAxis(axisName);
    }

    public static GameObject GetCurrentlySelected()
    {
        return EventSystem.current.currentSelectedGameObject;
    }

    public static void SetCurrentlySelected(UnityEngine.UI.Button button)
    {
        if (UsingGamepad())
            button.Select();
    }

    /// <summary>
    /// A gamepad counts as in use while a device name is set; Update clears it on touch, Escape or
    /// no detected input.
    /// </summary>
    public static bool UsingGamepad()
    {
        if (instance == null)
            return false;

        return instance.currentDeviceName != null;
    }

    private string currentDeviceName;

    /// <summary>
    /// Clears every axis and navigation binding on the module and deselects the current object.
    /// Passing first_on forces this even when the flag says it already ran.
    /// </summary>
    private void DisableInputModule(bool first_on = false)
    {
        if (bAlreadyDisabledInputModule && !first_on) return;

		bAlreadyDisabledInputModule = true;
		
        inputModule.horizontalAxis = null;
        inputModule.verticalAxis = null;
        inputModule.verticalAxisInvert = false;
        inputModule.horizontalAxis2 = null;
        inputModule.verticalAxis2 = null;
        inputModule.verticalAxis2Invert = false;
        inputModule.navigationPad = null;
        inputModule.axis1Logic = null;
        inputModule.axis2Logic = null;
        // The deadzone goes back to 0.25 here; the gamepad branch of Update never changes it.
        inputModule.DEADZONE = 0.25f;
        GameObject selected = GetCurrentlySelected();
        if (selected != null)
        {
            ExecuteEvents.Execute<IDeselectHandler>(selected, null, ExecuteEvents.deselectHandler);
            inputModule.DisableMouse();
        }
    }

    private void ClearMappings(InputDevice d)
    {
        d.name = null;
        d.axisMapping = null;
        d.keyMapping = null;
        d.axisInversionMapping = null;
        d.axisLogic1 = d.axisLogic2 = null;
    }

    private void MapRemote(InputDevice d)
    {
        d.keyMapping = keyMappingsAndroidRemote;
    }

    private void MapController(InputDevice d)
    {
        d.axisMapping = axisMappingsAndroidController;
        d.keyMapping = keyMappingsAndroidController;
        d.axisInversionMapping = axisInversionMappingsAndroidController;
    }

    /// <summary>
    /// Copies one device's mappings into the current ones read by all lookups, and re-arms
    /// DisableInputModule for the next fall back.
    /// </summary>
    private void SwitchToDevice(InputDevice d)
    {
        currentDeviceName = d.name;
        currentAxisMapping = d.axisMapping;
        currentKeyMapping = d.keyMapping;
        currentAxisInversionMapping = d.axisInversionMapping;
        axisLogic1 = d.axisLogic1;
        axisLogic2 = d.axisLogic2;
		bAlreadyDisabledInputModule = false;
    }

    void Update()
    {
        // Saved so the mappings are pushed to the module only when the active device changes
        // within this frame.
        string initialDeviceName = currentDeviceName;

        // The module lookup is retried at most once per GAMEPAD_POLL_TIME second until an
        // EventSystem carrying it is found.
        if (inputModule == null)
        {
            EventSystem es = EventSystem.current;
            if (es != null && Time.unscaledTime > nextGamepadCheck)
            {
                nextGamepadCheck = Time.unscaledTime + GAMEPAD_POLL_TIME;
                inputModule = es.GetComponent<DraranorStandaloneInputModule>();
                if (inputModule != null)
                {
                    DisableInputModule(true);
                }
            }
            // Treats the device as new, so once the module appears its mappings are pushed
            // straight away.
            initialDeviceName = null;
        }

        string[] joysticks = Input.GetJoystickNames();

        // The list is rebuilt every frame, so unplugged joysticks drop out. The Android TV remote
        // goes first as a device with no joystick name.
        mInputDevices.Clear();
        if (Global.UsingAndroidTV())
        {
            InputDevice androidRemote = new InputDevice();
            ClearMappings(androidRemote);
            androidRemote.name = "remote";
            MapRemote(androidRemote);
            mInputDevices.Add(androidRemote);
        }
        for (int i = 0; i < joysticks.Length; i++)
        {
            // Unity reports empty names for disconnected joystick slots; they are skipped.
            if (DraranorString.Compare(joysticks[i], string.Empty))
                continue;

            InputDevice device;
            if (!previousDevices.TryGetValue(joysticks[i], out device))
            {
                device = new InputDevice();
                this.ClearMappings(device);
                // Matching uses the lower-cased name, but the cache key stays the raw name.
                device.name = joysticks[i].ToLower();
                if (device.name.Contains("google nexus player remote")
                    || device.name.Contains("android tv remote")
                    || device.name.Contains("amazon fire tv remote"))
                {
                    this.MapRemote(device);
                }
                else if (device.name.Contains("amazon fire game controller")
                 || device.name.Contains("nvidia corporation nvidia controller v01")
                 || device.name.Contains("broadcom bluetooth hid"))
                {
                    this.MapController(device);
                }
                else
                {
                    // everything else is a generic xbox360 controller clone
                    this.MapController(device);
                }
                previousDevices[joysticks[i]] = device;
            }
            mInputDevices.Add(device);
        }

        // Any bound key held, or any mapped axis beyond ±0.5, selects that device. Later devices
        // in the list override earlier ones in the same frame.
        for (int i = 0; i < mInputDevices.Count; i++)
        {
            InputDevice device = mInputDevices[i];

            for (int j = 0; j < (int)Button.COUNT; j++)
            {
                if (device.keyMapping != null && device.keyMapping[j] != BUTTON_NOT_BOUND && Input.GetKey(mInputDevices[i].keyMapping[j]))
                {
                    SwitchToDevice(device);
                    break;
                }
            }

            for (int j = 0; j < (int)Axis.COUNT; j++)
            {
                if (device.axisMapping != null && device.axisMapping[j] != AXIS_NOT_BOUND && Mathf.Abs(Input.GetAxis(mInputDevices[i].axisMapping[j])) > 0.5f)
                {
                    SwitchToDevice(device);
                    break;
                }
            }
        }

        // Touch or a held Escape also drops gamepad mode, even if a device was just selected this
        // frame.
        bool reset = currentDeviceName == null;

        if (Input.touchCount > 0) reset = true;
        else
        if (Input.GetKey(KeyCode.Escape)) reset = true;

        if (reset)
        {
            // no gamepad input
            currentDeviceName = null;
            currentAxisMapping = null;
            currentKeyMapping = keyMappingsAndroid;
            currentAxisInversionMapping = null;
            axisLogic1 = axisLogic2 = null;
        }

        if (UsingGamepad())
        {
            if (inputModule != null)
            {

                // On re-enabling the module, the remembered button is selected and highlighted so
                // focus is visible at once.
                if (inputModule.enabled == false)
                {
                    inputModule.enabled = true;
                    if (firstSelectedButtonForNavigation != null)
                    {
                        firstSelectedButtonForNavigation.Select();
                        inputModule.HighlightSelected();
                    }
                }

                inputModule.DisableMouse();
                var curSel = EventSystem.current.currentSelectedGameObject;
                var butSel = curSel != null ? curSel.GetComponent<UnityEngine.UI.Button>() : null;

                // Focus falls back to the remembered button when nothing usable is selected
                // (missing, not a Button, inactive, not interactable) or a highlight was
                // requested. It stays requested until the remembered button can actually take
                // focus.
                if (curSel == null || butSel == null || !curSel.activeSelf || !butSel.interactable || !butSel.isActiveAndEnabled || bHighlightSelected)
                {
                    var butToSetActive = firstSelectedButtonForNavigation;
					if (butToSetActive != null && butToSetActive.interactable && butToSetActive.isActiveAndEnabled)
					{
		                butToSetActive.Select();
		                inputModule.HighlightSelected();
		                bHighlightSelected = false;
					}
                }

                // Mappings are pushed only on a device change or the first frame after the module
                // is found.
                if (initialDeviceName == null || DraranorString.Compare(initialDeviceName, currentDeviceName) == false)
                {
                    if (currentDeviceName != null)
                    {
                        if (currentAxisMapping != null)
                        {
                            var leftX = currentAxisMapping[(int)Axis.L_JOYSTICK_X];
                            var leftY = currentAxisMapping[(int)Axis.L_JOYSTICK_Y];
                            var rightX = currentAxisMapping[(int)Axis.R_JOYSTICK_X];
                            var rightY = currentAxisMapping[(int)Axis.R_JOYSTICK_Y];
                            inputModule.horizontalAxis = leftX != AXIS_NOT_BOUND ? leftX : null;
                            inputModule.verticalAxis = leftY != AXIS_NOT_BOUND ? leftY : null;
                            inputModule.horizontalAxis2 = rightX != AXIS_NOT_BOUND ? rightX : null;
                            inputModule.verticalAxis2 = rightY != AXIS_NOT_BOUND ? rightY : null;
                        }
                        if (currentAxisInversionMapping != null)
                        {
                            // The left stick's inversion flag is read at index 1>>1 = 0.
                            inputModule.verticalAxisInvert = currentAxisInversionMapping[(int)Axis.L_JOYSTICK_Y >> 1];
                            inputModule.verticalAxis2Invert = currentAxisInversionMapping[((int)Axis.R_JOYSTICK_Y >> 1) - 1];
                        }
                        else
                        {
                            inputModule.verticalAxisInvert = inputModule.verticalAxis2Invert = false;
                        }
                        // The module gets the key mapping as a navigation pad only when all four
                        // direction keys are bound.
                        inputModule.navigationPad = currentKeyMapping != null && DirectionPadIsButtons(currentKeyMapping) ? currentKeyMapping : null;
                        inputModule.axis1Logic = axisLogic1;
                        inputModule.axis2Logic = axisLogic2;

                        // With an ACTION key bound, submission is switched from the named input to
                        // that key code.
                        if (currentKeyMapping != null && currentKeyMapping[(int)Button.ACTION] != BUTTON_NOT_BOUND)
                        {
                            inputModule.submitButton = null;
                            inputModule.submitButtonKC = currentKeyMapping[(int)Button.ACTION];
                        }
                    }
                }
            }
        }
        else
        {
            if (inputModule != null)
            {
                DisableInputModule();
            }
        }

        // The sequence listener runs only while the public static flag is set, and after the
        // device and mapping update so it reads this frame's mapping.
        if (bListenForDraranorSecretCode)
            ListenForDraranorSecretCode();
    }

    /// <summary>
    /// Index of the next expected direction in DraranorSecretCodeInputArray, from 0 to its length
    /// minus one.
    /// </summary>
    private int DraranorSecretCodeInputArrayNum = 0;
    /// <summary>
    /// Set while the expected direction is held; the step only counts once it is released again.
    /// </summary>
    private bool bBlockDraranorSecretCodeInput = false;
    public static bool bListenForDraranorSecretCode = false;
    private enum DraranorSecretCodeInput
    {
        UP,
        DOWN,
        LEFT,
        RIGHT,
    }
    private DraranorSecretCodeInput[] DraranorSecretCodeInputArray = new DraranorSecretCodeInput[]
        {
            DraranorSecretCodeInput.UP,
            DraranorSecretCodeInput.UP,
            DraranorSecretCodeInput.DOWN,
            DraranorSecretCodeInput.DOWN,
            DraranorSecretCodeInput.LEFT,
            DraranorSecretCodeInput.RIGHT,
            DraranorSecretCodeInput.LEFT,
            DraranorSecretCodeInput.RIGHT
        };

    /// <summary>
    /// Each step needs the expected direction pressed and then released. While it is not held, any
    /// other direction sends the index back to 0. E.g. after UP, UP, a LEFT press restarts the
    /// sequence. After all eight steps the index resets and OnDraranorSecretCode fires.
    /// </summary>
    private void ListenForDraranorSecretCode()
    {
        if (IsKonamiCodeButtonDown(DraranorSecretCodeInputArray[DraranorSecretCodeInputArrayNum]))
            bBlockDraranorSecretCodeInput = true;

        if (!bBlockDraranorSecretCodeInput)
        {
            // Loops over all four directions, skipping the expected one.
            for (int i = 0; i < (int)DraranorSecretCodeInput.RIGHT+1; i++) // +1 for zero based
            {
                if ((int)DraranorSecretCodeInputArray[DraranorSecretCodeInputArrayNum] == i) continue;
                if (IsKonamiCodeButtonDown((DraranorSecretCodeInput)i))
                {
                    DraranorSecretCodeInputArrayNum = 0;
                }
            }
        }
        else if (!IsKonamiCodeButtonDown(DraranorSecretCodeInputArray[DraranorSecretCodeInputArrayNum]))
        {
            DraranorSecretCodeInputArrayNum++;
            bBlockDraranorSecretCodeInput = false;
            if (DraranorSecretCodeInputArrayNum == DraranorSecretCodeInputArray.Length)
            {
                DraranorSecretCodeInputArrayNum = 0;
                if (OnDraranorSecretCode != null)
                    OnDraranorSecretCode();
            }
        }
    }

    /// <summary>
    /// A direction counts when either the left stick or the D-pad passes ±0.5 on its axis. Either
    /// source can complete a step.
    /// </summary>
    bool IsKonamiCodeButtonDown(DraranorSecretCodeInput input)
    {
        switch (input)
        {
            case DraranorSecretCodeInput.UP:
                if (GetAxis(Axis.L_JOYSTICK_Y) > 0.5f) return true;
                if (GetAxis(Axis.D_PAD_Y) > 0.5f) return true;
                break;
            case DraranorSecretCodeInput.DOWN:
                if (GetAxis(Axis.L_JOYSTICK_Y) < -0.5f) return true;
                if (GetAxis(Axis.D_PAD_Y) < -0.5f) return true;
                break;
            case DraranorSecretCodeInput.LEFT:
                if (GetAxis(Axis.L_JOYSTICK_X) < -0.5f) return true;
                if (GetAxis(Axis.D_PAD_X) < -0.5f) return true;
                break;
            case DraranorSecretCodeInput.RIGHT:
                if (GetAxis(Axis.L_JOYSTICK_X) > 0.5f) return true;
                if (GetAxis(Axis.D_PAD_X) > 0.5f) return true;
                break;
        }

        return false;
    }

    public static event System.Action OnDraranorSecretCode;

    /// <summary>
    /// Links the active buttons left to right by world x position using explicit navigation. The
    /// first button's selectOnLeft and the last button's selectOnRight keep their earlier values.
    /// </summary>
    public static void LinkButtonsHorizontally(UnityEngine.UI.Button[] buttons)
    {
        // SortedList rejects duplicate keys, so two active buttons at the same x make Add throw.
        System.Collections.Generic.SortedList<float, UnityEngine.UI.Button> activeButtons = new System.Collections.Generic.SortedList<float, UnityEngine.UI.Button>(buttons.Length);

        for (int i = 0; i < buttons.Length; i++)
        {
            UnityEngine.UI.Button b = buttons[i];
            if (b.gameObject.activeSelf)
                activeButtons.Add(b.transform.position.x, b);
        }

        Navigation[] new_nav = new Navigation[activeButtons.Count]; ;
        for (int i = 0; i < activeButtons.Count; i++)
        {
            // Navigation is a struct, so each copy is edited and then assigned back to its button
            // in the last loop.
            new_nav[i] = activeButtons.Values[i].navigation;
            new_nav[i].mode = Navigation.Mode.Explicit;
        }
        for (int i = 0; i < activeButtons.Count - 1; i++)
        {
            new_nav[i].selectOnRight = activeButtons.Values[i + 1];
            new_nav[i + 1].selectOnLeft = activeButtons.Values[i];
        }
        for (int i = 0; i < activeButtons.Count; i++)
        {
            activeButtons.Values[i].navigation = new_nav[i];
        }
    }
}
