using Torverex.Base.Collections;
using Torverex.Contracts.Internal.Common;
using SympholightCore.Workflow.Model;
using System;
using System.Collections.Generic;
using System.Threading;

namespace SympholightCore.Workflow.Engine
{
    /// <summary>
    /// Runs ready blocks one at a time on a dedicated thread. The ready list is a dependency graph,
    /// and only its roots may run. Blocks scheduled while stopped are kept only when a port opts
    /// into resuming after a pause.
    /// </summary>
    internal sealed class WorkflowSchedulerThread : IDisposable
    {
        private readonly object _blockListLock = new object();
        private readonly Graph<RuntimeBlock> _blockReadyList = new Graph<RuntimeBlock>(withReset: false);
        private readonly ManualResetEvent _blockAddedEvent = new ManualResetEvent(false);
        /// <summary>
        /// Touched only by Start and ScheduleAtResume, outside the list lock, so those calls must
        /// come from one thread.
        /// </summary>
        private readonly HashSet<RuntimeBlock> _blocksScheduledDuringPause = new HashSet<RuntimeBlock>();

        private Thread? _workflowSchedulerThread;
        private RuntimeBlock? _currentBlock;
        /// <summary>
        /// The block being run, until its node leaves the ready list. Scheduling it from another
        /// thread in that time finds the node still listed and adds nothing, so the request is
        /// remembered here and the block is listed again when the node is released.
        /// </summary>
        private RuntimeBlock? _runningBlock;
        private bool _runningBlockScheduledAgain;
        /// <summary>
        /// Volatile so the worker loop sees Stop's write without taking the lock.
        /// </summary>
        private volatile bool _isActive;

        public void Dispose()
        {
            _blockAddedEvent.Dispose();
        }

        public bool IsActive => _isActive;

        public event EventHandler<ValueEventArgs<bool>>? IsActiveChanged;

        public void Start()
        {
            if (!_isActive)
            {
                // Set before the worker starts, or its first loop check would find it false and it
                // would exit at once.
                _isActive = true;
                _workflowSchedulerThread = new Thread(RunWorkflowScheduler)
                {
                    Name = "Workflow Scheduler Thread"
                };
                _workflowSchedulerThread.Start();
                IsActiveChanged?.Invoke(this, new ValueEventArgs<bool>(true));

                // Resume what was scheduled during the pause.
                foreach(var block in _blocksScheduledDuringPause)
                {
                    // Runs after the worker is live, so blocks these calls schedule go to the
                    // ready list rather than back into the pause set.
                    block.ResumeAfterPause();
                }

                _blocksScheduledDuringPause.Clear();
            }
        }

        public void Stop()
        {
            if (_isActive)
            {
                _isActive = false;
                // Aborts the block being run, so Join below does not wait for it to finish.
                _currentBlock?.RequestAbort();
                // Wakes a worker blocked in WaitOne so it can see the inactive flag and exit.
                _blockAddedEvent.Set();
                lock (_blockListLock)
                {
                    // Pending blocks are dropped rather than kept; only blocks that arrive while
                    // stopped and have a resume port come back on Start.
                    _blockReadyList.Clear(); // Stop executing blocks and start again later
                }
                // Waits for the worker to exit, so the list has no concurrent writers once Stop
                // returns. Calling Stop from the worker itself would deadlock.
                _workflowSchedulerThread!.Join();
                _workflowSchedulerThread = null;
                IsActiveChanged?.Invoke(this, new ValueEventArgs<bool>(false));
            }
        }

        internal bool ScheduleBlock(RuntimeBlock block)
        {
            if (_isActive)
            {
                lock (_blockListLock)
                {
                    NoteScheduleOfRunningBlock(block);
                    _blockReadyList.Add(block);
                    _blockAddedEvent.Set();
                }
            }
            else
            {
                // Special case: If block needs to start after the pause, add it to the post pause list.
                ScheduleAtResume(block);
            }
            // Returns false while stopped even when the block was kept for resume.
            return _isActive;
        }

        /// <summary>
        /// An empty list schedules nothing and does not signal the worker, but still returns true
        /// while active.
        /// </summary>
        internal bool ScheduleBlocks(IList<RuntimeBlock> blocks)
        {
            if (_isActive)
            {
                lock (_blockListLock)
                {
                    var scheduled = false;
                    for (var i = 0; i < blocks.Count; i++)
                    {
                        NoteScheduleOfRunningBlock(blocks[i]);
                        _blockReadyList.Add(blocks[i]);
                        scheduled = true;
                    }

                    if (scheduled)
                    {
                        _blockAddedEvent.Set();
                    }
                }
            }
            else
            {
                // Special case: If block needs to start after the pause, add it to the post pause list.
                for (var i = 0; i < blocks.Count; i++)
                {
                    ScheduleAtResume(blocks[i]);
                }
            }
            return _isActive;
        }

