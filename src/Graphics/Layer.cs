/*
 * Describes one render layer: vertex array and texture ids, a path, layer and sprite sizes, and
 * sprite vertices.
 */
using System.Collections.Generic;
using Render;

namespace AndResistanceWasFutile.Graphics
{
    public class Layer
    {
        public int VaoId;

        public int TextureId;

        public string Path;

        public int Height;

        public int Width;

        public int SpriteHeight;

        public int SpriteWidth;

        public List<Vertex> Sprites;
    }
}
