using UnityEngine;

/// <summary>
/// The player's driving input, added to the Global object at launch. The driving itself is not in
/// this project, so nothing reads it here.
/// </summary>
public class InputManager : MonoBehaviour
{
	public static InputManager instance;
}
