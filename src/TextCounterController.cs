/*
 * Counts a UI Text from one integer to another over 0.5 s, truncating toward zero and ending
 * exactly on the target. m_t starts at 1, so the counter stays idle until Animate.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextCounterController : MonoBehaviour {

    private int m_from;
    private int m_to;
    private float m_t = 1;

    public void Animate (int from, int to) {
        m_from = from;
        m_to = to;
        m_t = 0;
        GetComponent<Text>().text = "" + from;
    }

    private void Update () {
        if (m_t >= 1) {
            return;
        }
        m_t = Mathf.Min(1, m_t + Time.deltaTime / 0.5f);
        GetComponent<Text>().text = "" + (m_from + (int)((m_to - m_from) * m_t));
    }
}
