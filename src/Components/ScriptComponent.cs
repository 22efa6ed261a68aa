/*
 * Holds a Lua state, a script path and an update function.
 */
using NLua;

namespace AndResistanceWasFutile.Components
{
    public class ScriptComponent : IComponent
    {
        public Lua Lua;

        public string ScriptPath;

        public LuaFunction UpdateFunction;
    }
}
