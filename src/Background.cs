/*
 * Drives the attached Animation through a sysAnimation wrapper, setting its speed to a scroll
 * force times a sensitivity that subclasses override; LateUpdate advances the wrapper.
 */
using UnityEngine;

/// <summary>背景</summary>
public class Background : MonoBehaviour
{
    sysAnimation m_Animation = new sysAnimation();

    public float ScrollForce
    {
        set
        {
            // Playback starts only on a positive force, while zero or negative just sets the
            // speed, so Awake's zero leaves it stopped.
            if (value > 0 && !m_Animation.IsPlay())
            {
                m_Animation.Play();
            }
            m_Animation.SetSpeed(value * ScrollSensitive);
        }
    }

    public virtual float ScrollSensitive { get { return 1.0f; } }

    void Awake()
    {
        m_Animation.Initialize(GetComponent<Animation>());
        ScrollForce = 0;
    }

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    void LateUpdate()
    {
        if (m_Animation != null)
        {
            m_Animation.Update();
        }
    }
}
