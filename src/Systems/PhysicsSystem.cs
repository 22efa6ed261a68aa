/*
 * Applies gravity and friction on every tenth world frame. Each registered entity's DY grows by
 * 0.2 while below 2, and its DX halves.
 */
using System.Collections.Generic;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;

namespace AndResistanceWasFutile.Systems
{
    public class PhysicsSystem : ISystem
    {
        private List<Entity> _entities;
        private World _world;

        public PhysicsSystem(World world)
        {
            _world = world;
        }
        public void Update()
        {
            if (_world.CurrentFrame%10==0)
            {
                foreach (Entity entity in _entities)
                {
                    // From DY 1.9 one step gives 2.1 and growth stops, so DY settles between 2 and
                    // 2.2. A DX of 1 falls to 0.0625 after four passes.
                    entity.GetComponent<VelocityComponent>().DY += entity.GetComponent<VelocityComponent>().DY < 2 ? .2f : 0;
                    entity.GetComponent<VelocityComponent>().DX *= .5f;
                }
            }
        }

        public void RegisterEntity(Entity e, params IComponent[] c)
        {
            if (_entities == null)
                _entities = new List<Entity> { e };
            else if (!_entities.Contains(e))
                _entities.Add(e);

            foreach (IComponent comp in c)
                ComponentManager.RegisterComponent(comp, e);
            ComponentManager.RegisterComponent(new VelocityComponent(), e);
        }
    }
}
