/*
 * Lets the arrow keys spin a Rigidbody wheel around its local X axis and feeds the current spin
 * rate to a material property on a separate renderer.
 */
using UnityEngine;
public class ExampleWheelController : MonoBehaviour
{
    private Rigidbody m_Rigidbody;
    public float acceleration;
    public Renderer motionVectorRenderer;

    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }

    void Start()
    {
        m_Rigidbody = GetComponent<Rigidbody>();
        // Raises the spin cap so the wheel can reach 100 rad/s, which is the rate that maps to a
        // raw motion amount of 1 below.
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        // Up takes priority over Down when both are held. The two keys push torque in opposite
        // directions along local X.
        if (Input.GetKey(KeyCode.UpArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(-1 * acceleration, 0.0f, 0.0f), ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1 * acceleration, 0.0f, 0.0f), ForceMode.Acceleration);
        }

        // The X spin is divided by 100, negated and then clamped to ±0.25, so any rate beyond 25
        // rad/s saturates. For example, -30 rad/s gives 0.3, which is sent as 0.25.
        float motionVectorAmount = -m_Rigidbody.angularVelocity.x / 100;

        if (motionVectorRenderer)
        {
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(motionVectorAmount, -0.25f, 0.25f));
        }
    }
}