        private void RunWorkflowScheduler()
        {
            while (_isActive)
            {
                Graph<RuntimeBlock>.GraphNode? block = null;
                // Reset comes before the root check, so a Set that lands between the check and
                // WaitOne is not lost.
                _blockAddedEvent.Reset();
                // Dequeue next block available for execution
                do
                {
                    lock (_blockListLock)
                    {
                        if (_blockReadyList.Roots.Count > 0)
                        {
                            block = _blockReadyList.Roots[0];
                        }
                    }

                    // Keep waiting until a root is found
                    if (block == null && _isActive)
                    {
                        _blockAddedEvent.WaitOne();
                    }
                    // Stop waiting when the scheduler has been stopped
                    if (!_isActive)
                    {
                        break;
                    }
                } while (block == null);

                // Block loop. As long there are blocks that are waiting 
                // for execution try to execute them
                while (_isActive && block != null)
                {
                    List<RuntimeBlock>? scheduledBlocksList;
                    _currentBlock = block.NodeObject;
                    lock (_blockListLock)
                    {
                        _runningBlock = block.NodeObject;
                        _runningBlockScheduledAgain = false;
                    }
                    // The out list holds blocks this block needs to run before it;
                    // hasActiveActivity asks for the block to be queued again.
                    var scheduled = block.NodeObject.Run(out scheduledBlocksList, out var hasActiveActivity);
                    _currentBlock = null;
                    // When there are new blocks back, queue them before the successors
                    if (scheduledBlocksList != null && scheduledBlocksList.Count > 0)
                    {
                        lock (_blockListLock)
                        {
                            // Links the new blocks ahead of this node, so the graph yields them
                            // first and this block runs again after them.
                            if (_blockReadyList.AddPredecessors(block, scheduledBlocksList))
                            {
                                // At least one predecessor was added, so don't remove the connection to the
                                // current block, but leave the block active so it will be rerun when all
                                // predecessors has run
                                block = _blockReadyList.Roots[0];
                            }
                            else
                            {
                                // No predecessor was added, so the block is released
                                ReleaseRunBlock(block);
                                // Assumes the graph still has a root after the removal.
                                block = _blockReadyList.Roots[0];
                            }
                        }
                    }
                    else if (!scheduled)
                    {
                        lock (_blockListLock)
                        {
                            // Release block
                            ReleaseRunBlock(block);

                            // Check if block should live on
                            if (hasActiveActivity)
                            {
                                // Queues the block again at the end, then repeats the loop with
                                // the first root of the graph.
                                ScheduleBlock(block.NodeObject);
                                block = _blockReadyList.Roots.Count > 0 ? _blockReadyList.Roots[0] : null;
                                continue;
                            }

                            block = null;
                            if (_blockReadyList.Roots.Count > 0)
                            {
                                // Start from the top, there might be other blocks
                                // that should be started first
                                block = _blockReadyList.Roots[0];
                            }
                        }
                    }
                    else
                    {
                        // A block that returns scheduled ends the inner loop, so the outer loop
                        // waits for the next root.
                        lock (_blockListLock)
                        {
                            ReleaseRunBlock(block);
                            if (hasActiveActivity)
                            {
                                ScheduleBlock(block.NodeObject);
                            }
                        }
                        block = null;
                    }
                }
            }
        }

        private void NoteScheduleOfRunningBlock(RuntimeBlock block)
        {
            if (block == _runningBlock && Thread.CurrentThread != _workflowSchedulerThread)
            {
                _runningBlockScheduledAgain = true;
            }
        }

        /// <summary>
        /// Removes the node of the block just run from the ready list (under the list lock) and
        /// lists the block again if another thread scheduled it since its run began.
        /// </summary>
        private void ReleaseRunBlock(Graph<RuntimeBlock>.GraphNode node)
        {
            _blockReadyList.Remove(node);
            if (_runningBlockScheduledAgain)
            {
                _blockReadyList.Add(node.NodeObject);
                _blockAddedEvent.Set();
            }
            _runningBlock = null;
            _runningBlockScheduledAgain = false;
        }

        /// <summary>
        /// A block with no port carrying the resume attribute is dropped while paused. The set
        /// ignores duplicates.
        /// </summary>
        private void ScheduleAtResume(RuntimeBlock block)
        {
            for (var i = 0; i < block.Ports.Count; i++)
            {
                var port = block.Ports[i];
                if (port.HasAttribute(ResumeAfterPauseBehaviorPortAttribute.AttributeID))
                {
                    _blocksScheduledDuringPause.Add(block);
                    return;
                }
            }
        }
    }
}
