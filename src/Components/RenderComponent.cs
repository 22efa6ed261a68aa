/*
 * Pairs a vertex with a layer id; AnimationSystem rewrites the vertex.
 */
using Render;

namespace AndResistanceWasFutile.Components
{
    public class RenderComponent : IComponent
    {
        public Vertex RenderInfo;

        public int LayerId;
    }
}
