/*
 * Each update runs two overlap checks on render vertex positions and sizes. First, each trigger
 * entity is tested against the entity named player; on the first overlap its listed components are
 * written onto the trigger's target, cloned or shared depending on Clone. Then, every fifth world
 * frame, each CollisionComponent entity is tested against block-tagged entities, taking the
 * block's vertical velocity and setting Hit. RegisterEntity adds a SolidComponent and a
 * CollisionComponent after the passed components.
 */
using System;
using System.Collections.Generic;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;

namespace AndResistanceWasFutile.Systems
{
    public class CollisionSystem : ISystem
    {
        private List<Entity> _entities;
        private World _world;

        public CollisionSystem(World world)
        {
            _world = world;
        }


        public void Update()
        {
            // Throws if no entity is registered under the name player.
            Entity player = TagManager.GetEntityByName("player");
            foreach (Entity e in ComponentManager.GetEntities<TriggerComponent>())
            {

                // The horizontal range is centred on the trigger's X, from X - Size.X to X +
                // Size.X exclusive, while the vertical one runs from Y to Y + Size.Y; e.g. trigger
                // X 100, width 20 accepts player X strictly between 80 and 120.
                if(player.GetComponent<RenderComponent>().RenderInfo.Position.X <= e.GetComponent<RenderComponent>().RenderInfo.Position.X - e.GetComponent<RenderComponent>().RenderInfo.Size.X) continue;
                if(player.GetComponent<RenderComponent>().RenderInfo.Position.X >= e.GetComponent<RenderComponent>().RenderInfo.Position.X + e.GetComponent<RenderComponent>().RenderInfo.Size.X)continue;
                if(player.GetComponent<RenderComponent>().RenderInfo.Position.Y <= e.GetComponent<RenderComponent>().RenderInfo.Position.Y)continue;
                if(player.GetComponent<RenderComponent>().RenderInfo.Position.Y >= e.GetComponent<RenderComponent>().RenderInfo.Position.Y + e.GetComponent<RenderComponent>().RenderInfo.Size.Y)continue;
                else
                {
                    // Hit counts every overlapping update, but only Hit 1 applies components;
                    // nothing here resets it, so a trigger fires once.
                    e.GetComponent<TriggerComponent>().Hit++;
                    if (e.GetComponent<TriggerComponent>().Hit <= 1)
                    {
                       
                        foreach (IComponent c in e.GetComponent<TriggerComponent>().Component)
                        {
                            // With Clone set the target gets the result of DeepClone; otherwise it
                            // shares the same instances held by the trigger.
                            if (e.GetComponent<TriggerComponent>().Clone)
                            {
                                // SetComponent replaces the target's component of that type and
                                // indexes it, so systems that look up the type start seeing the
                                // target; throws if the target was never registered.
                                ComponentManager.SetComponent
                                    (e.GetComponent<TriggerComponent>().Entity, c.DeepClone());
                            }
                            else
                            {
                                ComponentManager.SetComponent(e.GetComponent<TriggerComponent>().Entity, c);
                            }
                        }
                    }
                }  
                }
            // Block checks run only on frame counts divisible by 5, so four updates pass between
            // checks.
            if (_world.CurrentFrame%5 == 0)
            {
                foreach (Entity x in ComponentManager.GetEntities<CollisionComponent>())
                {
                    foreach (Entity block in TagManager.GetEntitiesByTag("block"))
                    {
                        // Same overlap ranges as the trigger test, measured against the block's
                        // vertex.
                        if(x.GetComponent<RenderComponent>().RenderInfo.Position.X <= block.GetComponent<RenderComponent>().RenderInfo.Position.X - block.GetComponent<RenderComponent>().RenderInfo.Size.X) continue;
                        if(x.GetComponent<RenderComponent>().RenderInfo.Position.X >= block.GetComponent<RenderComponent>().RenderInfo.Position.X + block.GetComponent<RenderComponent>().RenderInfo.Size.X)continue;
                        if(x.GetComponent<RenderComponent>().RenderInfo.Position.Y <= block.GetComponent<RenderComponent>().RenderInfo.Position.Y)continue;
                        if(x.GetComponent<RenderComponent>().RenderInfo.Position.Y >= block.GetComponent<RenderComponent>().RenderInfo.Position.Y + block.GetComponent<RenderComponent>().RenderInfo.Size.Y)continue;
                        else
                        {
                            // Both entities need a VelocityComponent; Hit is only set to true
                            // here, never cleared.
                            x.GetComponent<VelocityComponent>().DY = block.GetComponent<VelocityComponent>().DY;
                            x.GetComponent<CollisionComponent>().Hit = true;
                        }
                     }
                 }
             }
        }

        public void RegisterEntity(Entity e, params IComponent[] c)
        {
            if (_entities == null)
            {
                _entities = new List<Entity> {e};
            }
            else if (!_entities.Contains(e))
            {
                _entities.Add(e);
            }

            foreach (IComponent comp in c)
            {
                ComponentManager.RegisterComponent(comp, e);
            }

            // Added after the passed components, so a CollisionComponent passed in is kept, since
            // RegisterComponent keeps the first of each type.
            ComponentManager.RegisterComponent(new SolidComponent(), e);
            ComponentManager.RegisterComponent(new CollisionComponent(), e);
        }
    }
}
