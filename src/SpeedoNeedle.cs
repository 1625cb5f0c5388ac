/*
 * Rotates a UI needle about Z, mapping the player vehicle's speed linearly from the
 * baseVelocity..peakVelocity range to the needleMin..needleMax angles.
 */
using UnityEngine;

public class SpeedoNeedle : MonoBehaviour
{
    private RectTransform imageRect;
    public float baseVelocity = 0.0f;
    public float peakVelocity = 0.0f;
    public float needleMin = 0.0f;
    public float needleMax = 0.0f;

    private void Awake()
    {
        imageRect = GetComponent<RectTransform>();
    }

    private void NormaliseNeedleAngle()
    {
        // Example: base 0, peak 50, min 90, max -90: speed 25 gives 90 + 25 × (-180) / 50 = 0.
        var needleAngle = needleMin + (GameManager.instance.playerVehicle.rBody.velocity.magnitude - baseVelocity) * (needleMax - needleMin) / (peakVelocity - baseVelocity);
        // Speeds outside the base–peak range pin the needle at an end angle.
        needleAngle = Mathf.Clamp(needleAngle, needleMax, needleMin);
        imageRect.localEulerAngles = new Vector3(0, 0, needleAngle);
    }

    private void Update()
    {
        if(GameManager.instance.playerVehicle == null)
        {
            return;
        }
        NormaliseNeedleAngle();
    }
}
