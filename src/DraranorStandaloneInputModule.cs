using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The event system's input module for controllers and TV remotes. Gamepad hands it the current
/// device's axes, inversion, direction keys and submit key; it moves the selection along the
/// selectables' navigation when the pad or a stick points, and submits the selection.
/// </summary>
public class DraranorStandaloneInputModule : StandaloneInputModule
{
	/// <summary>
	/// Turns an axis pair into a move direction, in place of the dead-zone rule.
	/// </summary>
	public delegate MoveDirection CustomDirectionLogic(float x, float y);

	// A held direction moves once, then again after the delay, then at the rate.
	const float REPEAT_DELAY = 0.5f;
	const float REPEAT_RATE = 10f;

	public string horizontalAxis2;
	public string verticalAxis2;
	public bool verticalAxisInvert;
	public bool verticalAxis2Invert;
	/// <summary>The device's keys in Gamepad.Button order; the first four are up, down, left, right.</summary>
	public KeyCode[] navigationPad;
	public CustomDirectionLogic axis1Logic;
	public CustomDirectionLogic axis2Logic;
	public float DEADZONE = 0.25f;
	public KeyCode submitButtonKC = KeyCode.None;

	MoveDirection heldDirection = MoveDirection.None;
	float nextMoveTime;
	bool mouseDisabled;
	Vector3 mousePositionWhenDisabled;

	/// <summary>
	/// The mouse stops acting on the UI until it moves or is pressed again, so it doesn't take the
	/// selection away from the controller.
	/// </summary>
	public void DisableMouse()
	{
		mouseDisabled = true;
		mousePositionWhenDisabled = Input.mousePosition;
	}

	/// <summary>
	/// Shows the selected object as selected.
	/// </summary>
	public void HighlightSelected()
	{
		GameObject selected = eventSystem.currentSelectedGameObject;
		if (selected != null)
			ExecuteEvents.Execute(selected, new BaseEventData(eventSystem), ExecuteEvents.selectHandler);
	}

	public override void Process()
	{
		if (mouseDisabled && (Input.mousePosition != mousePositionWhenDisabled || Input.GetMouseButtonDown(0)))
			mouseDisabled = false;
		if (!mouseDisabled)
			ProcessMouseEvent();

		GameObject selected = eventSystem.currentSelectedGameObject;
		if (selected == null)
			return;

		if ((submitButtonKC != KeyCode.None && Input.GetKeyDown(submitButtonKC)) || (!string.IsNullOrEmpty(submitButton) && Input.GetButtonDown(submitButton)))
		{
			ExecuteEvents.Execute(selected, new BaseEventData(eventSystem), ExecuteEvents.submitHandler);
			return;
		}

		MoveDirection direction = PadDirection();
		if (direction != MoveDirection.None)
		{
			// A key press moves at once, each press once.
			Move(selected, direction);
			heldDirection = MoveDirection.None;
			return;
		}

		direction = AxisDirection(horizontalAxis, verticalAxis, verticalAxisInvert, axis1Logic);
		if (direction == MoveDirection.None)
			direction = AxisDirection(horizontalAxis2, verticalAxis2, verticalAxis2Invert, axis2Logic);

		if (direction == MoveDirection.None)
		{
			heldDirection = MoveDirection.None;
		}
		else if (direction != heldDirection)
		{
			heldDirection = direction;
			nextMoveTime = Time.unscaledTime + REPEAT_DELAY;
			Move(selected, direction);
		}
		else if (Time.unscaledTime >= nextMoveTime)
		{
			nextMoveTime = Time.unscaledTime + 1f / REPEAT_RATE;
			Move(selected, direction);
		}
	}

	MoveDirection PadDirection()
	{
		if (navigationPad == null)
			return MoveDirection.None;
		if (Input.GetKeyDown(navigationPad[(int)Gamepad.Button.UP])) return MoveDirection.Up;
		if (Input.GetKeyDown(navigationPad[(int)Gamepad.Button.DOWN])) return MoveDirection.Down;
		if (Input.GetKeyDown(navigationPad[(int)Gamepad.Button.LEFT])) return MoveDirection.Left;
		if (Input.GetKeyDown(navigationPad[(int)Gamepad.Button.RIGHT])) return MoveDirection.Right;
		return MoveDirection.None;
	}

	MoveDirection AxisDirection(string xAxis, string yAxis, bool invertY, CustomDirectionLogic logic)
	{
		float x = string.IsNullOrEmpty(xAxis) ? 0f : Input.GetAxisRaw(xAxis);
		float y = string.IsNullOrEmpty(yAxis) ? 0f : Input.GetAxisRaw(yAxis) * (invertY ? -1f : 1f);
		if (logic != null)
			return logic(x, y);
		if (Mathf.Max(Mathf.Abs(x), Mathf.Abs(y)) < DEADZONE)
			return MoveDirection.None;
		if (Mathf.Abs(x) > Mathf.Abs(y))
			return x > 0f ? MoveDirection.Right : MoveDirection.Left;
		return y > 0f ? MoveDirection.Up : MoveDirection.Down;
	}

	// The selected object gets the move, and a selectable passes the selection along its navigation.
	void Move(GameObject selected, MoveDirection direction)
	{
		ExecuteEvents.Execute(selected, new AxisEventData(eventSystem) { moveDir = direction }, ExecuteEvents.moveHandler);
		HighlightSelected();
	}
}
