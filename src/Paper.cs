/*
 * Models the sheet as a list of mesh pieces that a drag folds. While a press that began on the
 * paper is held, Update rebuilds a preview fold each frame; on release the preview is kept, the
 * old list is pushed onto the history and GameController is told. Fold slices every piece on the
 * perpendicular bisector of grab point and finger and turns the grab-side parts over it.
 * RevertFold pops the history and destroys pieces the restored list does not share.
 */
using UnityEngine;
using System.Collections.Generic;
using EzySlice;

public class Paper : MonoBehaviour
{
    private List<GameObject> m_pieces = new List<GameObject>();
    /// <summary>
    /// The fold being dragged, or null. It can share pieces with m_pieces, because a far-side piece
    /// the fold line misses is reused as it is.
    /// </summary>
    private List<GameObject> m_preview;
    /// <summary>
    /// Earlier piece lists, newest on top; their pieces stay alive but inactive so RevertFold can
    /// show them again.
    /// </summary>
    private Stack<List<GameObject>> m_history = new Stack<List<GameObject>>();
    private bool m_locked;
    private bool m_held;
    private Vector2 m_grab;

    private List<GameObject> Visible { get { return m_preview ?? m_pieces; } }

    private void Awake () {
        var mesh = new Mesh();
        mesh.vertices = new[] { new Vector3(-1.5f, -1.5f), new Vector3(-1.5f, 1.5f), new Vector3(1.5f, 1.5f), new Vector3(1.5f, -1.5f) };
        mesh.uv = new[] { Vector2.zero, Vector2.up, Vector2.one, Vector2.right };
        mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        var piece = new GameObject("Piece");
        piece.transform.parent = transform;
        piece.AddComponent<MeshFilter>().sharedMesh = mesh;
        piece.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Paper"));
        m_pieces.Add(piece);
    }

    private void Update () {
        if (m_locked || !GameController.Instance.playing) {
            return;
        }
        Vector2 finger = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        if (Input.GetMouseButtonDown(0)) {
            m_grab = finger;
            // Only a press that lands on the paper starts a fold; a press outside makes the whole
            // drag ignored.
            m_held = IsPointInsidePaper(finger);
        }
        if (!m_held) {
            return;
        }
        if (Input.GetMouseButton(0)) {
            ClearPreview();
            // Moves of 0.05 units or less give no preview. A tap, or a drag brought back to its
            // start, releases with nothing kept and no fold counted.
            if ((finger - m_grab).magnitude > 0.05f) {
                m_preview = Fold(m_grab, finger);
            }
        }
        if (Input.GetMouseButtonUp(0)) {
            m_held = false;
            if (m_preview != null) {
                Keep(m_preview);
                GameController.Instance.FoldComplete();
            }
        }
    }

    // Cuts every piece on the bisector of a-b and turns the parts on a's side over it, on top.
    private List<GameObject> Fold (Vector2 a, Vector2 b) {
        // n points from finger to grab point, and the fold line runs through their midpoint across
        // n. Grab (1, 0) and finger (0, 0) give n = (1, 0) and mid (0.5, 0), so parts with x above
        // 0.5 turn over.
        Vector3 n = (a - b).normalized;
        Vector3 mid = (a + b) / 2;
        foreach (var p in m_pieces) {
            mid.z = Mathf.Min(mid.z, p.transform.position.z);
        }
        // Turning over a line at z0 maps z to 2 * z0 - z: the turned layers land above the top, reversed.
        mid.z -= 0.005f;
        var result = new List<GameObject>();
        foreach (var p in m_pieces) {
            var parts = p.SliceInstantiate(mid, n);
            if (parts == null) {
                // A piece the plane misses stays whole. On the grab side it is copied, so the
                // original stays unchanged for history; on the far side it is reused.
                parts = new[] { OnGrabSide(p, mid, n) ? Instantiate(p, p.transform.parent) : p };
            }
            foreach (var part in parts) {
                if (part != p && OnGrabSide(part, mid, n)) {
                    part.transform.RotateAround(mid, new Vector3(-n.y, n.x, 0), 180);
                }
                result.Add(part);
            }
        }
        // Old pieces are hidden before the result is shown, so a reused piece, which is in both
        // lists, ends up visible.
        foreach (var p in m_pieces) {
            p.SetActive(false);
        }
        foreach (var p in result) {
            p.SetActive(true);
        }
        return result;
    }

