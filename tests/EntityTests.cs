/*
 * Checks that Entity.GetGenComponent picks a registered component by its type's full name, with
 * namespace, and throws ArgumentNullException for a name without it.
 */
using System;
using AndResistanceWasFutile;
using AndResistanceWasFutile.Components;
using Xunit;

public class EntityTests
{
    [Fact]
    public void GetGenComponentReturnsTheComponentOfTheNamedType()
    {
        var entity = new Entity();
        var position = new PositionComponent { X = 3 };
        var velocity = new VelocityComponent { DX = 2 };
        entity.RegisterComponent(position);
        entity.RegisterComponent(velocity);

        Assert.Same(position, entity.GetGenComponent("AndResistanceWasFutile.Components.PositionComponent"));
        Assert.Same(velocity, entity.GetGenComponent("AndResistanceWasFutile.Components.VelocityComponent"));
        // A short name finds no type, so the lookup reaches a null and throws rather than
        // returning null.
        Assert.Throws<ArgumentNullException>(() => entity.GetGenComponent("PositionComponent"));
    }
}
