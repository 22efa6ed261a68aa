/*
 * Velocity pair; CollisionSystem copies a block's DY onto entities overlapping it.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class VelocityComponent : IComponent
    {
        public float DX;
        public float DY;
    }
}
