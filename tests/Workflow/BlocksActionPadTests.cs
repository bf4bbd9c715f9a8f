using System;
using System.IO;
using System.Reflection;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Engine;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Xunit;
using static Torverex.Tests.Workflow.WorkflowTestHost;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// ActionPad blocks joined as the console joins them: a control of the show's content, its
    /// runtime object made by the ActionPad factory, and the workflow block that targets it.
    /// </summary>
    [Collection("IoC")]
    public sealed class BlocksActionPadTests : IDisposable
    {
        private readonly DesignTimeContent _content = new DesignTimeContent("Show");
        private readonly RuntimeContent _runtimeContent = new RuntimeContent();
        private readonly string _exportDirectory = Path.Combine(Path.GetTempPath(), "torverex-ap-wf-" + Guid.NewGuid().ToString("N"));
        private readonly WorkflowTestHost _host;

        public BlocksActionPadTests()
        {
            // Image properties of the controls need a media library; any one will do.
            Torverex.Tests.Content.ContentTestSetup.Prepare();
            MediaImagePropertyType.Instance.MediaManager ??= new MediaManager(Path.Combine(_exportDirectory, "media"));
            var library = new ActionPadLibrary(_content, _runtimeContent, _exportDirectory);
            _runtimeContent.Register(new ApToggleButtonFactory(library, DispatchProxy.Create<IShowFileManager, NoShowFileManager>()));
            _host = new WorkflowTestHost(design => [(new ApToggleButtonDesignTimeBlockFactory(_content, design), new ApToggleButtonRuntimeBlockFactory(_runtimeContent, design))]);
        }

        public void Dispose()
        {
            _host.Dispose();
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

        [Fact]
        public void ToggleOnThePanelDrivesTheIsPressedOutput()
        {
            var spec = _content.CreateObject(ApToggleButton.Type);
            var button = _runtimeContent.Create(spec);
            var block = _host.Create(ApToggleButtonBlock.Type, spec.ID.ToString());
            WaitFor(() => _host.Runtime.FindBlock(block.Id) != null);

            // A user toggles the button on the panel.
            button.SetPropertyValue(ApToggleButton.PropertyToggleOnOffV2, ApToggleState.ToggleOn);
            WaitFor(() => Equals(_host.RuntimeValue(block, ApToggleButtonBlock.IsPressedOut.Identifier), true));
            Assert.Equal(true, _host.RuntimeValue(block, ApToggleButtonBlock.IsPressedOut.Identifier));

            button.SetPropertyValue(ApToggleButton.PropertyToggleOnOffV2, ApToggleState.ToggleOff);
            WaitFor(() => Equals(_host.RuntimeValue(block, ApToggleButtonBlock.IsPressedOut.Identifier), false));
            Assert.Equal(false, _host.RuntimeValue(block, ApToggleButtonBlock.IsPressedOut.Identifier));
        }
    }
}
