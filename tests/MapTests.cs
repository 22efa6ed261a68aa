/*
 * Checks Map's XML round trip: a map saved with Save and read back with Load keeps its layer count
 * and each layer's path, width, height and sprites, including negative and fractional positions;
 * loading a path with no file throws FileNotFoundException.
 */
using System.Collections.Generic;
using System.IO;
using AndResistanceWasFutile;
using AndResistanceWasFutile.Graphics;
using OpenTK;
using Render;
using Xunit;

public class MapTests
{
    [Fact]
    public void SavedMapLoadsBackWithItsLayersAndSprites()
    {
        var map = new Map
        {
            Layers = new[]
            {
                new Layer { Path = "gfx/a.png", Width = 64, Height = 16, Sprites = new List<Vertex>
                {
                    new Vertex { Position = new Vector2(-3, 4.5f), Size = new Vector2(16, 32), TextureCoord = new Vector4(16, 0, 32, 16) },
                    new Vertex { Position = new Vector2(7, -260), Size = new Vector2(8, 8), TextureCoord = new Vector4(0, 0, 8, 8) }
                } },
                new Layer { Path = "gfx/b.png", Width = 16, Height = 16, Sprites = new List<Vertex>
                {
                    new Vertex { Position = new Vector2(1, 2), Size = new Vector2(3, 4), TextureCoord = new Vector4(5, 6, 7, 8) }
                } }
            }
        };
        // GetTempFileName creates an empty file, which Save then writes over.
        string path = Path.GetTempFileName();
        map.Save(path);

        Map loaded = Map.Load(path);

        Assert.Equal(2, loaded.Layers.Length);
        for (int i = 0; i < 2; i++)
        {
            Assert.Equal(map.Layers[i].Path, loaded.Layers[i].Path);
            Assert.Equal(map.Layers[i].Width, loaded.Layers[i].Width);
            Assert.Equal(map.Layers[i].Height, loaded.Layers[i].Height);
            // Vertex is a struct, so the lists compare element by element and field by field:
            // position, size and texture rectangle.
            Assert.Equal(map.Layers[i].Sprites, loaded.Layers[i].Sprites);
        }
    }

    [Fact]
    public void LoadingAMissingMapThrows()
    {
        // The file name is joined to the temp folder, so the test relies on no file of that name
        // being there.
        Assert.Throws<FileNotFoundException>(() => Map.Load(Path.Combine(Path.GetTempPath(), "no-such-map.xml")));
    }
}
