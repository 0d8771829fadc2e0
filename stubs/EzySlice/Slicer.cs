// Stands in for the EzySlice mesh slicer: cuts an object's mesh by a plane into two hulls.
using System.Collections.Generic;
using UnityEngine;

namespace EzySlice {
    public struct Plane {
        public Vector3 normal;
        float m_dist;

        public void Compute (Vector3 point, Vector3 normal) {
            this.normal = normal.normalized;
            m_dist = Vector3.Dot (this.normal, point);
        }

        public float Distance (Vector3 p) {
            return Vector3.Dot (normal, p) - m_dist;
        }
    }

    public struct TextureRegion {
        float m_x0, m_y0, m_x1, m_y1;

        public TextureRegion (float startX, float startY, float endX, float endY) {
            m_x0 = startX; m_y0 = startY; m_x1 = endX; m_y1 = endY;
        }

        public Vector2 Map (float u, float v) {
            return new Vector2 (m_x0 + (m_x1 - m_x0) * u, m_y0 + (m_y1 - m_y0) * v);
        }
    }

    class Part {
        public List<Vector3> v = new List<Vector3> ();
        public List<Vector2> uv = new List<Vector2> ();

        public void Add (Vector3 p, Vector2 t) {
            v.Add (p); uv.Add (t);
        }
    }

    public static class Slicer {
        public static SlicedHull Slice (GameObject obj, Plane pl, TextureRegion region, Material crossSectionMaterial) {
            MeshFilter mf = obj.GetComponent<MeshFilter> ();
            Mesh mesh = mf == null ? null : mf.sharedMesh;
            if (mesh == null) return null;
            Vector3[] v = mesh.vertices;
            Vector2[] uv = mesh.uv;
            // This stub reads all submeshes as one triangle list and builds hulls with a single
            // submesh, unlike EzySlice, which slices each submesh and keeps them separate.
            int[] t = mesh.triangles;
            float[] d = new float[v.Length];
            List<Vector3> cut = new List<Vector3> ();
            bool up = false, down = false;
            for (int i = 0; i < v.Length; i++) {
                d[i] = pl.Distance (v[i]);
                up |= d[i] > 0;
                down |= d[i] < 0;
                if (d[i] == 0) cut.Add (v[i]);
            }
            if (!up || !down) return null;

            SlicedHull h = new SlicedHull ();
            for (int i = 0; i < t.Length; i += 3) {
                Vector3[] p = new Vector3[3];
                Vector2[] q = new Vector2[3];
                float[] e = new float[3];
                bool pos = false, neg = false;
                for (int k = 0; k < 3; k++) {
                    int n = t[i + k];
                    p[k] = v[n];
                    q[k] = n < uv.Length ? uv[n] : Vector2.zero;
                    e[k] = d[n];
                    pos |= e[k] > 0;
                    neg |= e[k] < 0;
                }
                if (pos || !neg) Clip (h.m_upper, 1, p, q, e, cut);
                if (neg) Clip (h.m_lower, -1, p, q, e, null);
            }

            if (cut.Count > 2) {
                Vector3 c = Vector3.zero, n = pl.normal;
                foreach (Vector3 p in cut) c += p;
                c /= cut.Count;
                Vector3 ax = Vector3.Cross (n, Mathf.Abs (n.x) < 0.9f ? Vector3.right : Vector3.up).normalized;
                Vector3 ay = Vector3.Cross (n, ax);
                Vector3[] pts = cut.ToArray ();
                float[] ang = new float[pts.Length];
                float r = 1e-6f;
                for (int i = 0; i < pts.Length; i++) {
                    Vector3 o = pts[i] - c;
                    ang[i] = Mathf.Atan2 (Vector3.Dot (o, ay), Vector3.Dot (o, ax));
                    r = Mathf.Max (r, o.magnitude);
                }
                System.Array.Sort (ang, pts);
                h.m_cap.Add (c, region.Map (0.5f, 0.5f));
                foreach (Vector3 p in pts) {
                    Vector3 o = p - c;
                    if ((p - h.m_cap.v[h.m_cap.v.Count - 1]).sqrMagnitude > 1e-10f)
                        h.m_cap.Add (p, region.Map (0.5f + Vector3.Dot (o, ax) / (2 * r), 0.5f + Vector3.Dot (o, ay) / (2 * r)));
                }
            }
            return h;
        }

        // Keeps the part of triangle p on side s of the plane (a triangle or a quad, split in two).
        static void Clip (Part part, float s, Vector3[] p, Vector2[] q, float[] e, List<Vector3> cut) {
            int start = part.v.Count;
            for (int i = 0; i < 3; i++) {
                int j = (i + 1) % 3;
                if (s * e[i] >= 0) part.Add (p[i], q[i]);
                if (e[i] * e[j] < 0) {
                    float k = e[i] / (e[i] - e[j]);
                    part.Add (Vector3.Lerp (p[i], p[j], k), Vector2.Lerp (q[i], q[j], k));
                    if (cut != null) cut.Add (part.v[part.v.Count - 1]);
                }
            }
            if (part.v.Count - start == 4) {
                part.Add (part.v[start], part.uv[start]);
                part.Add (part.v[start + 2], part.uv[start + 2]);
            }
        }
    }

    public class SlicedHull {
        internal Part m_upper = new Part (), m_lower = new Part (), m_cap = new Part ();

        public GameObject CreateUpperHull (GameObject original, Material crossSectionMaterial) {
            return Create (m_upper, original, crossSectionMaterial, true);
        }

        public GameObject CreateLowerHull (GameObject original, Material crossSectionMaterial) {
            return Create (m_lower, original, crossSectionMaterial, false);
        }

        GameObject Create (Part part, GameObject original, Material mat, bool upper) {
            if (part.v.Count == 0) return null;
            List<Vector3> v = new List<Vector3> (part.v);
            List<Vector2> uv = new List<Vector2> (part.uv);
            List<int> t = new List<int> ();
            for (int i = 0; i < v.Count; i++) t.Add (i);
            int n = m_cap.v.Count - 1, c = v.Count;
            if (mat != null && n > 2) {
                v.AddRange (m_cap.v);
                uv.AddRange (m_cap.uv);
                // The cap faces the other hull: against the normal on the upper one.
                for (int i = 1; i <= n; i++) {
                    int a = c + i, b = c + i % n + 1;
                    t.Add (c); t.Add (upper ? b : a); t.Add (upper ? a : b);
                }
            }
            Mesh mesh = new Mesh ();
            mesh.vertices = v.ToArray ();
            mesh.uv = uv.ToArray ();
            mesh.triangles = t.ToArray ();
            mesh.RecalculateBounds ();
            mesh.RecalculateNormals ();
            GameObject go = new GameObject (original.name + (upper ? "_upper" : "_lower"));
            go.AddComponent<MeshFilter> ().mesh = mesh;
            MeshRenderer r = original.GetComponent<MeshRenderer> ();
            // The cap is drawn with the original's one shared material, and crossSectionMaterial
            // only decides whether a cap is built. EzySlice instead gives the hull the original's
            // materials, with crossSectionMaterial added for the cross-section.
            go.AddComponent<MeshRenderer> ().sharedMaterial = r == null ? null : r.sharedMaterial;
            Transform tr = go.transform, o = original.transform;
            tr.SetParent (o.parent, false);
            tr.localPosition = o.localPosition;
            tr.localRotation = o.localRotation;
            tr.localScale = o.localScale;
            return go;
        }
    }
}
