/*
 * Describes the grid layout of a device: the number of functions along X, Y and Z, the size of one
 * function and of the whole device on each axis, and whether the layout is generic or a custom
 * fixture. Counts, device sizes and both flags are fixed at construction. The three function sizes
 * can be changed later through their setters.
 */
using Torverex.Devices.Contracts.Internal.Configuration.Descriptors;

namespace Torverex.Devices.Configuration.Descriptors
{
    public sealed class LayoutDescriptor : ILayoutDescriptor
    {
        private readonly int functionCountX;
        private readonly int functionCountY;
        private readonly int functionCountZ;

        /// <summary>
        /// These three fields are the only ones that are not readonly. Their setters change the
        /// shared instance in place, so every holder of this descriptor sees the new sizes.
        /// </summary>
        private double functionSizeX;
        private double functionSizeY;
        private double functionSizeZ;

        private readonly double deviceSizeX;
        private readonly double deviceSizeY;
        private readonly double deviceSizeZ;

        private readonly bool isGeneric;
        private readonly bool isCustomFixture;

        /// <summary>
        /// Values are stored exactly as passed, and nothing here relates the counts, function sizes
        /// and device sizes to each other. For example, three functions of size 10 in a device of
        /// size 20 are accepted.
        /// </summary>
        public LayoutDescriptor(
            int functionCountX,
            int functionCountY,
            int functionCountZ,
            double functionSizeX,
            double functionSizeY,
            double functionSizeZ,
            double deviceSizeX,
            double deviceSizeY,
            double deviceSizeZ,
            bool isGeneric, 
            bool isCustomFixture)
        {
            this.functionCountX = functionCountX;
            this.functionCountY = functionCountY;
            this.functionCountZ = functionCountZ;
            this.functionSizeX = functionSizeX;
            this.functionSizeY = functionSizeY;
            this.functionSizeZ = functionSizeZ;
            this.deviceSizeX = deviceSizeX;
            this.deviceSizeY = deviceSizeY;
            this.deviceSizeZ = deviceSizeZ;
            this.isGeneric = isGeneric;
            this.isCustomFixture = isCustomFixture;
        }

        #region ILayoutDescriptor Member

        public int FunctionCountX
        {
            get { return this.functionCountX; }
        }

        public int FunctionCountY
        {
            get { return this.functionCountY; }
        }

        public int FunctionCountZ
        {
            get { return this.functionCountZ; }
        }

        public double FunctionSizeX
        {
            get { return this.functionSizeX; }
            // The value is stored with no range check, so zero or negative sizes are kept as
            // given.
            set { this.functionSizeX = value; }
        }

        public double FunctionSizeY
        {
            get { return this.functionSizeY; }
            set { this.functionSizeY = value; }
        }

        public double FunctionSizeZ
        {
            get { return this.functionSizeZ; }
            set { this.functionSizeZ = value; }
        }

        public double DeviceSizeX
        {
            get { return this.deviceSizeX; }
        }

        public double DeviceSizeY
        {
            get { return this.deviceSizeY; }
        }

        public double DeviceSizeZ
        {
            get { return this.deviceSizeZ; }
        }

        public bool IsGeneric
        {
            get { return this.isGeneric; }
        }

        public bool IsCustomFixture
        {
            get { return isCustomFixture; }
        }

        #endregion
    }
}
