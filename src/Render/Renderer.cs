/*
 * Draws sprite layers in an OpenTK window with one shader program. Callers run SetupScreen,
 * SetupShaders, one SetupTexture per layer and SetupUniforms, then hand each layer's sprites to
 * Render, which fills a vertex buffer kept per texture. OnRenderFrame then draws each layer's
 * buffer as points, in texture order. The vertex shader shifts points by the layer's offset, the
 * geometry shader grows each point into a quad in clip space, and the fragment shader samples the
 * layer's texture. Three dictionaries tie each texture to its vertex array, and each array to its
 * buffer and sprite count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace Render
{
    /// <summary>
    /// The game window. Each layer is one texture and one vertex array of sprites, drawn once a
    /// frame in the order its texture was set up; every sprite is a point that the geometry
    /// shader turns into a textured quad. The origin is the window centre, Y up, one unit a pixel.
    /// </summary>
    public class Renderer : GameWindow
    {
        /// <summary>
        /// The layer uniform indexes an offset array of 16 entries, so only layers 0 to 15 have an
        /// offset slot.
        /// </summary>
        private const string VertexShader = @"#version 330
layout(location = 0) in vec2 position;
layout(location = 1) in vec2 size;
layout(location = 2) in vec4 textureCoord;
uniform vec2 offset[16];
uniform int layer;
out vec2 vSize;
out vec4 vTextureCoord;
void main()
{
    gl_Position = vec4(position + offset[layer], 0, 1);
    vSize = size;
    vTextureCoord = textureCoord;
}";

        /// <summary>
        /// Pixels become clip space when multiplied by 2/screen, so on a 640x480 screen a corner at
        /// (-320, -240) lands at (-1, -1) and one at (-288, -208) at (-0.9, -0.867). The strip
        /// order bottom-left, bottom-right, top-left, top-right gives two triangles, and the bottom
        /// corners take the rectangle's bottom texel row (w) because image rows are uploaded top
        /// first. Texels are divided by the texture size, so (0, 32) in a 256x128 image samples at
        /// (0, 0.25).
        /// </summary>
        private const string GeometryShader = @"#version 330
layout(points) in;
layout(triangle_strip, max_vertices = 4) out;
uniform vec2 screen;
uniform sampler2D tex;
in vec2 vSize[];
in vec4 vTextureCoord[];
out vec2 fTextureCoord;
void Corner(vec2 corner, vec2 texel)
{
    gl_Position = vec4((gl_in[0].gl_Position.xy + corner) * 2 / screen, 0, 1);
    fTextureCoord = texel / textureSize(tex, 0);
    EmitVertex();
}
void main()
{
    vec4 t = vTextureCoord[0];
    Corner(vec2(0, 0), t.xw);
    Corner(vec2(vSize[0].x, 0), t.zw);
    Corner(vec2(0, vSize[0].y), t.xy);
    Corner(vSize[0], t.zy);
    EndPrimitive();
}";

        private const string FragmentShader = @"#version 330
uniform sampler2D tex;
in vec2 fTextureCoord;
out vec4 color;
void main()
{
    color = texture(tex, fTextureCoord);
}";

        /// <summary>
        /// Bytes per sprite: two floats of position, two of size and four of texture rectangle make
        /// 32 bytes, which matches the attribute offsets 0, 8 and 16 in CreateBuffers.
        /// </summary>
        private static readonly int Stride = Marshal.SizeOf(typeof(Vertex));

        private int _program;
        private int _layerLocation;

        /// <summary>
        /// Texture ids in the order they were set up: the index is the layer's.
        /// </summary>
        private readonly List<int> _textures = new List<int>();

        /// <summary>
        /// These map a texture id to the vertex array holding its sprites, a vertex array to its
        /// buffer, and a vertex array to the sprite count last uploaded, which is the count
        /// OnRenderFrame draws.
        /// </summary>
        private readonly Dictionary<int, int> _vaoOfTexture = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _bufferOfVao = new Dictionary<int, int>();
        private readonly Dictionary<int, int> _countOfVao = new Dictionary<int, int>();

        public Renderer(int width, int height, string title)
            : base(width, height, GraphicsMode.Default, title)
        {
        }

        public void SetupScreen()
        {
            GL.Viewport(0, 0, Width, Height);
            GL.ClearColor(Color.Black);
            // Alpha blending lets earlier layers show through the transparent texels of later
            // ones.
            GL.Enable(EnableCap.Blend);
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
        }

        /// <summary>
        /// Compiles and links the sprite shaders and makes them current; returns the program.
        /// </summary>
        public int SetupShaders()
        {
            _program = GL.CreateProgram();
            GL.AttachShader(_program, Compile(ShaderType.VertexShader, VertexShader));
            GL.AttachShader(_program, Compile(ShaderType.GeometryShader, GeometryShader));
            GL.AttachShader(_program, Compile(ShaderType.FragmentShader, FragmentShader));
            GL.LinkProgram(_program);
            int linked;
            GL.GetProgram(_program, GetProgramParameterName.LinkStatus, out linked);
            if (linked == 0)
                throw new InvalidOperationException(GL.GetProgramInfoLog(_program));
            // Making the program current lets SetupUniforms and UpdateUniform set its uniforms,
            // because GL.Uniform calls act on the current program.
            GL.UseProgram(_program);
            return _program;
        }

        private static int Compile(ShaderType type, string source)
        {
            int shader = GL.CreateShader(type);
            GL.ShaderSource(shader, source);
            GL.CompileShader(shader);
            int compiled;
            GL.GetShader(shader, ShaderParameter.CompileStatus, out compiled);
            if (compiled == 0)
                throw new InvalidOperationException(GL.GetShaderInfoLog(shader));
            return shader;
        }

        /// <summary>
        /// Loads an image, relative to the program's folder, as the texture of the next layer.
        /// </summary>
        public int SetupTexture(string path)
        {
            using (var bitmap = new Bitmap(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path)))
            {
                // Format32bppArgb lays each pixel out in memory as blue, green, red and alpha
                // bytes, so the upload below names Bgra.
                var data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height),
                    ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                int id = GL.GenTexture();
                GL.BindTexture(TextureTarget.Texture2D, id);
                GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, data.Width, data.Height, 0,
                    OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);
                bitmap.UnlockBits(data);
                // Nearest filtering keeps pixels sharp. Replacing the default mipmapped
                // minification filter also lets this single-level texture count as complete, so it
                // can be sampled.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int) TextureMinFilter.Nearest);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int) TextureMagFilter.Nearest);
                // A texture's layer index is its position in this list, so textures must be set up
                // in bottom-to-top drawing order.
                _textures.Add(id);
                return id;
            }
        }

        public void SetupUniforms(int program)
        {
            GL.Uniform2(GL.GetUniformLocation(program, "screen"), (float) Width, Height);
            // The sampler reads texture unit 0, the unit that SetupTexture and OnRenderFrame bind
            // to.
            GL.Uniform1(GL.GetUniformLocation(program, "tex"), 0);
            _layerLocation = GL.GetUniformLocation(program, "layer");
        }

        /// <summary>
        /// Sets count vectors of the uniform array name from its element index on, e.g. one
        /// layer's "offset".
        /// </summary>
        public void UpdateUniform(int count, string name, Vector2 value, int index)
        {
            // The location is looked up by element name, such as offset[2], on every call.
            GL.Uniform2(GL.GetUniformLocation(_program, name + "[" + index + "]"), count, ref value.X);
        }

        /// <summary>
        /// Uploads at most batch.Size sprites to the batch's vertex array. A batch without one gets
        /// new buffers, which take the place of those its texture's layer had.
        /// </summary>
        public void Render(VertexBatch batch, List<Vertex> sprites, BufferUsageHint hint)
        {
            // A batch with VaoId 0 gets a new vertex array and buffer, and their id is written
            // back so later calls reuse them.
            if (batch.VaoId == 0)
                batch.VaoId = CreateBuffers(batch.TexId);

            // Sprites beyond batch.Size are dropped. An empty list uploads zero bytes, and the
            // layer then draws nothing.
            Vertex[] data = sprites.Take(batch.Size).ToArray();
            GL.BindBuffer(BufferTarget.ArrayBuffer, _bufferOfVao[batch.VaoId]);
            GL.BufferData(BufferTarget.ArrayBuffer, data.Length * Stride, data, hint);
            _countOfVao[batch.VaoId] = data.Length;
        }

        private int CreateBuffers(int texture)
        {
            int vao = GL.GenVertexArray();
            int buffer = GL.GenBuffer();
            GL.BindVertexArray(vao);
            GL.BindBuffer(BufferTarget.ArrayBuffer, buffer);
            GL.EnableVertexAttribArray(0);
            // Attribute slots 0, 1 and 2 are the shader's position, size and textureCoord, read at
            // byte offsets 0, 8 and 16 of each Vertex. These pointers capture the buffer bound
            // just before them.
            GL.VertexAttribPointer(0, 2, VertexAttribPointerType.Float, false, Stride, 0);
            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 2, VertexAttribPointerType.Float, false, Stride, 8);
            GL.EnableVertexAttribArray(2);
            GL.VertexAttribPointer(2, 4, VertexAttribPointerType.Float, false, Stride, 16);

            int old;
            // Each texture keeps one vertex array. An older one is deleted along with its buffer
            // and count, so a layer draws only its newest batch.
            if (_vaoOfTexture.TryGetValue(texture, out old))
            {
                GL.DeleteBuffer(_bufferOfVao[old]);
                GL.DeleteVertexArray(old);
                _bufferOfVao.Remove(old);
                _countOfVao.Remove(old);
            }
            _vaoOfTexture[texture] = vao;
            _bufferOfVao[vao] = buffer;
            return vao;
        }

        protected override void OnRenderFrame(FrameEventArgs e)
        {
            GL.Clear(ClearBufferMask.ColorBufferBit);
            // Layers draw from index 0 upward, so a later texture's sprites cover earlier ones.
            // Every texture needs a rendered batch before a frame is drawn, because the lookup
            // below has no fallback.
            for (int layer = 0; layer < _textures.Count; layer++)
            {
                int vao = _vaoOfTexture[_textures[layer]];
                // The layer uniform selects this layer's offset in the vertex shader.
                GL.Uniform1(_layerLocation, layer);
                GL.BindTexture(TextureTarget.Texture2D, _textures[layer]);
                GL.BindVertexArray(vao);
                GL.DrawArrays(PrimitiveType.Points, 0, _countOfVao[vao]);
            }
            SwapBuffers();
        }
    }
}
