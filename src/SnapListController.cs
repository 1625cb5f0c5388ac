/*
 * Drives a carousel-style list along one axis by turning pointer drags into a scalar offset,
 * position. While not dragging, Update eases the velocity and position back toward zero. When the
 * offset passes incrementRadius, onDirectionIncrement is asked to step the list; if it agrees,
 * position wraps by one full step, otherwise it is held at the edge. Taps far from the centre can
 * also request a step, and quick, short taps near the centre fire onFocusClick. Setting pause
 * zeroes the motion in Update and in every drag and click handler.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class SnapListController : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
    public RectTransform.Axis cycleAxis;
    [SerializeField] private float incrementRadius = 200.0f;
    [SerializeField] private float velocityDampRate = 0.15f;
    [SerializeField] private float incrementSettleRate = 0.2f;

    private int axis { get { return (int)cycleAxis; } }

    /// <summary>
    /// Offset from the settled centre in pixels along the axis; the cycling logic keeps it within
    /// ±incrementRadius.
    /// </summary>
    private float position;
    private float velocity;
    private float refVelocity;
    private float refSettle;

    /// <summary>
    /// Returning false refuses the step, for example at the end of a non-wrapping list.
    /// </summary>
    public Func<int, bool> onDirectionIncrement = (direction) => { return true; };
    public Action onFocusClick;

    [SerializeField] private bool tapNavigation;
    [SerializeField] private bool reverseInput;

    public float clickTravelThreshold = 32;
    public float clickTimingThreshold = 0.15f;

    private bool dragging;
    public bool pause;

    RectTransform rect;

    
    private float centerPosition { get { return rect.position[axis]; } }

    /// <summary>
    /// For example, with radius 200 and position 100 this gives 0.25; once a frame has wrapped or
    /// clamped position, it lies within -0.5 to 0.5.
    /// </summary>
    public float progression { get { return position / incrementRadius / 2; } }

    private Vector2 pointerDownPos;
    private float pointerDownTime;

    void Awake()
    {
        rect = transform as RectTransform;
    }

    void Update()
    {
        if (pause)
        {
            velocity = position = 0;
            dragging = false;
            return;
        }

        if (!dragging)
        {
            velocity = Mathf.SmoothDamp(velocity, 0, ref refVelocity, velocityDampRate);
            // Velocity from a fling is added to position each frame while both decay, giving
            // momentum that then settles to zero.
            position = Mathf.SmoothDamp(position + velocity, 0, ref refSettle, incrementSettleRate);
        }

        // Implmenets the position 'cycling' for lists selections, updating the carousel list allowing some infinte scroll in a single direction /
        if (Mathf.Abs(position) > incrementRadius)
        {
            // Example with radius 200: position 250 gives direction 1; if accepted, position
            // becomes 250 - 400 = -150, so the next item slides in from the other side.
            int direction = (int)Mathf.Sign(position);

            if (onDirectionIncrement(direction))
            {
                position -= incrementRadius * 2 * direction;
            }
            else
            {
                // Refused steps pin the offset at the edge and stop the momentum.
                position = Mathf.Clamp(position, -incrementRadius, incrementRadius);
                velocity = 0;
            }
        }
    }

    public void OnDrag(PointerEventData e)
    {
        if (pause)
        {
            velocity = position = 0;
            dragging = false;
            return;
        }

        // By default content follows the finger: dragging in the positive direction lowers
        // position.
        position += !reverseInput ? -e.delta[axis] : e.delta[axis];
    }

    public void OnBeginDrag(PointerEventData e)
    {
        if (pause)
        {
            velocity = position = 0;
            dragging = false;
            return;
        }

        dragging = true;
    }

    public void OnEndDrag(PointerEventData e)
    {
        if (pause)
        {
            velocity = position = 0;
            dragging = false;
            return;
        }

        // The last frame's delta becomes the fling velocity that Update carries on.
        velocity = !reverseInput ? -e.delta[axis] : e.delta[axis];
        dragging = false;
    }

    // Used to 'tap' the positions, allowing a click to add to the current scrolling list, resulting in movement ///
    public void OnPointerClick(PointerEventData e)
    {
        if (pause)
        {
            velocity = position = 0;
            dragging = false;
            return;
        }

        if (!tapNavigation || dragging || pause)
        {
            return;
        }

        // Measured from the rect's centre along the axis, so only taps more than one radius
        // from the centre trigger a step, toward the side tapped.
        float distanceFromCenter = e.position[axis] - centerPosition;

        if (onDirectionIncrement != null && Mathf.Abs(distanceFromCenter) > incrementRadius)
        {
            // The callback's return value is ignored here; a tap does not move position itself.
            onDirectionIncrement((int)Mathf.Sign(distanceFromCenter));
        }
    }

    public void OnPointerDown(PointerEventData e)
    {
        // OnPointerDown and OnPointerUp do not check pause.
        pointerDownTime = Time.time;
        pointerDownPos = e.position;
    }

    public void OnPointerUp(PointerEventData e)
    {
        if (onFocusClick == null)
            return;

        bool timely = Time.time - pointerDownTime < clickTimingThreshold;
        // Compared as squared distance, so a threshold of 32 allows about 5.7 pixels of travel.
        bool shortTravel = (pointerDownPos - e.position).sqrMagnitude < clickTravelThreshold;
        bool nearCenter = Mathf.Abs(e.position[axis] - centerPosition) < incrementRadius;

        if (timely && shortTravel && nearCenter)
        {
            onFocusClick();
        }
    }
}
