/*
 * Each frame, every entity with a SpawnComponent produces one enemy while its Copies count lasts.
 * The enemy is a deep clone of the blueprint, tagged enemies and given Mouse and Ful components.
 * It is registered with the collision, render, position, physics, script and animation systems,
 * then placed at a random offset from the spawner with a random velocity.
 */
using System;
using System.Collections.Generic;
using AndResistanceWasFutile.Managers;

namespace AndResistanceWasFutile.Systems
{
    public class SpawnSystem : ISystem
    {
        List<Entity> _entities = new List<Entity>();

        private World _world;

        public SpawnSystem(World world)
        {
            _world = world;
        }

        Random r = new Random();

        public void Update()
        {
            foreach (var e in ComponentManager.GetEntities<Components.SpawnComponent>())
            {
                var s = e.GetComponent<Components.SpawnComponent>();

                // The decrement is postfix, so Copies 3 spawns on three frames and then keeps
                // counting below zero without spawning.
                if (s.Copies-- > 0)
                {
                    var enemy = Extensions.DeepClone(e.GetComponent<Components.SpawnComponent>().Blueprint);
                    TagManager.RegisterEntityTag("enemies", enemy);
                    ComponentManager.RegisterComponent(new Components.MouseComponent(), enemy);
                    ComponentManager.RegisterComponent(new Components.FulComponent(), enemy);
                    SystemManager.GetSystem<CollisionSystem>().RegisterEntity(enemy);
                    // Render registration creates the PositionComponent from the blueprint's
                    // RenderInfo position, so the random offsets below must come after it.
                    SystemManager.GetSystem<RenderSystem>().RegisterEntity(enemy, new Components.RenderComponent
                    {
                        LayerId = 2,
                        RenderInfo = e.GetComponent<Components.SpawnComponent>().Blueprint
                            .GetComponent<Components.RenderComponent>().RenderInfo
                    });
                    SystemManager.GetSystem<PositionSystem>().RegisterEntity(enemy);
                    SystemManager.GetSystem<PhysicsSystem>().RegisterEntity(enemy);
                    SystemManager.GetSystem<ScriptSystem>().RegisterEntity(enemy, new Components.ScriptComponent
                    {
                        ScriptPath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "enemy.txt")
                    });
                    SystemManager.GetSystem<AnimationSystem>().RegisterEntity(enemy, new Components.AnimationComponent
                    {
                        NoFrames = 4,
                        Speed = 10,
                        StartFrame = 0,
                        Repeat = 100000,
                        CurrentFrame = 0
                    });
                    // Random.Next excludes its upper bound, so Y gains 0 to 39 and X gains -80 to
                    // -41 plus the spawner's X. For example, a roll of -60 with spawner X 200 adds
                    // 140.
                    enemy.GetComponent<Components.PositionComponent>().Y += r.Next(0, 40);
                    enemy.GetComponent<Components.PositionComponent>().X += r.Next(-80, -40) + e.GetComponent<Components.PositionComponent>().X;
                    // DY is -1 or 0 and DX is 1 or 2. Since PositionSystem subtracts velocity, the
                    // enemy drifts toward lower X.
                    enemy.GetComponent<Components.VelocityComponent>().DY = r.Next(-1, 1);
                    enemy.GetComponent<Components.VelocityComponent>().DX = r.Next(1, 3);
                }
            }
        }

        public void RegisterEntity(Entity e, params Components.IComponent[] c)
        {
            if (_entities == null)
                _entities = new List<Entity> { e };
            else if (!_entities.Contains(e))
                _entities.Add(e);

            // Falls back to a new SpawnComponent when no component is passed.
            ComponentManager.RegisterComponent(c.Length>0?c[0]: new Components.SpawnComponent(), e);
        }
    }
}
