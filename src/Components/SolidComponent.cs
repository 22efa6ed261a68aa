/*
 * Empty marker; CollisionSystem.RegisterEntity adds one to each entity it registers.
 */
using System;

namespace AndResistanceWasFutile.Components
{
    [Serializable]
    public class SolidComponent : IComponent
    {
    }
}
