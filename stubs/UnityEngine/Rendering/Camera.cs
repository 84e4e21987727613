// Stand-in for the engine's cameras and lights: they hold their settings and do the projection math
// (screen, viewport and world points, rays, frustum planes); nothing is drawn. Each frame every enabled camera
// "renders": the image effects on it (OnRenderImage) get its image, a blank render texture of its size.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine {
  public enum CameraClearFlags {
    Skybox = 1,
    SolidColor = 2,
    Depth = 3,
    Nothing = 4
  }

  [Flags]
  public enum DepthTextureMode {
    None = 0,
    Depth = 1,
    DepthNormals = 2
  }

  public class Camera : Behaviour {
    private static readonly List<Camera> s_Cameras = new List<Camera>();
    private static readonly Dictionary<Type, MethodInfo> s_ImageEffects = new Dictionary<Type, MethodInfo>();
    private Matrix4x4? _projection;

    public Camera() {
      s_Cameras.Add(this);
    }

    /// <summary>The frame's render, after LateUpdate: each enabled camera hands its blank image to the image effects on it.</summary>
    internal static void RenderAll() {
      s_Cameras.RemoveAll(c => c == null);
      foreach (Camera camera in s_Cameras.ToArray()) {
        if (camera == null || !camera.isActiveAndEnabled) continue;
        RenderTexture image = null;
        // Every effect gets the same blank source and the camera's targetTexture as destination;
        // Unity chains the effects, each one's output becoming the next one's source, and starts
        // them from the rendered image.
        foreach (MonoBehaviour effect in camera.GetComponents<MonoBehaviour>()) {
          MethodInfo onRenderImage = ImageEffect(effect.GetType());
          if (onRenderImage == null || effect == null || !effect.isActiveAndEnabled) continue;
          image = image ?? new RenderTexture(camera.pixelWidth, camera.pixelHeight, 24);
          Lifecycle.Run(() => onRenderImage.Invoke(effect, new object[] { image, camera.targetTexture }), effect);
        }
      }
    }

    private static MethodInfo ImageEffect(Type type) {
      if (!s_ImageEffects.TryGetValue(type, out MethodInfo method)) {
        for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
          method = t.GetMethod("OnRenderImage", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
            null, new[] { typeof(RenderTexture), typeof(RenderTexture) }, null);
        s_ImageEffects[type] = method;
      }
      return method;
    }

    /// <summary>The first enabled camera tagged MainCamera.</summary>
    public static Camera main {
      get {
        foreach (Camera camera in FindObjectsOfType<Camera>()) {
          if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) {
            return camera;
          }
        }
        return null;
      }
    }

    /// <summary>Only set while a camera renders, which never happens here.</summary>
    public static Camera current => null;

    [SerializeField]
    private float m_FieldOfView = 60;

    public float fieldOfView {
      get => m_FieldOfView;
      set => m_FieldOfView = value;
    }

    [SerializeField]
    private float m_NearClipPlane = 0.3f;

    public float nearClipPlane {
      get => m_NearClipPlane;
      set => m_NearClipPlane = value;
    }

    [SerializeField]
    private float m_FarClipPlane = 1000;

    public float farClipPlane {
      get => m_FarClipPlane;
      set => m_FarClipPlane = value;
    }

    [SerializeField]
    private bool m_Orthographic;

    public bool orthographic {
      get => m_Orthographic;
      set => m_Orthographic = value;
    }
    [SerializeField]
    private float m_OrthographicSize = 5;

    public float orthographicSize {
      get => m_OrthographicSize;
      set => m_OrthographicSize = value;
    }

    [SerializeField]
    private RenderTexture m_TargetTexture;

    public RenderTexture targetTexture {
      get => m_TargetTexture;
      set => m_TargetTexture = value;
    }
    [SerializeField]
    private int m_CullingMask = -1;

    public int cullingMask {
      get => m_CullingMask;
      set => m_CullingMask = value;
    }

    [SerializeField]
    private CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;

    public CameraClearFlags clearFlags {
      get => m_ClearFlags;
      set => m_ClearFlags = value;
    }

    [SerializeField]
    private DepthTextureMode m_DepthTextureMode;

    public DepthTextureMode depthTextureMode {
      get => m_DepthTextureMode;
      set => m_DepthTextureMode = value;
    }
    [SerializeField]
    private OpaqueSortMode m_OpaqueSortMode;

    public OpaqueSortMode opaqueSortMode {
      get => m_OpaqueSortMode;
      set => m_OpaqueSortMode = value;
    }
    [SerializeField]
    private bool m_AllowMSAA = true;

    public bool allowMSAA {
      get => m_AllowMSAA;
      set => m_AllowMSAA = value;
    }

    [SerializeField]
    private Color m_BackgroundColor;

    public Color backgroundColor {
      get => m_BackgroundColor;
      set => m_BackgroundColor = value;
    }
    private Shader _replacementShader;

    /// <summary>
    /// The camera's viewport rect is not applied: the size is always the whole target's or
    /// screen's, while Unity scales it by the camera's rect.
    /// </summary>
    public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
    public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
    public float aspect => pixelHeight == 0 ? 1 : (float)pixelWidth / pixelHeight;

    public Matrix4x4 projectionMatrix {
      get => _projection ?? (orthographic
        ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
        : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
      set => _projection = value;
    }

    /// <summary>Camera space looks down -z, as in the engine.</summary>
    public Matrix4x4 cameraToWorldMatrix => Matrix4x4.TRS(transform.position, transform.rotation, new Vector3(1, 1, -1));

    public void SetReplacementShader(Shader shader, string replacementTag) {
      _replacementShader = shader;
    }

    public void CopyFrom(Camera other) {
      // Fewer fields are copied than in Unity, which takes every camera setting and also the game
      // object's layer; here opaqueSortMode, allowMSAA, the replacement shader and the layer stay
      // as they were.
      fieldOfView = other.fieldOfView;
      nearClipPlane = other.nearClipPlane;
      farClipPlane = other.farClipPlane;
      orthographic = other.orthographic;
      orthographicSize = other.orthographicSize;
      targetTexture = other.targetTexture;
      cullingMask = other.cullingMask;
      clearFlags = other.clearFlags;
      depthTextureMode = other.depthTextureMode;
      backgroundColor = other.backgroundColor;
      _projection = other._projection;
      transform.position = other.transform.position;
      transform.rotation = other.transform.rotation;
    }

    /// <summary>x and y in 0..1 across the view, z the distance in front of the camera.</summary>
    public Vector3 WorldToViewportPoint(Vector3 position) {
      // Built from the transform, fieldOfView or orthographicSize and the aspect, not from
      // projectionMatrix, so a projection set through that property does not change the result;
      // Unity maps the point through the camera's projection.
      Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
      float halfHeight = HalfHeightAt(local.z);
      return new Vector3(local.x / (halfHeight * aspect) * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
    }

    public Vector3 WorldToScreenPoint(Vector3 position) {
      Vector3 viewport = WorldToViewportPoint(position);
      return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
    }

    /// <summary>The ray starts on the near plane.</summary>
    public Ray ViewportPointToRay(Vector3 position) {
      Quaternion rotation = transform.rotation;
      float halfHeight = HalfHeightAt(1);
      var offset = new Vector3((position.x - 0.5f) * 2 * halfHeight * aspect, (position.y - 0.5f) * 2 * halfHeight, 1);
      if (orthographic) {
        Vector3 origin = transform.position + rotation * new Vector3(offset.x, offset.y, nearClipPlane);
        return new Ray(origin, rotation * Vector3.forward);
      }
      Vector3 direction = (rotation * offset).normalized;
      return new Ray(transform.position + rotation * offset * nearClipPlane, direction);
    }

    public Ray ScreenPointToRay(Vector3 position) {
      return ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
    }

    /// <summary>Half the view's height at the given distance.</summary>
    internal float HalfHeightAt(float distance) {
      return orthographic ? orthographicSize : distance * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180);
    }
  }

  public sealed class Light : Behaviour {
    [SerializeField]
    private float m_Intensity = 1;

    public float intensity {
      get => m_Intensity;
      set => m_Intensity = value;
    }

    [SerializeField]
    private Color m_Color = Color.white;

    public Color color {
      get => m_Color;
      set => m_Color = value;
    }

    /// <summary>
    /// Records nothing; Unity runs the buffer at that point of the light's shadow rendering.
    /// </summary>
    public void AddCommandBuffer(LightEvent evt, CommandBuffer buffer) { }
  }

  public struct BoundingSphere {
    public Vector3 position;
    public float radius;

    public BoundingSphere(Vector3 pos, float rad) {
      position = pos;
      radius = rad;
    }
  }

  public struct CullingGroupEvent {
    public bool isVisible { get; internal set; }
  }

  /// <summary>Tests its spheres against its camera's view when asked; no culling pass runs here, so
  /// onStateChanged is never raised.</summary>
  public class CullingGroup : IDisposable {
    public delegate void StateChanged(CullingGroupEvent sphere);

    private BoundingSphere[] _spheres = new BoundingSphere[0];

    public bool enabled { get; set; } = true;
    public Camera targetCamera { get; set; }
    public StateChanged onStateChanged { get; set; }

    public void SetBoundingSpheres(BoundingSphere[] array) {
      _spheres = array;
    }

    public bool IsVisible(int index) {
      if (!enabled || targetCamera == null) {
        return false;
      }
      var planes = new Plane[6];
      GeometryUtility.CalculateFrustumPlanes(targetCamera, planes);
      foreach (Plane plane in planes) {
        if (Vector3.Dot(plane.normal, _spheres[index].position) + plane.distance < -_spheres[index].radius) {
          return false;
        }
      }
      return true;
    }

    public void Dispose() {
      _spheres = new BoundingSphere[0];
    }
  }

  public static class GeometryUtility {
    /// <summary>Left, right, bottom, top, near and far planes, their normals pointing into the view.</summary>
    public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) {
      // As for the points, the planes come from fieldOfView or orthographicSize rather than
      // projectionMatrix, which Unity combines with the world-to-camera matrix to get them.
      Transform t = camera.transform;
      Vector3 forward = t.rotation * Vector3.forward;
      Vector3 right = t.rotation * Vector3.right;
      Vector3 up = t.rotation * Vector3.up;
      float halfHeight = camera.HalfHeightAt(1);
      float halfWidth = halfHeight * camera.aspect;
      Vector3 origin = t.position;
      if (camera.orthographic) {
        planes[0] = new Plane(right, origin - right * halfWidth);
        planes[1] = new Plane(-right, origin + right * halfWidth);
        planes[2] = new Plane(up, origin - up * halfHeight);
        planes[3] = new Plane(-up, origin + up * halfHeight);
      } else {
        planes[0] = new Plane(Vector3.Cross(up, forward - right * halfWidth).normalized, origin);
        planes[1] = new Plane(Vector3.Cross(forward + right * halfWidth, up).normalized, origin);
        planes[2] = new Plane(Vector3.Cross(forward - up * halfHeight, right).normalized, origin);
        planes[3] = new Plane(Vector3.Cross(right, forward + up * halfHeight).normalized, origin);
      }
      planes[4] = new Plane(forward, origin + forward * camera.nearClipPlane);
      planes[5] = new Plane(-forward, origin + forward * camera.farClipPlane);
    }

    /// <summary>False when the box lies wholly behind one of the planes.</summary>
    public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) {
      foreach (Plane plane in planes) {
        Vector3 n = plane.normal;
        float reach = Math.Abs(n.x) * bounds.extents.x + Math.Abs(n.y) * bounds.extents.y + Math.Abs(n.z) * bounds.extents.z;
        if (Vector3.Dot(n, bounds.center) + plane.distance + reach < 0) {
          return false;
        }
      }
      return true;
    }
  }
}
