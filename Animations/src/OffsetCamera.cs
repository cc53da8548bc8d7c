using UnityEngine;

/// <summary>
/// Holds the camera at a distance from a point on the ground that it looks at. This object sits on
/// that point; the camera, below it in the hierarchy (through the tilt container), is pitched down
/// and backed away from the point along its own view direction. Setting either value moves the
/// camera at once, so bounds and rays read straight after see the new view. A change of position
/// raises Events.cameraMoved with the offset moved.
/// </summary>
public class OffsetCamera : MonoBehaviour
{
    public new Camera camera;

    [Range(0f, 90f)]
    public float pitch = 60f;

    [SerializeField]
    private float _distance = 50f;

    public Vector3 position
    {
        get => transform.position;
        set
        {
            Vector3 offset = value - transform.position;
            transform.position = value;
            if (offset != Vector3.zero)
            {
                Events.cameraMoved?.Invoke(offset);
            }
        }
    }

    public float distance
    {
        get => _distance;
        set
        {
            _distance = value;
            PlaceCamera();
        }
    }

    private void PlaceCamera()
    {
        var rotation = Quaternion.Euler(pitch, 0f, 0f);
        camera.transform.localRotation = rotation;
        camera.transform.localPosition = rotation * Vector3.back * _distance;
    }
}
