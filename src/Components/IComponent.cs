namespace AndResistanceWasFutile.Components
{
    /// <summary>
    /// Marker for the data parts that ComponentManager stores per entity.
    /// </summary>
    public interface IComponent
    {
    }
}
