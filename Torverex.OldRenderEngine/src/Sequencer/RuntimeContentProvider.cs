using System;
using System.Linq;

using Torverex.Content.Model;
using Torverex.Contracts.Content;
using Torverex.Contracts.Providers;
using Torverex.OldRenderEngine.Effects;

namespace Torverex.OldRenderEngine.Sequencer
{
	/// <summary>
	/// Utility class to access the content in the <see cref="RuntimeContent"/>
	/// parameter passed to its constructor. This class is provided for ease of use.
	/// </summary>
	public class RuntimeContentProvider : IRuntimeContentProvider
	{
		#region Fields

		/// <summary>
		/// Never null after construction. Every member queries it again on each call, so results
		/// follow the content's current state.
		/// </summary>
		private readonly RuntimeContent runtimeContent;

		#endregion // Fields

		#region Constructors

		/// <summary>
		/// Initializes the RuntimeContentProvider object by storing references
		/// to the RuntimeContent object that should be managed by the object.
		/// </summary>
		/// <param name="runtimeContent">
		/// The RuntimeContent object that should be managed by the object.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// The specified <paramref name="runtimeContent"/> parameter is
		/// a null reference.
		/// </exception>
		public RuntimeContentProvider(RuntimeContent runtimeContent)
		{
			if (runtimeContent == null)
			{
				throw new ArgumentNullException("Default RuntimeContentProvider class does not accept a "
											  + "null RuntimeContent object as parameter.");
			}
			this.runtimeContent = runtimeContent;
		}

		#endregion // Constructors

		#region IRuntimeContentProvider Implementation

		public ISequence GetSequence(string identifier)
		{
			var runtimeContentObject = this.runtimeContent.GetObjectByIdentifier(identifier);
			// An object that is not an ISequence yields null rather than an exception.
			var sequence = runtimeContentObject as ISequence;

			return sequence ?? null;
		}

		public ISequence[] Sequences
		{
			get
			{
				// Each read builds a new array. Any instance that is not an ISequence becomes a
				// null entry.
				return this.runtimeContent.GetAllInstances(Sequence.Class).ConvertAll(b => b as ISequence).ToArray();
			}
		}

		/// <inheritdoc />
		public IMutexGroup GetMutexGroup(int id)
		{
			// Id 0 is treated as no group and returns null without scanning.
			if (id == 0)
			{
				return null;
			}
			// This is a linear scan, so the first group with a matching id wins.
			foreach (IMutexGroup mutexGroup in this.runtimeContent.GetAllInstances(MutexGroup.Class).ConvertAll(b => b as IMutexGroup))
			{
				if (mutexGroup.MutexGroupId == id)
				{
					return mutexGroup;
				}
			}
			return null;
		}

		public IMutexGroup[] MutexGroups
		{
			get
			{
				return this.runtimeContent.GetAllInstances(MutexGroup.Class).ConvertAll(b => b as IMutexGroup).ToArray();
			}
		}


		#endregion // IRuntimeContentProvider Implementation

		#region Public Member Functions

		/// <summary>
		/// Sets or gets the player grand master level. This function
		/// actually sets or retrieves the ShowInformation content item opacity
		/// </summary>
		/// <value>
		/// The value passed is the master level. Values range from 0.0 to 100.0.
		/// Values outside this range are clamped to it.
		/// </value>
		/// <returns>
		/// Get: The value returned is the player's grand master
		///		 level. This is a value in the range 0.0 to 100.0
		///	</returns>
		/// <remarks>
		/// 
		/// The opacity is a display property that the sequencer can be adjusted at runtime
		/// to set the device to act as if it only has X% of its power.  50% equates to
		/// intensities in the renderer being halved.
		/// 
		/// NOTE: ShowInformation is expected to be a loaded singleton type in the content
		/// </remarks>
		public float GrandMaster
		{
			get
			{
				// Only the first ShowInformation instance is read or written; any others are
				// ignored.
				var showInfo = this.runtimeContent.GetAllInstances(ShowInformation.Class).FirstOrDefault();
				if (showInfo == null)
				{
					throw new NullReferenceException("Could not locate ShowInformation singleton content item.");
				}
				return showInfo.GetPropertyValue(ShowInformation.PropertyOpacity);
			}
			set
			{
				var showInfo = this.runtimeContent.GetAllInstances(ShowInformation.Class).FirstOrDefault();
				if (showInfo != null)
				{
					// Clamping keeps the level within 0 to 100: -5 stores 0, 150 stores 100, and
					// 42.5 is stored unchanged.
					float val = value;

					// Make sure it is in the right range.
					if (value < 0)
					{
						val = 0;
					}
					else if (value > 100)
					{
						val = 100;
					}

					// Set the value.
					showInfo.SetPropertyValue(ShowInformation.PropertyOpacity, val);
				}
				else
				{
					throw new NullReferenceException("Could not locate ShowInformation singleton content item.");
				}
			}
		}

		#endregion // Public Member Functions
	}
}
