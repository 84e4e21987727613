// Stand-in for the engine's physics (Physics, RaycastHit, colliders, Rigidbody): colliders and bodies
// hold their shapes and values; no physics world is simulated, so raycasts hit nothing.
namespace UnityEngine {
  public struct RaycastHit {
    public Collider collider { get; internal set; }
    public Vector3 point { get; internal set; }
    public float distance { get; internal set; }
    public Transform transform => collider != null ? collider.transform : null;
  }

  public static class Physics {
    public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1) {
      hitInfo = default(RaycastHit);
      return false;
    }
  }

  public class Collider : Component {
    [SerializeField]
    private bool m_Enabled = true;

    public bool enabled { get => m_Enabled; set => m_Enabled = value; }

    /// <summary>The world-space box around the collider.</summary>
    public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
  }

  public sealed class BoxCollider : Collider {
    [SerializeField]
    private Vector3 m_Center;
    [SerializeField]
    private Vector3 m_Size = Vector3.one;

    public Vector3 center { get => m_Center; set => m_Center = value; }
    public Vector3 size { get => m_Size; set => m_Size = value; }

    public override Bounds bounds {
      get {
        var result = new Bounds(transform.TransformPoint(center), Vector3.zero);
        for (int i = 0; i < 8; i++) {
          var corner = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
          result.Encapsulate(transform.TransformPoint(center + Vector3.Scale(corner, size)));
        }
        return result;
      }
    }
  }

  public sealed class MeshCollider : Collider {
    [SerializeField]
    private Mesh m_SharedMesh;

    public Mesh sharedMesh { get => m_SharedMesh; set => m_SharedMesh = value; }
  }

  public enum ForceMode {
    Force = 0,
    Acceleration = 5,
    Impulse = 1,
    VelocityChange = 2
  }

  public sealed class Rigidbody : Component {
    [SerializeField]
    private float m_MaxAngularVelocity = 7;

    public float maxAngularVelocity { get => m_MaxAngularVelocity; set => m_MaxAngularVelocity = value; }

    /// <summary>No simulation steps the body, so it never turns.</summary>
    public Vector3 angularVelocity { get; set; }

    /// <summary>
    /// Does nothing here, while Unity adds the torque to the body's angular velocity.
    /// </summary>
    public void AddRelativeTorque(Vector3 torque, ForceMode mode) { }
  }
}
