using System;
using System.IO;
using System.Threading;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Engine;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.Mathematics.Engine;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The ActionPad slider block joined as the console joins it: a slider of the show's content,
    /// its runtime object made by the slider factory, and the workflow block that targets it.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksActionPadSliderTests : IDisposable
    {
        private readonly DesignTimeContent _content = new DesignTimeContent("Show");
        private readonly RuntimeContent _runtimeContent = new RuntimeContent();
        private readonly string _exportDirectory = Path.Combine(Path.GetTempPath(), "torverex-ap-slider-" + Guid.NewGuid().ToString("N"));
        private readonly WorkflowTestHost _host;

        public BlocksActionPadSliderTests()
        {
            Torverex.Tests.Content.ContentTestSetup.Prepare();
            MediaImagePropertyType.Instance.MediaManager ??= new MediaManager(Path.Combine(_exportDirectory, "media"));
            _runtimeContent.Register(new ApSliderFactory());
            _host = new WorkflowTestHost(design =>
            [
                (new ApSliderDesignTimeBlockFactory(_content, design), new ApSliderRuntimeBlockFactory(_runtimeContent, design)),
                (MathDesignTimeBlockFactory.Instance, MathRuntimeBlockFactory.Instance)
            ]);
        }

        public void Dispose()
        {
            _host.Dispose();
            if (Directory.Exists(_exportDirectory))
            {
                Directory.Delete(_exportDirectory, true);
            }
        }

        [Fact]
        public void MovingTheFaderOnThePanelDrivesTheFaderOutput()
        {
            var spec = _content.CreateObject(ApSlider.Type);
            var slider = _runtimeContent.Create(spec);
            var block = _host.Create(ApSliderBlock.Type, spec.ID.ToString());
            WaitFor(() => _host.Runtime.FindBlock(block.Id) != null);

            // A user moves the fader on the panel.
            slider.SetPropertyValue(ApSlider.PropertyFaderValue, 42.5);
            WaitFor(() => Equals(_host.RuntimeValue(block, ApSliderBlock.Output.Identifier), 42.5));
            Assert.Equal(42.5, _host.RuntimeValue(block, ApSliderBlock.Output.Identifier));
        }

        [Fact]
        public void AValueAtTheInputMovesThePanelFaderButIsNotEchoedOnTheOutput()
        {
            var spec = _content.CreateObject(ApSlider.Type);
            var slider = _runtimeContent.Create(spec);
            var block = _host.Create(ApSliderBlock.Type, spec.ID.ToString());
            var math = _host.Create(MathBlock.Type);
            math.GetProperty(MathBlock.Formula).Value = "x0";
            var x0 = InputProperty<double>(math, "x0");
            math.GetPort(MathBlock.ResultOutPort).Connect(block.GetPort(ApSliderBlock.Input));
            WaitFor(() => _host.Runtime.FindBlock(block.Id)?.GetPortById(ApSliderBlock.Input.Identifier)?.Connections.Count > 0);
            // Subscribed after the block, so this handler sees the change after the block has handled it.
            var faderMoved = false;
            _runtimeContent.PropertyChanged += (sender, e) =>
            {
                if (e.Value.OwnerObject == slider && e.Value.Description == ApSlider.PropertyFaderValue && Equals(e.Value.Value, 30.0))
                {
                    Volatile.Write(ref faderMoved, true);
                }
            };
            x0.Value = 30.0;

            WaitFor(() => Volatile.Read(ref faderMoved));
            Assert.Equal(30.0, slider.GetProperty(ApSlider.PropertyFaderValue).Value);
            // "Changes from ActionPad only" is on by default: the workflow's own value stays off the output.
            Assert.NotEqual(30.0, _host.RuntimeValue(block, ApSliderBlock.Output.Identifier));
        }
    }
}
