/*
 * Turns the object before each render so it faces along the main camera's view. Under an
 * orthographic camera its forward matches the camera's forward. Under a perspective camera it
 * points along the line from the camera through the object.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class CameraFacingSpriteRenderer : MonoBehaviour
    {
        public Camera m_Camera;

        void Start()
        {
            m_Camera = Camera.main;
        }

        void OnWillRenderObject()
        {
            if (m_Camera.orthographic)
            {
                transform.LookAt(transform.position - m_Camera.transform.forward * -1, m_Camera.transform.up);
            }
            else
            {
                transform.LookAt(transform.position * 2f - m_Camera.transform.position, m_Camera.transform.up);
            }
        }

    }
}