    private bool OnGrabSide (GameObject piece, Vector3 mid, Vector3 n) {
        float side = 0;
        foreach (var v in piece.GetComponent<MeshFilter>().sharedMesh.vertices) {
            // The sum of signed vertex distances decides; a sum of zero or less counts as the
            // finger's side.
            side += Vector3.Dot(piece.transform.TransformPoint(v) - mid, n);
        }
        return side > 0;
    }

    private void Keep (List<GameObject> next) {
        m_history.Push(m_pieces);
        m_pieces = next;
        m_preview = null;
    }

    private void Drop (List<GameObject> gone, List<GameObject> back) {
        foreach (var p in gone) {
            if (!back.Contains(p)) {
                Destroy(p);
            }
        }
        foreach (var p in back) {
            p.SetActive(true);
        }
    }

    private void ClearPreview () {
        if (m_preview != null) {
            Drop(m_preview, m_pieces);
        }
        m_preview = null;
    }

    /// <summary>
    /// Undoes the newest kept fold; with an empty history, Pop throws InvalidOperationException.
    /// </summary>
    public void RevertFold () {
        var gone = m_pieces;
        m_pieces = m_history.Pop();
        Drop(gone, m_pieces);
    }

    /// <summary>
    /// Replaces the last kept fold with one that uses pinPosition as the grab point and
    /// goalPosition as the finger. Unlike a release, it does not call FoldComplete.
    /// </summary>
    public void FinishFold (Vector3 goalPosition, Vector3 pinPosition) {
        RevertFold();
        Keep(Fold(pinPosition, goalPosition));
    }

    public void Lock () {
        m_locked = true;
    }

    public void OnBossFinished () {
        Lock();
    }

    public void SetSkin (Material skin) {
        for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).GetComponent<Renderer>().material = skin;
        }
    }

    private void SetShaderFloat (string name, float value) {
        for (int i = 0; i < transform.childCount; i++) {
            transform.GetChild(i).GetComponent<Renderer>().material.SetFloat(name, value);
        }
    }

    public void Die (bool locked = false) {
        SetShaderFloat(locked ? "_Locked" : "_Dead", 1);
    }

    public void ResetShaders () {
        SetShaderFloat("_Dead", 0);
        SetShaderFloat("_Locked", 0);
    }

    /// <summary>
    /// World-space triangles, taken from the preview while one exists, so hit tests and scoring
    /// follow what is shown.
    /// </summary>
    public List<Vector3[]> GetTriangles () {
        var result = new List<Vector3[]>();
        foreach (var p in Visible) {
            var t = p.transform;
            var mesh = p.GetComponent<MeshFilter>().sharedMesh;
            var v = mesh.vertices;
            var tri = mesh.triangles;
            // Grown by a hair around their centre: a point on an edge two triangles share (the
            // sheet's diagonal, a crease) would otherwise fall outside both by rounding.
            for (int i = 0; i < tri.Length; i += 3) {
                var corners = new[] { t.TransformPoint(v[tri[i]]), t.TransformPoint(v[tri[i + 1]]), t.TransformPoint(v[tri[i + 2]]) };
                var centre = (corners[0] + corners[1] + corners[2]) / 3;
                for (int k = 0; k < 3; k++) {
                    corners[k] += (corners[k] - centre).normalized * 0.0001f;
                }
                result.Add(corners);
            }
        }
        return result;
    }

    public bool IsPointInsidePaper (Vector2 point) {
        foreach (var t in GetTriangles()) {
            if (GameController.Instance.IsPointInPolygon(point, t)) {
                return true;
            }
        }
        return false;
    }

    public Bounds GetBounds () {
        var bounds = m_pieces[0].GetComponent<Renderer>().bounds;
        foreach (var p in m_pieces) {
            bounds.Encapsulate(p.GetComponent<Renderer>().bounds);
        }
        return bounds;
    }
}
