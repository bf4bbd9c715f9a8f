using System;
using System.IO;
using System.Reflection;
using SympholightCore.ActionPad;
using SympholightCore.Workflow.Blocks.ActionPad.Engine;
using SympholightCore.Workflow.Blocks.ActionPad.Model;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Engine;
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
            _runtimeContent.Register(new ApPasswordTextFactory());
            _runtimeContent.Register(new ApEditTextFactory());
            var showFileManager = DispatchProxy.Create<IShowFileManager, NoShowFileManager>();
            var engineCore = DispatchProxy.Create<IEngineCoreInternal, NoShowFileManager>();
            _host = new WorkflowTestHost(design => [
                (new ApToggleButtonDesignTimeBlockFactory(_content, design), new ApToggleButtonRuntimeBlockFactory(_runtimeContent, design)),
                (new ApPasswordTextDesignTimeBlockFactory(_content, design), new ApPasswordTextRuntimeBlockFactory(_runtimeContent, design, showFileManager, engineCore)),
                (new ApEditTextDesignTimeBlockFactory(_content, design), new ApEditTextRuntimeBlockFactory(_runtimeContent, design, showFileManager, engineCore))]);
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

        [Fact]
        public void APanelEntryStampedBeforeTheLastOneIsDropped()
        {
            var passwordSpec = _content.CreateObject(ApPasswordText.Type);
            var password = _runtimeContent.Create(passwordSpec);
            var passwordBlock = _host.Create(ApPasswordTextBlock.Type, passwordSpec.ID.ToString());
            var textSpec = _content.CreateObject(ApEditText.Type);
            var text = _runtimeContent.Create(textSpec);
            var textBlock = _host.Create(ApEditTextBlock.Type, textSpec.ID.ToString());
            WaitFor(() => _host.Runtime.FindBlock(passwordBlock.Id) != null && _host.Runtime.FindBlock(textBlock.Id) != null);

            // Each panel entry is sent as "<timestamp>_<value>"; the second one is stamped earlier the same day.
            password.SetPropertyValue(ApPasswordText.PropertyPassword, "2026-03-02T10:30:00_new");
            text.SetPropertyValue(ApEditText.PropertyText, "2026-03-02T10:30:00_new");
            WaitFor(() => Equals(_host.RuntimeValue(passwordBlock, ApPasswordTextBlock.TextOut.Identifier), "new") && Equals(_host.RuntimeValue(textBlock, ApEditTextBlock.TextOut.Identifier), "new"));
            password.SetPropertyValue(ApPasswordText.PropertyPassword, "2026-03-02T09:00:00_old");
            text.SetPropertyValue(ApEditText.PropertyText, "2026-03-02T09:00:00_old");

            Assert.Equal("new", _host.RuntimeValue(passwordBlock, ApPasswordTextBlock.TextOut.Identifier));
            Assert.Equal("new", _host.RuntimeValue(textBlock, ApEditTextBlock.TextOut.Identifier));
        }
    }
}
