/*
 * Holds running figures for one value; the max and min start at opposite extremes so the first
 * value replaces both.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.Engine
{
    using System;

    internal sealed class LayoutParameterStorage
    {
        public Double LastValue;
        public Double LastMax = Double.MinValue;
        public Double LastMin = Double.MaxValue;
        public Double SumOfValues = 0;
        public UInt32 CountOfValues = 0;
    }
}
