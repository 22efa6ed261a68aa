/*
 * Components CollisionSystem writes onto Entity when the player first overlaps; Hit counts
 * overlaps.
 */
using System.Collections.Generic;

namespace AndResistanceWasFutile.Components
{
    public class TriggerComponent : IComponent
    {
        public List<IComponent> Component;

        public Entity Entity;

        public int Hit = 0;

        public bool Clone;
    }
}
