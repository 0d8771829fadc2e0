/*
 * Drives three global shader values every frame. A dragon gloss and a green gloss each sweep from
 * 1 down toward 0 and then pause for 3 seconds, and a slime hue cycles slowly from a random
 * starting point.
 */
using UnityEngine;

public class GlobalShaders : MonoBehaviour
{

    [SerializeField, Range(1f, 10f)] private float m_dragonShaderTimeSpeed = 3f;
    [SerializeField, Range(1f, 10f)] private float m_greenShaderTimeSpeed = 3f;

    private float m_dragonTime = 0f;
    private float m_untilDragonTimeRepeat = 0f;

    private float m_greenTime = 0f;
    private float m_untilGreenTimeRepeat = 0f;

    private float m_slimeColorH;

    private void Start()
    {
        m_slimeColorH = UnityEngine.Random.Range(0f, 1f);
    }

    void Update()
    {
        if(m_untilDragonTimeRepeat <= 0f)
        {
            // At speed 3 a sweep lasts about a third of a second, and the value sent is reversed,
            // so it runs from 1 toward 0.
            m_dragonTime += Time.deltaTime * m_dragonShaderTimeSpeed;
            if (m_dragonTime >= 1f)
            {
                m_untilDragonTimeRepeat = 3f;
                m_dragonTime = 0f;
            }

            Shader.SetGlobalFloat("DragonGlossTime", 1f - m_dragonTime);
        } else
        {
            m_untilDragonTimeRepeat -= Time.deltaTime;
        }

        if (m_untilGreenTimeRepeat <= 0f)
        {
            m_greenTime += Time.deltaTime * m_greenShaderTimeSpeed;
            if (m_greenTime >= 1f)
            {
                m_untilGreenTimeRepeat = 3f;
                m_greenTime = 0f;
            }

            Shader.SetGlobalFloat("GreenGlossTime", 1f - m_greenTime);
        }
        else
        {
            m_untilGreenTimeRepeat -= Time.deltaTime;
        }

        // The hue advances 0.03 per second and wraps at 1, so a full cycle takes about 33 seconds.
        m_slimeColorH = Mathf.Repeat(m_slimeColorH + Time.deltaTime * 0.03f, 1f);
        Shader.SetGlobalFloat("SlimeColorHue", m_slimeColorH);
    }
}
