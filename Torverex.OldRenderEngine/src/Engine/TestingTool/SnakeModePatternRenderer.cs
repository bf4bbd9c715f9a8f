/*
 * Lights the test channels one at a time in DMX order, as a moving dot with a fading trail.
 * PreparePatternRenderer must run first. It merges every channel from the dictionary into a
 * de-duplicated, DMX-sorted list, groups that list by universe, clears the lit set and current
 * universe, then calls the base preparation. Each PrepareFrame turns output time into a position
 * in the list and records that channel with its light-up time. It repaints the background when the
 * position enters another universe, then recolors every remembered channel by its age. State sits
 * in instance fields, so every caller using Instance shares it.
 */
using System;
using System.Collections.Generic;
using Torverex.Scripting.Compatibility;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.OldRenderEngine.Engine.TestingTool
{
	/// <summary>Implements <see cref="TestPatternRenderer"/> to produce a snake pattern.</summary>
	public sealed class SnakeModePatternRenderer : TestPatternRenderer
	{
		#region Fields - Instance read-only

		/// <summary>
		/// All channels in DMX-sorted order; an index into this list is the snake position, and it
		/// is also the key in _litChannels.
		/// </summary>
		readonly List<TestPatternChannelData> _channels = new List<TestPatternChannelData>();

		#endregion

		#region Fields - Instance

		/// <summary>
		/// Default speed is five list positions per second of output time.
		/// </summary>
		double _cyclesPerSecond = 5.0;
		/// <summary>
		/// Maps a position in _channels to that channel and the scaled time it was last lit;
		/// lighting the same position again overwrites the entry and restarts its fade.
		/// </summary>
		readonly Dictionary<int, Tuple<TestPatternChannelData, double>> _litChannels = new Dictionary<int, Tuple<TestPatternChannelData, double>>();
		Guid _currentUniverseId;
		/// <summary>
		/// Channels grouped by DMX universe id; each list keeps the sorted order of _channels.
		/// </summary>
		readonly Dictionary<Guid, List<TestPatternChannelData>> _channelsByUniverse = new Dictionary<Guid, List<TestPatternChannelData>>();

		#endregion

		#region Constructors - Instance

		[Obsolete("Use shared instance instead.")]
		public SnakeModePatternRenderer()
		{
		}

		#endregion

		#region Fields - Static read-only

		static readonly ProPhotoColor UniverseColor = new ProPhotoColor(24, 24, 96);
		/// <summary>Shared instance of this renderer.</summary>
		public static readonly SnakeModePatternRenderer Instance = new SnakeModePatternRenderer();
		static readonly ProPhotoColor BackgroundColor = ProPhotoColors.Black;

		#endregion

		#region Properties - Instance

		/// <summary>Snake cycling speed, in Hertz.</summary>
		public double CyclesPerSecond
		{
			get => _cyclesPerSecond;
			set => _cyclesPerSecond = value;
		}

		#endregion

		#region Methods - Instance (overrides)

		/// <summary>Prepares state of this renderer for rendering frames.</summary>
		/// <param name="outputTime">Pattern generation output time, in microseconds.</param>
		/// <param name="channelsDictionary">
		///    Dictionary of lists of <see cref="TestPatternChannelData"/> data for
		///    channels to update, signed <see cref="IDeviceFunctionClass"/> indexes.</param>
		public override void PrepareFrame(long outputTime, Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary)
		{
			// Example: at 2,000,000 microseconds and 5 cycles per second, time is 10.0; with 8
			// channels the key is (int)(10 % 8) = 2, so the third sorted channel lights up.
			var time = outputTime / 1000000.0 * _cyclesPerSecond;
			var key = (int)(time % _channels.Count);
			_litChannels[key] = new Tuple<TestPatternChannelData, double>(_channels[key], time);
			var universeId = _channels[key].DmxUniverseId;
			// Runs before fading so that a universe switch first repaints the background and drops
			// old entries; only the surviving entries are then recolored.
			SelectUniverse(universeId);
			FadeLitChannels(time);
		}

		/// <inheritdoc/>
		protected override void PreparePatternRenderer(Dictionary<IDeviceFunctionClass, List<TestPatternChannelData>> channelsDictionary)
		{
			//Blank the rendered data
			_litChannels.Clear();
			//Merge all channels in multiverse.
			var listOfAllTestPatternChannelData = new HashSet<TestPatternChannelData>();
			foreach(var functionClass in channelsDictionary.Keys)
			{
				var testPatternChannelDataList = channelsDictionary[functionClass];
				// The HashSet drops channels listed under more than one function class; its order
				// is not defined, which is why the list is sorted below.
				listOfAllTestPatternChannelData.UnionWith(testPatternChannelDataList);
			}
			//Reset data
			_channels.Clear();
			_channels.AddRange(listOfAllTestPatternChannelData);
			//Sort channel data
			_channels.Sort(new TestPatternChannelDataDmxComparer());
			//Classifies channel data per universe
			_channelsByUniverse.Clear();
			foreach(var tempTestPatternChannelData in _channels)
			{
				// Lists are created on first sight of a universe id, and channels are appended in
				// sorted order.
				if(!_channelsByUniverse.ContainsKey(tempTestPatternChannelData.DmxUniverseId))
				{
					_channelsByUniverse[tempTestPatternChannelData.DmxUniverseId] = new List<TestPatternChannelData>();
				}
				_channelsByUniverse[tempTestPatternChannelData.DmxUniverseId].Add(tempTestPatternChannelData);
			}
			//Resets Universe
			_currentUniverseId = Guid.Empty;
			//Computes channel values
			base.PreparePatternRenderer(channelsDictionary);
		}

		#endregion
		#region Methods - Instance

		//Fades lit channels out over time and drops those that have faded completely
		void FadeLitChannels(double time)
		{
			var list = new List<int>();
			foreach(var item in _litChannels)
			{
				var item2 = item.Value;
				// Brightness falls by 0.05 per unit of scaled time: white at age 0, 0.8 at age 4,
				// and removed once age reaches 20, which is 4 seconds at the default 5 cycles per
				// second.
				var num = 1f - (float)(time - item2.Item2) * 0.05f;
				if(num > 0f)
				{
					item2.Item1.Color = ProPhotoColor.Interpolate(UniverseColor, ProPhotoColors.White, num);
				}
				else
				{
					// Keys are collected and removed in a second loop because a Dictionary cannot
					// be changed while it is being enumerated.
					list.Add(item.Key);
				}
			}
			foreach(var item3 in list)
			{
				_litChannels.Remove(item3);
			}
		}
		void SelectUniverse(Guid universeId)
		{
			// Nothing happens while the snake stays in the current universe.
			if(!universeId.Equals(_currentUniverseId))
			{
				var list = new List<int>();
				foreach(var item in _litChannels)
				{
					// Drops lit entries that belong to the universe being left, so their fading
					// trail does not stay visible after the switch.
					if(item.Value.Item1.DmxUniverseId.Equals(_currentUniverseId))
					{
						list.Add(item.Key);
					}
				}
				foreach(var item2 in list)
				{
					_litChannels.Remove(item2);
				}
				_currentUniverseId = universeId;
				// Paints every channel with the background first, then only the new universe's
				// channels with UniverseColor, so the active universe stands out.
				FillChannels(_channels, BackgroundColor);
				if(_channelsByUniverse.TryGetValue(universeId, out var value))
				{
					FillChannels(value, UniverseColor);
				}
			}
		}

		#endregion
	}
}
