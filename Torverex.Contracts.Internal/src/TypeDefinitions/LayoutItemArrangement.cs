using System.Runtime.InteropServices;

namespace Torverex.Contracts.Internal.TypeDefinitions
{
    /// <summary>
    /// Position, size and rotation of an item in a layout. The value is stored as its raw bytes,
    /// so its layout stays sequential.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LayoutItemArrangement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayoutItemArrangement"/> struct.
        /// </summary>
        public LayoutItemArrangement(double positionX, double positionY, double positionZ,
            double sizeX, double sizeY, double sizeZ, double tilt, double pan, double roll)
        {
            PositionX = positionX;
            PositionY = positionY;
            PositionZ = positionZ;
            SizeX = sizeX;
            SizeY = sizeY;
            SizeZ = sizeZ;
            Tilt = tilt;
            Pan = pan;
            Roll = roll;
        }

        /// <summary>
        /// Gets the X position.
        /// </summary>
        public double PositionX { get; }

        /// <summary>
        /// Gets the Y position.
        /// </summary>
        public double PositionY { get; }

        /// <summary>
        /// Gets the Z position.
        /// </summary>
        public double PositionZ { get; }

        /// <summary>
        /// Gets the size along X.
        /// </summary>
        public double SizeX { get; }

        /// <summary>
        /// Gets the size along Y.
        /// </summary>
        public double SizeY { get; }

        /// <summary>
        /// Gets the size along Z.
        /// </summary>
        public double SizeZ { get; }

        /// <summary>
        /// Gets the rotation around X.
        /// </summary>
        public double Tilt { get; }

        /// <summary>
        /// Gets the rotation around Y.
        /// </summary>
        public double Pan { get; }

        /// <summary>
        /// Gets the rotation around Z.
        /// </summary>
        public double Roll { get; }

        /// <summary>
        /// The arrangement in its stored form: the nine values in their sequential memory layout.
        /// </summary>
        public byte[] ToByteArray()
        {
            var bytes = new byte[Marshal.SizeOf(typeof(LayoutItemArrangement))];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(this, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return bytes;
        }

        /// <summary>
        /// Reads an arrangement from its stored form; null or too short data gives the default.
        /// </summary>
        public static LayoutItemArrangement FromByteArray(byte[] bytes)
        {
            if (bytes == null || bytes.Length < Marshal.SizeOf(typeof(LayoutItemArrangement)))
            {
                return default(LayoutItemArrangement);
            }
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return (LayoutItemArrangement)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(LayoutItemArrangement));
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
