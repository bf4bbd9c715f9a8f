using System;
using System.IO;
using System.Reflection;
using System.Threading;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Engine;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Xunit;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// ActionPad blocks joined as the console joins them: a control of the show's content, its
    /// runtime object made by the ActionPad factory, and the workflow block that targets it.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksActionPadTests : IDisposable
    {
        private readonly WorkflowScheduler _scheduler = new WorkflowScheduler();
        private readonly RuntimeWorkflowModel _runtime;
        private readonly DesignTimeWorkflowModel _design;
        private readonly WorkflowRuntimeUpdater _updater;
        private readonly DesignTimeContent _content = new DesignTimeContent("Show");
        private readonly RuntimeContent _runtimeContent = new RuntimeContent();
        private readonly string _exportDirectory = Path.Combine(Path.GetTempPath(), "torverex-ap-wf-" + Guid.NewGuid().ToString("N"));
        private readonly Guid _tab;

        public BlocksActionPadTests()
        {
            // Image properties of the controls need a media library; any one will do.
            Torverex.Tests.Content.ContentTestSetup.Prepare();
            MediaImagePropertyType.Instance.MediaManager ??= new MediaManager(Path.Combine(_exportDirectory, "media"));
            var library = new ActionPadLibrary(_content, _runtimeContent, _exportDirectory);
            _runtimeContent.Register(new ApToggleButtonFactory(library, DispatchProxy.Create<IShowFileManager, NoShowFileManager>()));
            _design = new DesignTimeWorkflowModel();
            _runtime = new RuntimeWorkflowModel(_scheduler, null);
            _updater = new WorkflowRuntimeUpdater(_design, _runtime, true);
            _design.RegisterBlockFactory(new ApToggleButtonDesignTimeBlockFactory(_content, _design));
            _runtime.RegisterBlockFactory(new ApToggleButtonRuntimeBlockFactory(_runtimeContent, _design));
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

        /// <summary>
        /// The show has no show file manager here; its events are never raised.
        /// </summary>
        public class NoShowFileManager : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                return targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void)
                    ? Activator.CreateInstance(targetMethod.ReturnType)
                    : null;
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
        public void ToggleOnThePanelDrivesTheIsPressedOutput()
        {
            var spec = _content.CreateObject(ApToggleButton.Type);
            var button = _runtimeContent.Create(spec);
            var block = _design.CreateDesignTimeBlock(ApToggleButtonBlock.Type, 0, 0, _tab, spec.ID.ToString(), Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
            WaitFor(() => _runtime.FindBlock(block.Id) != null);

            // A user toggles the button on the panel.
            button.SetPropertyValue(ApToggleButton.PropertyToggleOnOffV2, ApToggleState.ToggleOn);
            WaitFor(() => Equals(RuntimeValue(block, ApToggleButtonBlock.IsPressedOut.Identifier), true));
            Assert.Equal(true, RuntimeValue(block, ApToggleButtonBlock.IsPressedOut.Identifier));

            button.SetPropertyValue(ApToggleButton.PropertyToggleOnOffV2, ApToggleState.ToggleOff);
            WaitFor(() => Equals(RuntimeValue(block, ApToggleButtonBlock.IsPressedOut.Identifier), false));
            Assert.Equal(false, RuntimeValue(block, ApToggleButtonBlock.IsPressedOut.Identifier));
        }
    }
}
