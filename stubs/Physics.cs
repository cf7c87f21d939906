// Stand-in for the Unity engine's physics (UnityEngine): axis-aligned box colliders, ray casts and a rigidbody that
// falls and comes to rest on a collider beneath. No other collision.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    // A box of this size around its transform's position, aligned with the world's axes.
    public class Collider : Component
    {
        public Vector3 size = Vector3.one;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public Collider collider;
    }

    /// <summary>
    /// Unity's Rigidbody collides with colliders in every direction and has mass, drag and a
    /// useGravity switch; this stub has none of these, pulls down at a fixed 9.81 and stops only a
    /// fall, onto a collider below, passing through everything else.
    /// </summary>
    public class Rigidbody : Component
    {
        public Vector3 velocity;
        Vector3 force;

        public void AddForce(Vector3 force) => this.force += force;

        internal void Step()
        {
            float dt = Time.fixedDeltaTime;
            velocity += (force + Vector3.down * 9.81f) * dt;
            force = Vector3.zero;
            Vector3 from = transform.position, to = from + velocity * dt;
            var above = new Vector3(to.x, from.y + 0.5f, to.z);
            if (velocity.y <= 0 && Physics.Cast(above, Vector3.down, above.y - to.y, -1, transform.root, out var hit))
            {
                to.y = hit.point.y;
                velocity.y = 0;
            }
            transform.position = to;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Unity also offers overloads where maxDistance and layerMask are optional; here both must
        /// be given.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) =>
            Raycast(origin, direction, out _, maxDistance, layerMask);

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Cast(origin, direction, maxDistance, layerMask, null, out hitInfo);

        // The nearest active collider on the mask's layers, outside the tree "ignore"; one that holds the origin is passed over.
        internal static bool Cast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, Transform ignore, out RaycastHit hit)
        {
            direction.Normalize();
            hit = default;
            float best = maxDistance;
            var colliders = Scene.active.objects
                .Where(o => o.activeInHierarchy && (layerMask & 1 << o.layer) != 0 && o.transform.root != ignore)
                .SelectMany(o => o.components.OfType<Collider>());
            foreach (var collider in colliders)
            {
                Vector3 low = collider.transform.position - collider.size / 2, high = low + collider.size;
                float near = float.NegativeInfinity, far = float.PositiveInfinity;
                int axis = 0;
                for (int i = 0; i < 3; i++)
                {
                    if (direction[i] == 0)
                    {
                        if (origin[i] < low[i] || origin[i] > high[i])
                            far = float.NegativeInfinity;
                        continue;
                    }
                    float t1 = (low[i] - origin[i]) / direction[i], t2 = (high[i] - origin[i]) / direction[i];
                    if (Math.Min(t1, t2) > near)
                    {
                        near = Math.Min(t1, t2);
                        axis = i;
                    }
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (near < 0 || near > far || near > best)
                    continue;
                best = near;
                var normal = new Vector3(axis == 0 ? 1 : 0, axis == 1 ? 1 : 0, axis == 2 ? 1 : 0) * -Math.Sign(direction[axis]);
                hit = new RaycastHit { point = origin + direction * near, normal = normal, collider = collider };
            }
            return hit.collider != null;
        }
    }
}
