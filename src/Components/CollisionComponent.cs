/*
 * Flag CollisionSystem sets when the entity overlaps a block-tagged entity.
 */
namespace AndResistanceWasFutile.Components
{
    public class CollisionComponent : IComponent
    {
        public bool Hit;
    }
}
