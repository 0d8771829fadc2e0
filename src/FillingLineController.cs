/*
 * Animates a line being drawn along the points of the source renderer. Animate copies those
 * points, closing a looped source back to its start, and Update reveals them over 0.5 s by sliding
 * the tip along the current segment. When done, Update restores looping if the source had it and
 * raises onFilled once.
 */
using UnityEngine;
using UnityEngine.Events;

public class FillingLineController : MonoBehaviour {

    public LineRenderer source;
    public UnityEvent onFilled = new UnityEvent();

    private LineRenderer m_line;
    private Vector3[] m_points;
    private float m_t;

    public void Animate () {
        gameObject.SetActive(true);
        m_line = GetComponent<LineRenderer>();
        m_line.loop = false;
        int n = source.positionCount;
        // A looped source is drawn back to its first point.
        m_points = new Vector3[source.loop ? n + 1 : n];
        for (int i = 0; i < m_points.Length; i++) {
            m_points[i] = source.GetPosition(i % n);
        }
        m_t = 0;
    }

    private void Update () {
        if (m_points == null) {
            return;
        }
        m_t = Mathf.Min(1, m_t + Time.deltaTime / 0.5f);
        float f = m_t * (m_points.Length - 1);
        int i = (int)f;
        int last = Mathf.Min(i + 1, m_points.Length - 1);
        m_line.positionCount = last + 1;
        for (int j = 0; j < last; j++) {
            m_line.SetPosition(j, m_points[j]);
        }
        m_line.SetPosition(last, Vector3.Lerp(m_points[i], m_points[last], f - i));
        if (m_t < 1) {
            return;
        }
        if (source.loop) {
            // Drops the duplicated closing point so the loop flag draws that edge itself: 4 source
            // points are animated as 5, and 4 remain.
            m_line.positionCount = last;
            m_line.loop = true;
        }
        m_points = null;
        onFilled.Invoke();
    }
}
