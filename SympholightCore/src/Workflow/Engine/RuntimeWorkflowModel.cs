/*
 * Keeps a workflow's live runtime blocks by id and the factories that build them by block type,
 * and turns timer ticks into a periodic event on a fixed grid. Create builds blocks through a
 * registered factory and only then adds them to the model, while Remove and Clear destroy them.
 * The scheduler's activity drives the timer: it starts when the scheduler becomes active and stops
 * when it goes inactive. Blocks report property changes and model updates through
 * FirePropertyChanged and FireModelUpdateEnded, which pass them to subscribers. Three separate
 * locks guard the block map, the factory map and the two event delegates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using log4net;
using Torverex.Base;
using Torverex.Base.Timing;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal;
using Torverex.Contracts.Internal.Common;
using SympholightCore.Workflow.Model;
using ITimer = Torverex.Base.Timing.ITimer;

namespace SympholightCore.Workflow.Engine
{
    public sealed class RuntimeWorkflowModel : IRuntimeWorkflowModelInternal, IDisposable
    {
        public const long TimerIntervalMicros = 100 * 1000; // call every 100ms



        private readonly ITimer _timer;
        private readonly WorkflowScheduler _scheduler;
        private readonly IPlatformFeatures _platformFeatures;

        /// <summary>
        /// _internalsLock guards _blocks and also keeps scheduling calls from overlapping block
        /// creation, removal and clearing; _factoriesLock guards only _factories; _eventLock guards
        /// only the two delegate fields below.
        /// </summary>
        private readonly object _internalsLock = new object();
        private readonly object _factoriesLock = new object();
        private readonly object _eventLock = new object();

        private readonly Dictionary<IBlockType, RuntimeBlockFactory> _factories = new Dictionary<IBlockType, RuntimeBlockFactory>();
        private readonly Dictionary<Guid, RuntimeBlock> _blocks = new Dictionary<Guid, RuntimeBlock>();

        private readonly ILog _notifier = LogManager.GetLogger("Notify", "Workflow Designer");

        private EventHandler<ValueEventArgs<RuntimeBlockProperty>> _propertyChanged;
        private EventHandler<EventArgs> _modelUpdated;

        /// <summary>
        /// Microsecond timestamp of the next periodic event; it advances in whole steps of
        /// TimerIntervalMicros, so events stay on a fixed grid and don't drift with tick jitter.
        /// </summary>
        private long _nextInterval;

        public RuntimeWorkflowModel(WorkflowScheduler scheduler, IPlatformFeatures platformFeatures)
        {
            _platformFeatures = platformFeatures;

            _scheduler = scheduler;

            Blocks = new ReadOnlyDictionary<Guid, RuntimeBlock>(_blocks);

            _timer = IoC.Get<ITimer>();
            // Ticks only poll; HandleTimerElapsed compares the clock with _nextInterval to decide
            // whether an event is due, so the tick period bounds how late an event can fire.
            _timer.Period = 25;
            _timer.Tick += HandleTimerElapsed;

            _nextInterval = HighResolutionCounter.Microseconds + TimerIntervalMicros;

            // The constructor doesn't start the timer; it runs only after the scheduler reports
            // that it has become active.
            _scheduler.IsActiveChanged += HandleSchedulerIsActiveChanged;
        }

        public void Dispose()
        {
            // Unsubscribing first means a later activity change can't start a timer that is being
            // disposed.
            _scheduler.IsActiveChanged -= HandleSchedulerIsActiveChanged;

            (_timer as IDisposable)?.Dispose();
        }

        IEnumerable<IRuntimeBlockInternal> IRuntimeWorkflowModelInternal.Blocks => Blocks.Values;

        /// <summary>
        /// Read-only wrapper over _blocks that shows later additions and removals; reading it
        /// doesn't take _internalsLock.
        /// </summary>
        public ReadOnlyDictionary<Guid, RuntimeBlock> Blocks { get; }

        public event EventHandler<ValueEventArgs<RuntimeBlockProperty>> PropertyChanged
        {
            add
            {
                // Custom accessors let the Fire methods copy the delegate under the same lock and
                // invoke it outside, so handlers never run while _eventLock is held.
                lock (_eventLock)
                {
                    _propertyChanged += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _propertyChanged -= value;
                }
            }
        }

        public IEnumerable<RuntimeBlockFactory> Factories
        {
            get
            {
                // The lock is held for the whole enumeration, until the enumerator finishes or is
                // disposed, so factory registration on other threads waits until the caller stops
                // iterating.
                lock (_factoriesLock)
                {
                    foreach (var factory in _factories.Values)
                    {
                        yield return factory;
                    }
                }
            }
        }

        public IEnumerable<IBlockType> RegisteredTypes
        {
            get
            {
                lock (_factoriesLock)
                {
                    foreach (var type in _factories.Keys)
                    {
                        yield return type;
                    }
                }
            }
        }

        public bool WorkflowPaused => !_scheduler.IsActive;

        public event EventHandler<EventArgs> ModelUpdated
        {
            add
            {
                lock (_eventLock)
                {
                    _modelUpdated += value;
                }
            }
            remove
            {
                lock (_eventLock)
                {
                    _modelUpdated -= value;
                }
            }
        }

        /// <summary>
        /// Raised from the timer tick with the scheduled microsecond time of the interval, not the
        /// time the tick happened; unlike the other events, it isn't guarded by _eventLock.
        /// </summary>
        public event EventHandler<long> PeriodicEventOccurred;

        public void Clear()
        {
            lock (_internalsLock)
            {
                // Destroys blocks from a copy of the list so Destroy can touch the model without
                // breaking this loop; the map is emptied only after every block has been
                // destroyed.
                var blocksToClear = new List<RuntimeBlock>(_blocks.Values);
                foreach (var block in blocksToClear)
                {
                    block.Destroy();
                }
                _blocks.Clear();
            }
        }

        public RuntimeBlock Create(RuntimeBlockFactory factory, INotifyInitialized notifyInitialized, Guid id, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            RuntimeBlock result = null;
            // A null factory, or a factory that returns null, yields null and nothing is added; a
            // duplicate id makes Dictionary.Add throw ArgumentException.
            if (factory != null)
            {
                result = factory.CreateRuntimeBlock(this, notifyInitialized, id, designTimeBlockIdentifier, scheduleMode, scheduleInstance);
                if (result != null)
                {
                    lock (_internalsLock)
                    {
                        _blocks.Add(id, result);
                    }
                }
            }

            return result;
        }

        public RuntimeBlock Create(INotifyInitialized notifyInitialized, IBlockType type, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
        {
            RuntimeBlock result = null;

            // An unregistered type yields a null factory and therefore a null result.
            var factory = FindFactory(type);
            if (factory != null)
            {
                result = Create(factory, notifyInitialized, blockId, designTimeBlockIdentifier, scheduleMode, scheduleInstance);
            }

            return result;
        }

        public void Remove(RuntimeBlock block)
        {
            lock (_internalsLock)
            {
                // Destroy runs only when the block was still registered, so removing the same
                // block twice destroys it once.
                if (_blocks.Remove(block.Id))
                {
                    block.Destroy();
                }
            }
        }

        public void RegisterBlockFactory(RuntimeBlockFactory factory)
        {
            lock (_factoriesLock)
            {
                // Each manufactured type may have one factory; registering a second one for the
                // same type throws rather than replacing the first.
                if (_factories.ContainsKey(factory.ManufacturedType))
                {
                    throw new ArgumentException("Given BlockTypeFactory is already registered.");
                }

                _factories[factory.ManufacturedType] = factory;
            }
        }

        public void UnRegisterBlockFactory(RuntimeBlockFactory factory)
        {
            lock (_factoriesLock)
            {
                // Removal is keyed by the manufactured type alone, so whatever factory is
                // registered for that type is removed, even if it is a different instance from the
                // argument.
                _factories.Remove(factory.ManufacturedType);
            }
        }

        public RuntimeBlockFactory FindFactory(IBlockType type)
        {
            lock (_factoriesLock)
            {
                _factories.TryGetValue(type, out var result);
                return result;
            }
        }

        public RuntimeBlock FindBlock(Guid id)
        {
            lock (_internalsLock)
            {
                _blocks.TryGetValue(id, out var result);
                return result;
            }
        }

        IRuntimeBlockInternal IRuntimeWorkflowModelInternal.FindBlock(Guid id)
        {
            return FindBlock(id);
        }

        public bool ScheduleBlock(RuntimeBlock block)
        {
            lock (_internalsLock)
            {
                return _scheduler.ScheduleBlock(block);
            }
        }

        public bool ScheduleBlocks(IList<RuntimeBlock> blocks)
        {
            lock (_internalsLock)
            {
                return _scheduler.ScheduleBlocks(blocks);
            }
        }

        internal void FirePropertyChanged(RuntimeBlockProperty property)
        {
            EventHandler<ValueEventArgs<RuntimeBlockProperty>> h;
            lock (_eventLock)
            {
                // Only the delegate copy is taken under the lock; handlers added or removed while
                // it is being invoked take effect from the next notification.
                h = _propertyChanged;
            }
            h?.Invoke(this, new ValueEventArgs<RuntimeBlockProperty>(property));
        }

        internal void FireModelUpdateEnded()
        {
            EventHandler<EventArgs> h;
            lock (_eventLock)
            {
                h = _modelUpdated;
            }
            h?.Invoke(this, EventArgs.Empty);
        }

        internal void NotifyEndlessWorkflowLoop(RuntimeBlock source)
        {
            // Launch thread in order to avoid freze in visual threat.
            new Thread(delegate()
            {
                // On the new thread the scheduler is paused first, then the error is shown and the
                // warning logged; the calling thread doesn't wait for any of these.
                _scheduler.Pause();

                _platformFeatures.VisualizeError(true);

                _notifier.Warn("There seems to be an endless loop in your Workflow. Executing Workflow blocks has been suspended. Please check the block " + source.DisplayName + " in the Workflow Designer. Afterwards, continue the execution by pressing the play button.");
            }).Start();
        }

        private void HandleSchedulerIsActiveChanged(object sender, ValueEventArgs<bool> e)
        {
            // e.Value is the scheduler's new active state.
            if (e.Value)
            {
                _timer.Start();
            }
            else
            {
                _timer.Stop();
            }
        }

        private void HandleTimerElapsed(object sender, EventArgs e)
        {
            long now = HighResolutionCounter.Microseconds;
            if (now >= _nextInterval)
            {
                // The event carries the boundary time, not now: with _nextInterval at 1,000,000 µs
                // and a tick at 1,250,000 µs, the event reports 1,000,000.
                PeriodicEventOccurred?.Invoke(this, _nextInterval);

                // Reading the clock again counts the time spent in handlers; the loop then skips
                // every boundary already passed: in the example, _nextInterval moves to 1,100,000
                // and 1,200,000 and stops at 1,300,000, so missed intervals raise no catch-up
                // events.
                now = HighResolutionCounter.Microseconds;
                while (now > _nextInterval)
                {
                    _nextInterval += TimerIntervalMicros;
                }
            }
        }
    }
}
