/*
 * Test pattern renderer contract. It reports whether an attributed element is supported and is
 * initialised with the selected elements and channel data renderers. It prepares each frame for an
 * output time from channel data grouped by device function class, and renders the pattern into a
 * stage state.
 */
using System.Collections.Generic;
using Torverex.Contracts.Internal.Engine;
using Torverex.Devices.Contracts.Internal.Configuration;
using Torverex.Devices.Contracts.Internal.Configuration.Attributes;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
    public interface ITestPatternRenderer
    {
        bool IsSupported(IAttributedElement item);
        void InitPatternRenderer(ICollection<IAttributedElement> selectedItems, ICollection<TestChannelDataRenderer> renderers);
        void PrepareFrame(long outputTime, Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary);
        void RenderPattern(IStageState stageState);
    }
}
