// Stand-in for the Volatile physics library's world, in Fix: it holds bodies (kept and tested in the order they
// were added, so that results are deterministic) and answers ray, circle-cast, circle and point queries. It runs
// no dynamics. Partial: the simulation's own additions (bodies by entity, swept moves with its collision filters,
// results in its RaycastResult types, 3D picking) are declared with the simulation, in src/Ares/VoltEntityPhysics.cs.
using System.Collections.Generic;
using FixedPointy;

namespace Volatile
{
    public partial class VoltWorld
    {
        readonly List<VoltBody> bodies = new List<VoltBody>();
        readonly VoltBuffer<VoltBody> queryBuffer = new VoltBuffer<VoltBody>();

        public Fix Damping { get; set; }
        public int HistoryLength { get; private set; }

        public VoltWorld(int historyLength = 0, Fix damping = default(Fix))
        {
            HistoryLength = historyLength;
            Damping = damping;
        }

        public IEnumerable<VoltBody> Bodies { get { return bodies; } }

        public VoltCircle CreateCircleWorldSpace(FixVec2 origin, Fix radius, Fix density, Fix friction, Fix restitution)
        {
            return new VoltCircle(origin, radius, density, friction, restitution);
        }

        public VoltPolygon CreatePolygonWorldSpace(FixVec2[] vertices, Fix density, Fix friction, Fix restitution)
        {
            return new VoltPolygon(vertices, density, friction, restitution);
        }

        public VoltBody CreateStaticBody(FixVec2 position, Fix radians, params VoltShape[] shapes)
        {
            return AddBody(new VoltBody(this, true, position, radians, shapes));
        }

        public VoltBody CreateDynamicBody(FixVec2 position, Fix radians, params VoltShape[] shapes)
        {
            return AddBody(new VoltBody(this, false, position, radians, shapes));
        }

        VoltBody AddBody(VoltBody body)
        {
            bodies.Add(body);
            OnBodyAdded(body);
            return body;
        }

        public void RemoveBody(VoltBody body)
        {
            if (body == null || !bodies.Remove(body))
                return;
            OnBodyRemoved(body);
            body.World = null;
        }

        public void Clear()
        {
            foreach (VoltBody body in bodies)
                body.World = null;
            bodies.Clear();
            OnCleared();
        }

        partial void OnBodyAdded(VoltBody body);
        partial void OnBodyRemoved(VoltBody body);
        partial void OnCleared();

        public VoltBuffer<VoltBody> QueryCircle(FixVec2 origin, Fix radius, VoltBodyFilter filter = null, int ticksBehind = 0)
        {
            queryBuffer.Clear();
            foreach (VoltBody body in bodies)
            {
                if ((filter == null || filter(body)) && body.QueryCircle(origin, radius))
                    queryBuffer.Add(body);
            }
            return queryBuffer;
        }

        public VoltBuffer<VoltBody> QueryPoint(FixVec2 point, VoltBodyFilter filter = null, int ticksBehind = 0)
        {
            queryBuffer.Clear();
            foreach (VoltBody body in bodies)
            {
                if ((filter == null || filter(body)) && body.QueryPoint(point))
                    queryBuffer.Add(body);
            }
            return queryBuffer;
        }

        public bool RayCast(ref VoltRayCast ray, ref VoltRayResult result, VoltBodyFilter filter = null, int ticksBehind = 0)
        {
            return CircleCast(ref ray, Fix.Zero, ref result, filter, ticksBehind);
        }

        /// <summary>The nearest body a circle swept along the ray meets, written to result.</summary>
        public bool CircleCast(ref VoltRayCast ray, Fix radius, ref VoltRayResult result, VoltBodyFilter filter = null, int ticksBehind = 0)
        {
            foreach (VoltBody body in bodies)
            {
                if (filter == null || filter(body))
                    body.CircleCast(ref ray, radius, ref result);
            }
            return result.IsValid;
        }
    }
}
