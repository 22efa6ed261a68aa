namespace Render
{
    /// <summary>
    /// One upload to the renderer: the layer's texture, the most sprites it takes, and the vertex
    /// array it goes to (0 makes the renderer create one and write its id back).
    /// </summary>
    public class VertexBatch
    {
        public int VaoId;

        public int TexId;

        public int Size;
    }
}
