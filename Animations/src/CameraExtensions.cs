using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extensions to the Camera component that provide neato conversions,
/// and allow for more generic usage of it.
/// </summary>
public static class CameraExtensions
{
    /// <summary>
    /// Given a screen point, determines where it lies in world space relative to
    /// the plane that would run beneath the player character at a given height.
    /// </summary>
    public static Vector3 ScreenPointOnWorldPlane(this Camera camera,
        Vector2 screenPoint, float planeHeight = 0.0f)
    {
        // Create a ray along the screen point.
        Ray ray = camera.ScreenPointToRay(screenPoint);

        // Create a plane along the ground that all ships must touch.
        var plane = new Plane(Vector3.up, Vector3.up * planeHeight);

        // Calculate where the ray first intersects the plane.
        if (plane.Raycast(ray, out float distance))
        {
            // Return the point of intersection.
            return ray.GetPoint(distance);
        }

        // Err. This shouldn't happen since our camera should always be looking down at the specified height.
        Debug.LogError("Camera ray did not collide with plane");

        // Vector3.zero is a fallback when the ray misses the plane, and callers cannot tell it
        // apart from a real hit at the origin.
        return Vector3.zero;
    }

    /// <summary>
    /// Given a Viewport point, determines where it lies in world space relative to
    /// the plane that would run beneath the player character at a given height.
    /// </summary>
    public static Vector3 ViewportPointOnWorldPlane(this Camera camera,
        Vector2 viewportPoint, float planeHeight = 0.0f)
    {
        // Create a ray along the viewport point.
        Ray ray = camera.ViewportPointToRay(viewportPoint);

        // Create a plane along the ground that all ships must touch.
        var plane = new Plane(Vector3.up, Vector3.up * planeHeight);

        // Calculate where the ray first intersects the plane.
        if (plane.Raycast(ray, out float distance))
        {
            // Return the point of intersection.
            return ray.GetPoint(distance);
        }

        // Err. This shouldn't happen since our camera should always be looking down at the specified height.
        Debug.LogError("Camera ray did not collide with plane");

        return Vector3.zero;
    }


    /// <summary>
    /// This cache is keyed per camera and stores the last position, fov and computed bounds.
    /// </summary>
    private static Dictionary<Camera, CameraInfo> cachedBounds = new Dictionary<Camera, CameraInfo>();

    public class CameraInfo
    {
        public Vector3 position;
        public float fov;

        public Boundsi bounds;
    }

    /// <summary>
    /// Any change in screen size empties the whole cache, because the viewport corners map to
    /// different ground points.
    /// </summary>
    private static Vector2 lastResolution;

    /// <summary>
    /// Gets the maximum bounds of the ground in world space that are visible to the camera.
    /// </summary>
    public static Boundsi GetBounds(this Camera camera)
    {
        if (camera == null)
        {
            Debug.LogError("Attempted to retrieve camera bounds on a null camera.");
            return new Boundsi();
        }

        Vector2 resolution = new Vector2(Screen.width, Screen.height);

        // A static field can be null after a domain reload, so it is rebuilt here before use.
        if (cachedBounds == null)
        {
            cachedBounds = new Dictionary<Camera, CameraInfo>();
        }

        if (lastResolution != resolution)
        {
            cachedBounds = new Dictionary<Camera, CameraInfo>();
            lastResolution = resolution;
        }

        if (cachedBounds.TryGetValue(camera, out CameraInfo info))
        {
            // Return our cached value, if it's still valid.
            if (info != null)
            {
                // Rotation is not part of the cache key, so a camera that only rotates keeps
                // returning the stale bounds.
                if (info.position == camera.transform.position && info.fov == camera.fieldOfView)
                {
                    return info.bounds;
                }
            }
        }

        // The four viewport corners are projected to the y=0 plane; the result is the XZ box
        // around the visible ground trapezoid.
        Vector3 bottomLeft = ViewportPointOnWorldPlane(camera, Vector2.zero);
        Vector3 bottomRight = ViewportPointOnWorldPlane(camera, new Vector2(1, 0));
        Vector3 topLeft = ViewportPointOnWorldPlane(camera, new Vector2(0, 1));
        Vector3 topRight = ViewportPointOnWorldPlane(camera, Vector2.one);

        Vector3 min = Vector3.Min(bottomLeft, Vector3.Min(bottomRight, Vector3.Min(topLeft, topRight)));
        Vector3 max = Vector3.Max(bottomLeft, Vector3.Max(bottomRight, Vector3.Max(topLeft, topRight)));

        // Rounding outward means every tile even partly visible is included. For example, x from
        // 2.3 to 7.6 becomes 2 to 8.
        min.x = Mathf.Floor(min.x);
        min.z = Mathf.Floor(min.z);
        max.x = Mathf.Ceil(max.x);
        max.z = Mathf.Ceil(max.z);

        // Y is not floored, so it comes from the plane height of zero.
        Boundsi cameraBounds = new Boundsi(Vector3ExtensionsForVector3i.ToVector3i(min), Vector3ExtensionsForVector3i.ToVector3i(max));

        // An existing entry is updated in place instead of allocating a new one.
        if (cachedBounds.TryGetValue(camera, out info))
        {
            info.position = camera.transform.position;
            info.fov = camera.fieldOfView;
            info.bounds = cameraBounds;
        }
        else
        {
            CameraInfo cameraInfo = new CameraInfo
            {
                position = camera.transform.position,
                fov = camera.fieldOfView,
                bounds = cameraBounds
            };
            cachedBounds[camera] = cameraInfo;
        }

        return cameraBounds;
    }

    /// <summary>
    /// Gets the maximum bounds of the ground in world space that are visible to the camera, outputted
    /// as a Unity Bounds, without rounding to whole tiles.
    /// </summary>
    public static Bounds GetRealBounds(this Camera camera)
    {
        if (camera == null)
        {
            Debug.LogError("Attempted to retrieve camera bounds on a null camera.");
            return new Bounds();
        }

        // This is the same projection as GetBounds but without rounding or caching, so it costs
        // four raycasts on every call.
        Vector3 bottomLeft = ViewportPointOnWorldPlane(camera, Vector2.zero);
        Vector3 bottomRight = ViewportPointOnWorldPlane(camera, new Vector2(1, 0));
        Vector3 topLeft = ViewportPointOnWorldPlane(camera, new Vector2(0, 1));
        Vector3 topRight = ViewportPointOnWorldPlane(camera, Vector2.one);

        Vector3 min = Vector3.Min(bottomLeft, Vector3.Min(bottomRight, Vector3.Min(topLeft, topRight)));
        Vector3 max = Vector3.Max(bottomLeft, Vector3.Max(bottomRight, Vector3.Max(topLeft, topRight)));

        Vector3 center = Vector3.Lerp(min, max, .5f);
        Vector3 size = max - min;

        return new Bounds(center, size);
    }

    /// <summary>
    /// The result is screen pixels per world unit along the bottom edge of the view. For example,
    /// 1920 px across 12 units gives 160.
    /// </summary>
    public static float GetTileWidthOnScreen(this Camera camera)
    {
        float width = ViewportPointOnWorldPlane(camera, new Vector2(1, 0)).x -
            ViewportPointOnWorldPlane(camera, Vector2.zero).x;
        float pixels = camera.ViewportToScreenPoint(new Vector2(1, 0)).x -
            camera.ViewportToScreenPoint(Vector2.zero).x;

        // A zero width, where both corners fall back to zero, divides to infinity.
        return pixels / width;
    }
}
