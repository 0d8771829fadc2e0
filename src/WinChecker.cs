/*
 * Scores how closely the folded paper covers the goal shape. UpdateGoal keeps the goal line's
 * points and returns them ear-clipped into a mesh; it must run before CalculateWinPercentage,
 * which reads those points. The constructor keeps only the goal texture's size, which sets the
 * sampling grid. The score samples that grid over the box holding both shapes and gives the
 * percentage of points inside either shape that lie inside both.
 */
using UnityEngine;
using System.Collections.Generic;

public class WinChecker
{
    private int m_width;
    private int m_height;
    private Vector3[] m_goal;

    public WinChecker (RenderTexture goal, RenderTexture paper) {
        m_width = goal.width;
        m_height = goal.height;
    }

    private static float Cross (Vector3 a, Vector3 b, Vector3 c) {
        return (b.x - a.x) * (c.y - a.y) - (b.y - a.y) * (c.x - a.x);
    }

    // Ear clipping; the sign of the area makes either winding work.
    public Mesh UpdateGoal (LineRenderer line, LevelData data) {
        var p = m_goal = new Vector3[line.positionCount];
        line.GetPositions(p);
        float area = 0;
        var left = new List<int>();
        for (int i = 0; i < p.Length; i++) {
            // The shoelace sum gives twice the signed area, positive for counter-clockwise points.
            // Scaling each turn by it makes convex corners positive in either winding.
            area += Cross(Vector3.zero, p[i], p[(i + 1) % p.Length]);
            left.Add(i);
        }
        var tris = new List<int>();
        bool found = true;
        // Stops when fewer than three points remain or a whole pass finds no ear; points still
        // left then get no triangles.
        while (left.Count > 2 && found) {
            found = false;
            for (int k = 0; k < left.Count && !found; k++) {
                int a = left[(k + left.Count - 1) % left.Count], b = left[k], c = left[(k + 1) % left.Count];
                float turn = Cross(p[a], p[b], p[c]) * area;
                if (turn < 0) {
                    continue;
                }
                foreach (int j in left) {
                    // A convex corner is an ear only if no other remaining point lies inside or on
                    // its triangle; a straight corner skips this test.
                    if (turn > 0 && j != a && j != b && j != c && Cross(p[a], p[b], p[j]) * area >= 0 && Cross(p[b], p[c], p[j]) * area >= 0 && Cross(p[c], p[a], p[j]) * area >= 0) {
                        turn = -1;
                    }
                }
                if (turn >= 0) {
                    // A straight corner, where turn is 0, is dropped without adding a flat
                    // triangle.
                    if (turn > 0) {
                        tris.AddRange(new[] { a, b, c });
                    }
                    left.RemoveAt(k);
                    found = true;
                }
            }
        }
        var mesh = new Mesh();
        mesh.vertices = p;
        mesh.triangles = tris.ToArray();
        return mesh;
    }

    public float CalculateWinPercentage (Paper paper) {
        var gc = GameController.Instance;
        var tris = paper.GetTriangles();
        var lo = new Vector3[tris.Count];
        var hi = new Vector3[tris.Count];
        var box = new Bounds((Vector2)m_goal[0], Vector3.zero);
        foreach (var v in m_goal) {
            box.Encapsulate((Vector2)v);
        }
        for (int i = 0; i < tris.Count; i++) {
            var b = new Bounds((Vector2)tris[i][0], Vector3.zero);
            b.Encapsulate((Vector2)tris[i][1]);
            b.Encapsulate((Vector2)tris[i][2]);
            box.Encapsulate(b);
            lo[i] = b.min;
            hi[i] = b.max;
        }
        Vector3 min = box.min;
        Vector3 size = box.size;
        var row = new List<int>();
        int both = 0, any = 0;
        for (int y = 0; y < m_height; y++) {
            // Rows sit 0.35 of a cell up, columns at the centres: then no sample lies on an
            // edge along an axis or a diagonal of the box or of its halves, where goal and paper
            // could be told apart by rounding alone.
            float py = min.y + (y + 0.35f) * size.y / m_height;
            row.Clear();
            for (int i = 0; i < tris.Count; i++) {
                // Only triangles whose vertical span contains this row are tested in it.
                if (lo[i].y <= py && py <= hi[i].y) {
                    row.Add(i);
                }
            }
            for (int x = 0; x < m_width; x++) {
                var point = new Vector3(min.x + (x + 0.5f) * size.x / m_width, py);
                bool inPaper = false;
                for (int k = 0; k < row.Count && !inPaper; k++) {
                    int i = row[k];
                    inPaper = lo[i].x <= point.x && point.x <= hi[i].x && gc.IsPointInPolygon(point, tris[i]);
                }
                // The goal is tested as one polygon, which may be concave, while the paper is
                // tested triangle by triangle.
                bool inGoal = gc.IsPointInPolygon(point, m_goal);
                if (inGoal && inPaper) {
                    both++;
                }
                if (inGoal || inPaper) {
                    any++;
                }
            }
        }
        // With 100 samples in paper alone, 200 in goal alone and 800 in both, the result is 100 *
        // 800 / 1100, about 72.7. With no sample in either shape, 0 is returned instead of
        // dividing by zero.
        return any == 0 ? 0 : 100f * both / any;
    }
}
