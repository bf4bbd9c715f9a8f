using System;
using System.IO;
using System.Linq;
using System.Threading;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Engine;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Blocks.Mathematics.Engine;
using SympholightCore.Workflow.Blocks.Mathematics.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Xunit;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// The ActionPad slider block joined as the console joins it: a slider of the show's content,
    /// its runtime object made by the slider factory, and the workflow block that targets it.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksActionPadSliderTests : IDisposable
    {
        private readonly WorkflowScheduler _scheduler = new WorkflowScheduler();
        private readonly RuntimeWorkflowModel _runtime;
        private readonly DesignTimeWorkflowModel _design;
        private readonly WorkflowRuntimeUpdater _updater;
        private readonly DesignTimeContent _content = new DesignTimeContent("Show");
        private readonly RuntimeContent _runtimeContent = new RuntimeContent();
        private readonly string _exportDirectory = Path.Combine(Path.GetTempPath(), "torverex-ap-slider-" + Guid.NewGuid().ToString("N"));
        private readonly Guid _tab;

        public BlocksActionPadSliderTests()
        {
            Torverex.Tests.Content.ContentTestSetup.Prepare();
            MediaImagePropertyType.Instance.MediaManager ??= new MediaManager(Path.Combine(_exportDirectory, "media"));
            _runtimeContent.Register(new ApSliderFactory());
            _design = new DesignTimeWorkflowModel();
            _runtime = new RuntimeWorkflowModel(_scheduler, null);
            _updater = new WorkflowRuntimeUpdater(_design, _runtime, true);
            _design.RegisterBlockFactory(new ApSliderDesignTimeBlockFactory(_content, _design));
            _runtime.RegisterBlockFactory(new ApSliderRuntimeBlockFactory(_runtimeContent, _design));
            _design.RegisterBlockFactory(MathDesignTimeBlockFactory.Instance);
            _runtime.RegisterBlockFactory(MathRuntimeBlockFactory.Instance);
            _scheduler.Initialize();
            _tab = _design.CreateTab("Main").TabIdentifier;
        }

        public void Dispose()
        {
            _scheduler.Deinitialize();
            _runtime.Dispose();
            Torverex.Base.IoC.Dispose();
            if (Directory.Exists(_exportDirectory))
            {
                Directory.Delete(_exportDirectory, true);
            }
        }

        private object RuntimeValue(IDesignTimeBlock block, string portId)
        {
            var port = _runtime.FindBlock(block.Id)?.GetPortById(portId) as RuntimeDataPort;
            return port?.CurrentValue;
        }

        private static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.UtcNow.AddSeconds(5);
            while (!condition() && DateTime.UtcNow < until)
            {
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void MovingTheFaderOnThePanelDrivesTheFaderOutput()
        {
            var spec = _content.CreateObject(ApSlider.Type);
            var slider = _runtimeContent.Create(spec);
            var block = _design.CreateDesignTimeBlock(ApSliderBlock.Type, 0, 0, _tab, spec.ID.ToString(), Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
            WaitFor(() => _runtime.FindBlock(block.Id) != null);

            // A user moves the fader on the panel.
            slider.SetPropertyValue(ApSlider.PropertyFaderValue, 42.5);
            WaitFor(() => Equals(RuntimeValue(block, ApSliderBlock.Output.Identifier), 42.5));
            Assert.Equal(42.5, RuntimeValue(block, ApSliderBlock.Output.Identifier));
        }

        [Fact]
        public void AValueAtTheInputMovesThePanelFaderButIsNotEchoedOnTheOutput()
        {
            var spec = _content.CreateObject(ApSlider.Type);
            var slider = _runtimeContent.Create(spec);
            var block = _design.CreateDesignTimeBlock(ApSliderBlock.Type, 0, 0, _tab, spec.ID.ToString(), Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
            var math = _design.CreateDesignTimeBlock(MathBlock.Type, 0, 0, _tab, null, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
            math.GetProperty(MathBlock.Formula).Value = "x0";
            var x0 = math.InterchangeableInputs.First(i => i.Identifier == "x0");
            x0.CurrentContentType = InterchangeableInputType.Property;
            math.GetPort(MathBlock.ResultOutPort).Connect(block.GetPort(ApSliderBlock.Input));
            WaitFor(() => _runtime.FindBlock(block.Id)?.GetPortById(ApSliderBlock.Input.Identifier)?.Connections.Count > 0);
            // Subscribed after the block, so this handler sees the change after the block has handled it.
            var faderMoved = false;
            _runtimeContent.PropertyChanged += (sender, e) =>
            {
                if (e.Value.OwnerObject == slider && e.Value.Description == ApSlider.PropertyFaderValue && Equals(e.Value.Value, 30.0))
                {
                    Volatile.Write(ref faderMoved, true);
                }
            };
            ((IDesignTimeBlockProperty<double>)x0.CurrentContent).Value = 30.0;

            WaitFor(() => Volatile.Read(ref faderMoved));
            Assert.Equal(30.0, slider.GetProperty(ApSlider.PropertyFaderValue).Value);
            // "Changes from ActionPad only" is on by default: the workflow's own value stays off the output.
            Assert.NotEqual(30.0, RuntimeValue(block, ApSliderBlock.Output.Identifier));
        }
    }
}
