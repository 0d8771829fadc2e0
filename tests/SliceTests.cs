/*
 * Slices a 2×2 square mesh with EzySlice at x = 0.5 and checks both hulls by area and by side. It
 * then checks that a plane missing the mesh gives null.
 */
using EzySlice;
using UnityEngine;
using Xunit;

public class SliceTests
{
    [Fact]
    public void APlaneCutsASquareIntoTwoSidesAndAMissGivesNull () {
        var square = new GameObject("square");
        square.AddComponent<MeshFilter>().mesh = new Mesh {
            vertices = new[] { new Vector3(-1, -1), new Vector3(1, -1), new Vector3(1, 1), new Vector3(-1, 1) },
            triangles = new[] { 0, 2, 1, 0, 3, 2 }
        };
        GameObject[] hulls = square.SliceInstantiate(new Vector3(0.5f, 0), Vector3.right);
        Assert.Equal(2, hulls.Length);
        for (int h = 0; h < 2; h++) {
            Mesh m = hulls[h].GetComponent<MeshFilter>().mesh;
            Vector3[] v = m.vertices;
            int[] t = m.triangles;
            float area = 0;
            for (int i = 0; i < t.Length; i += 3) {
                // Each triangle's area is half the magnitude of its edge cross product, and the
                // sum gives the hull's covered area.
                area += Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]).magnitude / 2;
            }
            // Upper side (x > 0.5) holds 1 of the square's 4 units, the lower side 3.
            Assert.Equal(h == 0 ? 1f : 3f, area, 3);
            // Every vertex must lie on its hull's side of x = 0.5, with 1e-4 slack for vertices on
            // the cut.
            Assert.All(v, p => Assert.True((p.x - 0.5f) * (h == 0 ? 1 : -1) > -1e-4f));
        }
        // x = 5 lies outside the square's -1 to 1 range, so nothing is cut.
        Assert.Null(square.SliceInstantiate(new Vector3(5, 0), Vector3.right));
    }
}
