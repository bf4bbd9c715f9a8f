/*
 * Presents a runtime mutex group to the web API and forwards reads, playback commands and the
 * looping flag to the wrapped group. MVC binds this type through MutexGroupEntityBinder, which
 * patches it from the request body. LoopGroup is the only property with a setter, so a body can
 * change only whether the group loops.
 */
using System;
using System.ComponentModel;
using System.Linq;

using Torverex.Contracts.Content;

using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace SympholightWebApi.Entities
{
	[ModelBinder(BinderType = typeof(MutexGroupEntityBinder))]
	public class MutexGroup : IMutexGroup
	{
		private readonly IMutexGroup _mutexGroup;

		public MutexGroup(IMutexGroup mutexGroup)
		{
			if (mutexGroup == null)
			{
				throw new ArgumentNullException(nameof(mutexGroup));
			}

			_mutexGroup = mutexGroup;
		}

		[JsonProperty(PropertyName = "loop")]
		[ReadOnly(false)]
		public bool LoopGroup
		{
			get => _mutexGroup.LoopGroup;
			set => _mutexGroup.LoopGroup = value;
		}

		[JsonProperty(PropertyName = "identifier")]
		[ReadOnly(true)]
		public int MutexGroupId => _mutexGroup.MutexGroupId;

		[ReadOnly(true)]
		public Sequence[] Sequences => _mutexGroup.Sequences.Select(sequence => new Sequence(sequence)).ToArray();

		[JsonIgnore]
		ISequence[] IMutexGroup.Sequences => _mutexGroup.Sequences.Select<ISequence, ISequence>(sequence => new Sequence(sequence)).ToArray();

		[ReadOnly(true)]
		public int SequenceCount => _mutexGroup.SequenceCount;

		[ReadOnly(true)]
		public int CurrentSequenceIndex => _mutexGroup.CurrentSequenceIndex;

		public void Continue() => _mutexGroup.Continue();

		public void GoToSequence(ISequence sequence) => _mutexGroup.GoToSequence(sequence);

		public void NextSequence() => _mutexGroup.NextSequence();

		public void Pause() => _mutexGroup.Pause();

		public void PreviousSequence() => _mutexGroup.PreviousSequence();

		public void Play() => _mutexGroup.Play();

		public void Stop() => _mutexGroup.Stop();
	}
}
