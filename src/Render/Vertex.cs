using System.Runtime.InteropServices;
using OpenTK;

namespace Render
{
    /// <summary>
    /// One sprite as the renderer uploads it: its bottom-left corner and size in pixels, and its
    /// texture rectangle (left, top, right, bottom) in texels.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Vertex
    {
        public Vector2 Position;

        public Vector2 Size;

        public Vector4 TextureCoord;
    }
}
