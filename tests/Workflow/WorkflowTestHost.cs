using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model;

namespace Torverex.Tests.Workflow
{
    /// <summary>
    /// A workflow joined as the console joins it: a design-time model mirrored into the runtime
    /// model by the runtime updater and run by the workflow scheduler, with the block factories
    /// that a test registers, and the helpers the workflow tests share.
    /// </summary>
    /// <remarks>
    /// The engine keeps static state (the container, the block type registry), so the workflow test
    /// classes share one collection ("IoC") and do not run in parallel.
    /// </remarks>
    public sealed class WorkflowTestHost : IDisposable
    {
        private readonly WorkflowScheduler _scheduler = new WorkflowScheduler();
        private readonly WorkflowRuntimeUpdater _updater;
        private bool _stopped;

        /// <summary>
        /// Registers each pair of design-time and runtime factory, in the order given, and starts the scheduler.
        /// </summary>
        public WorkflowTestHost(params (DesignTimeBlockFactory Design, RuntimeBlockFactory Runtime)[] factories)
            : this(design => factories)
        {
        }

        /// <summary>
        /// As above, for factories that need the design-time model.
        /// </summary>
        public WorkflowTestHost(Func<DesignTimeWorkflowModel, IEnumerable<(DesignTimeBlockFactory Design, RuntimeBlockFactory Runtime)>> factories)
        {
            Design = new DesignTimeWorkflowModel();
            Runtime = new RuntimeWorkflowModel(_scheduler, null);
            _updater = new WorkflowRuntimeUpdater(Design, Runtime, true);
            foreach (var factory in factories(Design))
            {
                Design.RegisterBlockFactory(factory.Design);
                Runtime.RegisterBlockFactory(factory.Runtime);
            }
            _scheduler.Initialize();
            Tab = Design.CreateTab("Main").TabIdentifier;
        }

        public DesignTimeWorkflowModel Design { get; }

        public RuntimeWorkflowModel Runtime { get; }

        /// <summary>
        /// The tab the blocks are placed on.
        /// </summary>
        public Guid Tab { get; }

        /// <summary>
        /// Places a block on the tab, targeting <paramref name="targetId"/> where the block acts on an object.
        /// </summary>
        public IDesignTimeBlock Create(IBlockType type, string targetId = null)
        {
            return Design.CreateDesignTimeBlock(type, 0, 0, Tab, targetId, Guid.NewGuid(), WorkflowScheduleModes.Automatic, Guid.Empty);
        }

        /// <summary>
        /// The current value of a data port of the block's runtime twin; null while the block or port is not there.
        /// </summary>
        public object RuntimeValue(IDesignTimeBlock block, string portId)
        {
            var port = Runtime.FindBlock(block.Id)?.GetPortById(portId) as RuntimeDataPort;
            return port?.CurrentValue;
        }

        /// <summary>
        /// Waits until the condition holds, at most the given seconds; the caller asserts afterwards.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 5)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition() && DateTime.UtcNow < until)
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Switches an interchangeable input to its property and sets the property's value.
        /// </summary>
        public static void SetInputProperty<T>(IDesignTimeBlock block, string identifier, T value)
        {
            InputProperty<T>(block, identifier).Value = value;
        }

        /// <summary>
        /// Switches an interchangeable input to its property and returns the property.
        /// </summary>
        public static IDesignTimeBlockProperty<T> InputProperty<T>(IDesignTimeBlock block, string identifier)
        {
            var input = block.InterchangeableInputs.First(i => i.Identifier == identifier);
            input.CurrentContentType = InterchangeableInputType.Property;
            return (IDesignTimeBlockProperty<T>)input.CurrentContent;
        }

        /// <summary>
        /// Stops the scheduler and disposes the runtime model, once; for tests that clean up more in between.
        /// </summary>
        public void Stop()
        {
            if (_stopped)
            {
                return;
            }
            _stopped = true;
            _scheduler.Deinitialize();
            Runtime.Dispose();
        }

        public void Dispose()
        {
            Stop();
            // Also stops the licence checks that the container starts.
            Torverex.Base.IoC.Dispose();
        }
    }
}
