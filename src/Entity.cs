/*
 * An Entity is a name whose components are stored in ComponentManager. GetGenComponent looks up a
 * component by its type name rather than by a compile-time type.
 */
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
using System;
using System.Reflection;

namespace AndResistanceWasFutile
{
    [Serializable]
    public class Entity
    {
        public string Name;
        public T GetComponent<T>()
            where T : IComponent
        {
            return ComponentManager.GetComponent<T>(this);
        }

        public void RegisterComponent(IComponent c)
        {
            ComponentManager.RegisterComponent(c, this);
        }
        public object GetGenComponent(string type)
        {
            // If Type.GetType cannot resolve the name it returns null, and MakeGenericMethod then
            // throws.
            Type componentType = Type.GetType(type);

            MethodInfo getComponentMI = typeof(Entity).GetMethod("GetComponent");
            MethodInfo getComponentGeneric = getComponentMI.MakeGenericMethod(componentType);
            return getComponentGeneric.Invoke(this, null);
        }
    }
}
