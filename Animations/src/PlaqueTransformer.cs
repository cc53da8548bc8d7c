/*
 * Sizes and places a plaque mesh so it fills a set share of the camera view. The layout runs once
 * on enable and again whenever Events.cameraUpdated fires. It casts a ray from a viewport point
 * onto the ground plane, works out the visible frustum size at that distance, and picks the
 * largest scale that fits both the width and the height limits. Config.plaqueZoomAmount blends
 * between a normal layout anchored above the screen bottom and a bigger layout sized to a safe
 * area.
 */
using UnityEngine;

public class PlaqueTransformer : MonoBehaviour
{
    public MeshFilter meshFilter;
    /// <summary>
    /// Subtracted from the ray's hit distance, so the plaque sits this far in front of the ground
    /// plane.
    /// </summary>
    public float distanceFromPlane;
    public float maxScreenWidthPercentage;
    public float maxScreenHeightPercentage;
    public float maxScreenWidthPercentageBigger;
    public float maxScreenHeightPercentageBigger;
    public float screenBottomDistancePercentage;
    
    /// <summary>
    /// The fraction of the mesh's width and height treated as its safe area; the bigger layout fits
    /// this fraction, not the whole mesh, to the screen limits.
    /// </summary>
    public float safeAreaPercentX = 0.7f;
    public float safeAreaPercentY = 0.8f;
    
    Plane _plane;
    Vector2 _viewportPointV2;
    Vector3 _vector3;
    Ray _ray;
    Bounds _bounds;

    float _distance;
    float _frustumHeight;
    float _frustumWidth;
    float _scaleToFitWidth;
    float _scaleToFitHeight;
    float _scale;
    float _y;
    
    private void Awake()
    {
        // Horizontal plane through the origin that the viewport ray is cast against.
        _plane = new Plane(Vector3.up, Vector3.zero);
        _viewportPointV2 = Vector2.zero;
        // Centred horizontally, at screenBottomDistancePercentage of the viewport height.
        _viewportPointV2.Set(0.5f, screenBottomDistancePercentage);
        _vector3 = Vector3.zero;
        // The mesh bounds are read once here, so later changes to the mesh are not picked up.
        _bounds = meshFilter.sharedMesh.bounds;
    }

    private void OnEnable()
    {
        Events.cameraUpdated += OnCameraUpdated;
        // Called at once so the plaque is placed without waiting for the next camera event.
        OnCameraUpdated();
    }

    private void OnDisable()
    {
        Events.cameraUpdated -= OnCameraUpdated;
    }

    private void OnCameraUpdated()
    {
        Camera camera = GameplayCamera.MainCamera;
        if (camera == null)
        {
            return;
        }
        
        _ray = camera.ViewportPointToRay(_viewportPointV2);

        _plane.Raycast(_ray, out float enter);
        
        _distance = enter - distanceFromPlane;
        
        // This is the height of the view at that distance. With a fieldOfView of 60 and a distance
        // of 10 it is 2 × 10 × tan 30° ≈ 11.55 units, and at a 16:9 aspect the width is about
        // 20.5.
        _frustumHeight = 2f * _distance * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
        _frustumWidth = _frustumHeight * camera.aspect;
        
        float zoom = Config.plaqueZoomAmount;
        
        // A zoom of 0 gives the normal fit and 1 gives the bigger safe-area fit; LerpUnclamped
        // extrapolates for values outside 0 to 1.
        _scaleToFitWidth = Mathf.LerpUnclamped(
            _frustumWidth * maxScreenWidthPercentage / _bounds.size.x,
            _frustumWidth * maxScreenWidthPercentageBigger / (_bounds.size.x * safeAreaPercentX),
            zoom);
        
        _scaleToFitHeight = Mathf.LerpUnclamped(
            _frustumHeight * maxScreenHeightPercentage / _bounds.size.y,
            _frustumHeight * maxScreenHeightPercentageBigger / (_bounds.size.y * safeAreaPercentY),
            zoom);
        
        // Taking the smaller scale keeps the plaque inside both the width limit and the height
        // limit.
        _scale = Mathf.Min(
            _scaleToFitWidth, 
            _scaleToFitHeight);

        // Once zoom passes 0.1, only the vertical placement below snaps to the bigger layout; the
        // scale above still uses the unsnapped value.
        if (zoom > 0.1f)
        {
            zoom = 1f;
        }

        // Offsets are measured from the view centre, hence the - _frustumHeight / 2 term. The
        // first form puts the plaque's bottom edge at screenBottomDistancePercentage of the view
        // height. The second puts its centre safeAreaPercentY of its half-height above the view
        // bottom, so the margin outside the safe area drops below the screen.
        _y = Mathf.LerpUnclamped(
            _frustumHeight * screenBottomDistancePercentage + (_scale * _bounds.size.y) / 2f - _frustumHeight / 2f,
            (_scale * _bounds.size.y * safeAreaPercentY) / 2f - _frustumHeight / 2f,
            zoom);
        
        this.transform.localScale = Vector3.one * _scale;
        // Placed _distance along the parent's z axis and _y along its y axis.
        _vector3.Set(0f, _y, _distance);
        this.transform.localPosition = _vector3;
    }
}
