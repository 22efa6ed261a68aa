/*
 * Runs one Lua script per entity with a ScriptComponent, on every tenth world frame. On an
 * entity's first visit it creates the Lua state, exposes Dump and runs the script file. It then
 * passes every component of the entity and three of the player's components to the script's Add
 * function, and caches the script's Update function. Each visit then calls that Update.
 */
using System;
using System.Collections.Generic;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using NLua;

namespace AndResistanceWasFutile.Systems
{
    public class ScriptSystem : ISystem
    {
        private List<Entity> _entities;
        private World _world;

        public ScriptSystem(World world)
        {
            _world = world;
        }
        public void Update()
        {
            if(_world.CurrentFrame%10==0)
            foreach (Entity entity in ComponentManager.GetEntities<ScriptComponent>())
            {
                if (entity.GetComponent<ScriptComponent>().Lua == null)
                {
                    Lua lua = new Lua();
                    lua.RegisterFunction("Dump", this, GetType().GetMethod("Dump"));
                    entity.GetComponent<ScriptComponent>().Lua = lua;
                    entity.GetComponent<ScriptComponent>().Lua.DoFile(entity.GetComponent<ScriptComponent>().ScriptPath);

                    foreach (IComponent component in ComponentManager.GetComponentsOnEntity(entity))
                        entity.GetComponent<ScriptComponent>().Lua.GetFunction("Add").Call(component.GetType().Name, component);

                    // Player components are keyed with a "player" prefix, such as
                    // "playerPositionComponent", so they do not clash with the entity's own
                    // "PositionComponent".
                    entity.GetComponent<ScriptComponent>().Lua.GetFunction("Add").Call("player"+ComponentManager.GetComponent<PositionComponent>("player").GetType().Name, ComponentManager.GetComponent<PositionComponent>("player"));
                    entity.GetComponent<ScriptComponent>().Lua.GetFunction("Add").Call("player"+ComponentManager.GetComponent<AnimationComponent>("player").GetType().Name, ComponentManager.GetComponent<AnimationComponent>("player"));
                    entity.GetComponent<ScriptComponent>().Lua.GetFunction("Add").Call("player"+ComponentManager.GetComponent<FulComponent>("player").GetType().Name, ComponentManager.GetComponent<FulComponent>("player"));

                    // The script must define global Add and Update functions. Setup and the first
                    // Update call happen on the same tick.
                    entity.GetComponent<ScriptComponent>().UpdateFunction = entity.GetComponent<ScriptComponent>().Lua.GetFunction("Update");
                }
                entity.GetComponent<ScriptComponent>().UpdateFunction.Call();
            }
        }
        public void RegisterEntity(Entity e, params IComponent[] c)
        {
            if (_entities == null)
                _entities = new List<Entity> {e};
            else if (!_entities.Contains(e))
                _entities.Add(e);

            // Only c[0] is registered, and any further components are ignored.
            ComponentManager.RegisterComponent(c[0], e);
        }

        /// <summary>
        /// GetMethod finds this method by name for registration into each Lua state, and it finds
        /// only public methods, so Dump must stay public.
        /// </summary>
        public void Dump(string text)
        {
            Console.WriteLine("out: " + text);
        }
    }
}
