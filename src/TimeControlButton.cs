using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A crash screen button that holds time slow (Rewind) or fast while pressed.
/// </summary>
public class TimeControlButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	public enum Direction
	{
		Rewind,
		Fast
	}

	public Direction direction;

	public void OnPointerDown(PointerEventData eventData)
	{
		if (direction == Direction.Rewind)
			TimeScaleController.instance.SlowButtonDown();
		else
			TimeScaleController.instance.FastButtonDown();
	}

	public void OnPointerUp(PointerEventData eventData)
	{
		if (direction == Direction.Rewind)
			TimeScaleController.instance.SlowButtonUp();
		else
			TimeScaleController.instance.FastButtonUp();
	}
}
