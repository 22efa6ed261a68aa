/*
 * Each frame, moves every entity that has a PositionComponent by subtracting its velocity, so
 * positive DX and DY lower X and Y. It then pins the entity named player at Y -260. Every tenth
 * frame it strips components from blood that fell below -254 and from dead enemies that have
 * nearly stopped, removes them through TagManager, and calls Flush once after both loops.
 */
using System.Collections.Generic;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;

namespace AndResistanceWasFutile.Systems
{
    public class PositionSystem : ISystem
    {
        private List<Entity> _entities;
        private World _world;
        private int _bloodRemoved;

        public PositionSystem(World world)
        {
            _world = world;
        }

        public void Update()
        {
            // Each entity with a PositionComponent also needs a VelocityComponent, which the
            // systems' RegisterEntity methods add.
            foreach (Entity entity in ComponentManager.GetEntities<PositionComponent>())
            {
                entity.GetComponent<PositionComponent>().Y -= entity.GetComponent<VelocityComponent>().DY;
                entity.GetComponent<PositionComponent>().X -= entity.GetComponent<VelocityComponent>().DX;
            }
            // This runs after the velocity step, so the player's vertical motion never carries
            // over between frames.
            TagManager.GetEntityByName("player").GetComponent<PositionComponent>().Y = -260;
            if (_world.CurrentFrame % 10 == 0)
            {
                foreach (Entity o in TagManager.GetEntitiesByTag("blood"))
                {
                    // Removing the RenderComponent drops the blood out of RenderSystem's pass.
                    if (o.GetComponent<PositionComponent>().Y < -254)
                    {
                        ComponentManager.RemoveComponent<PositionComponent>(o);
                        ComponentManager.RemoveComponent<RenderComponent>(o);
                            ComponentManager.RemoveComponent<AnimationComponent>(o);
                            TagManager.SafeRemoveEntity(o);
                        _bloodRemoved++;
                    }

                }

                foreach (Entity o in TagManager.GetEntitiesByTag("enemies"))
                {
                    // A dead enemy is removed only once both velocity parts are below 0.1 either
                    // way. DY keeps growing through gravity, so DX alone does not decide it.
                    if (System.Math.Abs(o.GetComponent<VelocityComponent>().DX) < .1 && System.Math.Abs(o.GetComponent<VelocityComponent>().DY) < .1 && o.GetComponent<FulComponent>().Dead)
                    {
                        // Velocity, Position, Mouse and Ful components stay on the entity; only
                        // the five listed here are removed.
                        ComponentManager.RemoveComponent<ScriptComponent>(o);
                        ComponentManager.RemoveComponent<SolidComponent>(o);
                        ComponentManager.RemoveComponent<CollisionComponent>(o);
                        ComponentManager.RemoveComponent<RenderComponent>(o);
                        ComponentManager.RemoveComponent<AnimationComponent>(o);
                        TagManager.SafeRemoveEntity(o);
                    }
                }
                TagManager.Flush();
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
