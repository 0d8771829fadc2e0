/*
 * Extension overloads that let a GameObject be cut by a plane. Overloads without a texture region
 * pass (0, 0, 1, 1). Those given a world-space point and direction convert them into the object's
 * local space and build the plane from them, and every Slice call ends in Slicer.Slice.
 * SliceInstantiate goes further, turning the resulting hull into upper and lower GameObjects and
 * returning whichever of them exist.
 */
using UnityEngine;

namespace EzySlice {
    public static class SlicerExtensions {

        public static SlicedHull Slice (this GameObject obj, Plane pl, Material crossSectionMaterial = null) {
            return obj.Slice (pl, new TextureRegion (0f, 0f, 1f, 1f), crossSectionMaterial);
        }

        public static SlicedHull Slice (this GameObject obj, Vector3 position, Vector3 direction, Material crossSectionMaterial = null) {
            return obj.Slice (position, direction, new TextureRegion (0f, 0f, 1f, 1f), crossSectionMaterial);
        }

        public static SlicedHull Slice (this GameObject obj, Vector3 position, Vector3 direction, TextureRegion textureRegion, Material crossSectionMaterial = null) {
            Plane pl = new Plane ();

            // The direction goes through rotation only and the point through the full transform,
            // which gives the plane in the object's local coordinates.
            Vector3 dir = obj.transform.InverseTransformDirection (direction);
            Vector3 localSpace = obj.transform.InverseTransformPoint (position);

            pl.Compute (localSpace, dir);

            return obj.Slice (pl, textureRegion, crossSectionMaterial);
        }

        public static SlicedHull Slice (this GameObject obj, Plane pl, TextureRegion textureRegion, Material crossSectionMaterial = null) {
            return Slicer.Slice (obj, pl, textureRegion, crossSectionMaterial);
        }

        //
        // SLICE BUT WITH INSTANTIATE (preferred)
        //

        public static GameObject[] SliceInstantiate (this GameObject obj, Plane pl) {
            return obj.SliceInstantiate (pl, new TextureRegion (0f, 0f, 1f, 1f), (Material) null);
        }

        public static GameObject[] SliceInstantiate (this GameObject obj, Vector3 position, Vector3 direction) {
            // The cast makes the null bind to the overload that takes a Material.
            return obj.SliceInstantiate (position, direction, (Material) null);
        }

        public static GameObject[] SliceInstantiate (this GameObject obj, Vector3 position, Vector3 direction, Material crossSectionMat) {
            return obj.SliceInstantiate (position, direction, new TextureRegion (0f, 0f, 1f, 1f), crossSectionMat);
        }

        public static GameObject[] SliceInstantiate (this GameObject obj, Vector3 position, Vector3 direction, TextureRegion cuttingRegion, Material crossSectionMaterial = null) {
            Plane pl = new Plane ();

            Vector3 dir      = obj.transform.InverseTransformDirection(direction);
            Vector3 localSpace = obj.transform.InverseTransformPoint(position);

            pl.Compute (localSpace, dir);

            return obj.SliceInstantiate (pl, cuttingRegion, crossSectionMaterial);
        }

        public static GameObject[] SliceInstantiate (this GameObject obj, 
                                          Plane pl,
                                          TextureRegion cuttingRegion,
                                          Material crossSectionMaterial = null) {
            // Slicing happens once, and both hull objects are built from this single result.
            SlicedHull hull = obj.Slice (pl, cuttingRegion, crossSectionMaterial);

            //safe check.
            if (hull == null) {
                // When Slicer.Slice returns no hull, callers receive null rather than an empty
                // array.
                return null;
            }

            //generate the upper and lower hull
            GameObject a = hull.CreateUpperHull (obj, crossSectionMaterial);
            GameObject b = hull.CreateLowerHull (obj, crossSectionMaterial);

            //both our hulls exist
            if (a != null && b != null) {
                return new GameObject[] { a, b };
            }

            //one of 'em doesn't exist :/
            if (a != null) {
                return new GameObject[] { a };
            }

            //other doesn't exist :/
            if (b != null) {
                return new GameObject[] { b };
            }

            //both don't exist :/
            return null;
        }

    }
}
