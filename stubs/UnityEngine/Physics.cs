// Stand-in for the engine's physics queries (UnityEngine.Physics, Collider, MeshCollider): each collider is treated as the world box around its shape.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        // The shape's box in the collider's own (transform-local) space.
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        internal Bounds BoundsAt(Vector3 position, Quaternion rotation) =>
            Mesh.TransformBounds(LocalBounds, Matrix4x4.TRS(position, rotation, transform.lossyScale));

        public Bounds bounds => BoundsAt(transform.position, transform.rotation);

        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Kept but never read here, so a mesh collider acts as its mesh's box whether convex or
        /// not; Unity tests against the mesh shape itself.
        /// </summary>
        public bool convex;

        internal override Bounds LocalBounds => sharedMesh != null ? sharedMesh.bounds : base.LocalBounds;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        static bool Live(Collider c) => c != null && c.enabled && c.gameObject.activeInHierarchy;

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = DefaultRaycastLayers)
        {
            int count = 0;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (count >= results.Length) break;
                if (!Live(c) || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // A collider counts once its world box comes within radius of the centre, so a
                // rotated or rounded shape can count here where Unity's shape test would not.
                if (c.bounds.SqrDistance(position) <= radius * radius) results[count++] = c;
            }
            return count;
        }

        // The shortest move of colliderA, posed at (positionA, rotationA), that separates it from colliderB: along one world axis.
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA,
            Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero;
            distance = 0f;
            if (!Live(colliderA) || !Live(colliderB)) return false;
            Bounds a = colliderA.BoundsAt(positionA, rotationA), b = colliderB.BoundsAt(positionB, rotationB);
            float best = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float pushUp = b.max[axis] - a.min[axis], pushDown = a.max[axis] - b.min[axis];
                if (pushUp <= 0f || pushDown <= 0f) return false;
                float depth = Math.Min(pushUp, pushDown);
                if (depth < best)
                {
                    best = depth;
                    direction = Vector3.zero;
                    direction[axis] = pushUp < pushDown ? 1f : -1f;
                }
            }
            distance = best;
            return true;
        }
    }
}
