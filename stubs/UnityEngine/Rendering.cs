// Stands in for the Unity engine: camera, meshes, materials and textures as data. Nothing renders
// here, so a read of the screen gives blank pixels.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public class Camera : Component
    {
        public Color backgroundColor;
        public bool orthographic;
        public float orthographicSize = 5;
        public float fieldOfView = 60;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
        public Vector2[] uv = new Vector2[0];

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            uv = new Vector2[0];
        }

        // Normals and bounds serve only drawing, which the stand-in does not do.
        public void RecalculateNormals()
        {
        }

        public void RecalculateBounds()
        {
        }
    }

    public class MeshFilter : Component
    {
        private Mesh assigned;

        /// <summary>
        /// The filter's own mesh; an empty one is made on the first read when none is set.
        /// </summary>
        public Mesh mesh
        {
            get { return assigned ?? (assigned = new Mesh()); }
            set { assigned = value; }
        }
    }

    public class Material : Object
    {
        public Color color = new Color(1, 1, 1, 1);
        public Texture2D mainTexture;
    }

    public class MeshRenderer : Component
    {
        private Material own;

        /// <summary>
        /// The renderer's own material, made on the first read.
        /// </summary>
        public Material material
        {
            get { return own ?? (own = new Material()); }
        }
    }

    public class WaitForEndOfFrame
    {
    }

    public class WaitForSeconds
    {
        public readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Texture2D : Object
    {
        public readonly int width;
        public readonly int height;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Nothing is drawn, so the pixels read from the screen stay blank.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }

        /// <summary>
        /// A PNG of the texture: 8-bit RGB rows, each with filter 0, all black.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[height * (1 + width * 3)];
            MemoryStream compressed = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                zlib.Write(raw, 0, raw.Length);
            }

            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, (uint)width);
            WriteBigEndian(header, 4, (uint)height);
            header[8] = 8;
            header[9] = 2;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            WriteBigEndian(chunk, 0, (uint)data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            Array.Copy(data, 0, chunk, 8, data.Length);
            WriteBigEndian(chunk, chunk.Length - 4, Crc32(chunk, 4, data.Length + 4));
            png.Write(chunk, 0, chunk.Length);
        }

        private static uint Crc32(byte[] bytes, int start, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }

        private static void WriteBigEndian(byte[] buffer, int offset, uint value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
