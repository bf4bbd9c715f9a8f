/*
 * Builds a tree of engine task steps in which each node carries a task type, start parameters, its
 * own step id and the id of the step to jump to next. AddChild links each child back to its
 * parent, so any node can walk up to the root and search the whole tree by id. OnStart and
 * OnFinish are empty hooks; FastScanBranchTaskNode overrides OnFinish to pick its jump target from
 * the owner's fast-scan results.
 */
using A;
using Torverex.Dali;
using Torverex.Dali.Engine;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Torverex.Dali.Model
{
	/// <summary>
	/// Ein Knoten im Ablaufbaum der Engine-Tasks.
	/// </summary>
	internal class DaliEngineTaskNode
	{
		Torverex.Devices.Contracts.Internal.Dali.Engine.EngineTaskType taskType;

		DaliEngineTaskNode.TaskId jumpToId;

		private DaliEngineTaskNode.TaskId id;

		private JW.ZW startParams;

		private DaliEngineTaskNode parent;

		public readonly List<DaliEngineTaskNode> Children;

		public Torverex.Devices.Contracts.Internal.Dali.Engine.EngineTaskType TaskType
		{
			get
			{
				return this.taskType;
			}
			set
			{
				this.taskType = value;
			}
		}

		public DaliEngineTaskNode.TaskId JumpToId
		{
			get
			{
				return this.jumpToId;
			}
			set
			{
				this.jumpToId = value;
			}
		}

		public DaliEngineTaskNode.TaskId Id
		{
			get
			{
				return this.id;
			}
			set
			{
				this.id = value;
			}
		}

		public JW.ZW StartParams
		{
			get
			{
				return this.startParams;
			}
			set
			{
				this.startParams = value;
			}
		}

		public DaliEngineTaskNode Parent
		{
			get
			{
				return this.parent;
			}
			set
			{
				this.parent = value;
			}
		}

		internal DaliEngineTaskNode(DaliEngineTaskNode.TaskId id, DaliEngineTaskNode.TaskId jumpToId, Torverex.Devices.Contracts.Internal.Dali.Engine.EngineTaskType taskType, JW.ZW startParams)
		{
			this.Children = new List<DaliEngineTaskNode>();
			this.Parent = null;
			this.Id = id;
			this.JumpToId = jumpToId;
			this.TaskType = taskType;
			this.StartParams = startParams;
		}

		public DaliEngineTaskNode FindChild(DaliEngineTaskNode.TaskId taskId)
		{
			// Searches depth-first in insertion order and returns the first match, skipping null
			// entries; the node the search is called on is never compared with the id itself.
			for (int i = 0; i < this.Children.Count; i++)
			{
				DaliEngineTaskNode item = this.Children[i];
				if (item != null)
				{
					if (item.Id == taskId)
					{
						return item;
					}
					DaliEngineTaskNode found = item.FindChild(taskId);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}

		public DaliEngineTaskNode AddChild(DaliEngineTaskNode child)
		{
			this.Children.Add(child);
			// No check is made for duplicates or for an existing parent, so a node added under two
			// parents is listed under both while its Parent points to the last one.
			child.Parent = this;
			return child;
		}

		public DaliEngineTaskNode FindInTree(DaliEngineTaskNode.TaskId taskId)
		{
			// FindChild checks only descendants, so the root node itself is never returned, even
			// when its Id matches.
			return this.GetRoot().FindChild(taskId);
		}

		public DaliEngineTaskNode GetRoot()
		{
			if (this.Parent != null)
			{
				return this.Parent.GetRoot();
			}
			return this;
		}

		public virtual void OnStart()
		{
		}

		public virtual void OnFinish()
		{
		}

		internal enum TaskId
		{
			/// <summary>
			/// None is -1, so Step0 through Step10 have the values 0 through 10.
			/// </summary>
			None = -1,
			Step0,
			Step1,
			Step2,
			Step3,
			Step4,
			Step5,
			Step6,
			Step7,
			Step8,
			Step9,
			Step10
		}
	}

	/// <summary>
	/// Verzweigt abhängig davon, ob beim Schnellscan Geräte gefunden wurden.
	/// </summary>
	internal sealed class FastScanBranchTaskNode : DaliEngineTaskNode
	{
		private readonly YBA owner;

		public FastScanBranchTaskNode(DaliEngineTaskNode.TaskId id, Torverex.Devices.Contracts.Internal.Dali.Engine.EngineTaskType taskType, JW.ZW startParams, YBA owner) : base(id, DaliEngineTaskNode.TaskId.None, taskType, startParams)
		{
			this.owner = owner;
		}

		public override void OnStart()
		{
		}

		public override void OnFinish()
		{
			// Any entry in the fast-scan dictionary sends the flow to Step7, and an empty
			// dictionary sends it to Step3; until OnFinish runs, JumpToId keeps the None set by
			// the constructor.
			if (this.owner.Devices.FastScanDevicesDictionary.Any<KeyValuePair<int, DaliDeviceAddress>>())
			{
				this.JumpToId = DaliEngineTaskNode.TaskId.Step7;
				return;
			}
			this.JumpToId = DaliEngineTaskNode.TaskId.Step3;
		}
	}
}
