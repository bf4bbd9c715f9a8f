/*
 * Serves a web page and a JSON status feed for the sequences of the running sequencer, and accepts
 * POST commands that control one sequence at a time. Handle routes by path. POSTs of the form
 * control/{sequence GUID}/{command}[/{argument}] act on that sequence and get a plain-text reply.
 * sequences.json renders the status of all cached sequences, and any other path returns the page
 * from its template. The constructor loads and sorts the sequence list once, then subscribes to
 * list and property changes, which keep the cached array and an update counter current under one
 * shared lock.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using Torverex.Base.Data.Serialization;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Common;
using Torverex.Scripting.Compatibility;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;
using SequenceImpl = Torverex.OldRenderEngine.Sequencer.Engine.SequenceImpl;
using SequenceCueImpl = Torverex.OldRenderEngine.Sequencer.Engine.SequenceCueImpl;
using Sequencer = Torverex.OldRenderEngine.Sequencer.Engine.Sequencer;

namespace SympholightCore.Http.WebUi.Modules
{
	/// <summary>
	/// Implements the project output interface.
	/// </summary>
	internal sealed class OutputModule : IWebUiModule
	{
		private readonly RuntimeContent _runtimeContent;
		private readonly Sequencer _sequencer;

		/// <summary>
		/// Guards _listUpdateId and _sequences together so the status feed never pairs a counter
		/// with a list from a different update.
		/// </summary>
		private readonly object _sequencerLock = new();
		/// <summary>
		/// Raised on every sequence list change, cue list change and priority change, and sent with
		/// each status reply, so a poller of sequences.json can compare it with the last value it
		/// saw.
		/// </summary>
		private int _listUpdateId;
		/// <summary>
		/// Cached sequences in descending Priority order; replaced on list changes and re-sorted in
		/// place on priority changes.
		/// </summary>
		private SequenceImpl[] _sequences;

		/// <summary>
		/// Initializes a new instance of the <see cref="OutputModule"/> class.
		/// </summary>
		/// <param name="runtimeContent">The project's runtime content.</param>
		/// <param name="sequencer">The sequencer.</param>
		public OutputModule(RuntimeContent runtimeContent, Sequencer sequencer)
		{
			this._runtimeContent = runtimeContent;
			this._sequencer = sequencer;

			// Initial setup
			this.Title = "Project Output";
			this.Uri = "output";
			// Called directly so _sequences is filled before the first request, since
			// GenerateSequenceStatus reads its Length without a null check.
			this.HandleSequencerSequenceListChanged(this._sequencer, EventArgs.Empty);

			// Watch for changes
			this._sequencer.SequenceListChanged += this.HandleSequencerSequenceListChanged;
			runtimeContent.PropertyChanged += this.HandleRuntimeContentPropertyChanged;
		}

		#region IWebUiModule Members

		/// <summary>
		/// Gets the menu title of this module.
		/// </summary>
		public string Title { get; }

		/// <summary>
		/// Gets the URL of this module.
		/// </summary>
		public string Uri { get; }

		/// <summary>
		/// Gets a value indicating whether the administrative interface must provide post input shared across all modules.
		/// </summary>
		/// <returns></returns>
		public bool RequiresSharedPostInput
		{
			// False because commands travel in the URL path, not in shared POST input.
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Handles a request to this module.
		/// </summary>
		/// <param name="context">The HTTP context to handle.</param>
		/// <param name="callingMenu">The menu that called this module.</param>
		/// <param name="shortUri">The URI after the module URI in the HTTP context.</param>
		/// <param name="usesAuthentication">A value indicating whether the administrative interface requires authentication.</param>
		/// <param name="postInput">The input sent via a POST request. This object is shared across all modules and the current module should only consider the parameters relevant to itself.</param>
		/// <returns>
		///     A list of results to serve to the user.
		/// </returns>
		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri, bool usesAuthentication, System.Collections.Specialized.NameValueCollection postInput)
		{
			// Strips "/output", so "/output/control/{guid}/play?x=1" becomes
			// "/control/{guid}/play?x=1"; the query is cut off just below.
			shortUri = shortUri.Replace("/" + this.Uri, string.Empty);
			int pos = shortUri.IndexOf('?');
			if (pos > -1)
			{
				shortUri = shortUri.Substring(0, pos);
			}

			if (context.Request.HttpMethod == HttpMethod.Post)
			{
				// Empty entries are dropped, so the leading slash gives no segment:
				// "/control/{guid}/play" yields ["control", "{guid}", "play"].
				string[] args = shortUri.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				bool sent = false;

				if (args.Length >= 3 && args[0] == "control")
				{
					// A segment that is not a GUID, or a GUID of an object that is not a sequence,
					// leaves sequence null and the request ends with 404.
					SequenceImpl sequence = Guid.TryParse(args[1], out Guid guid) ? this._runtimeContent.GetInstance(guid) as SequenceImpl : null;
					if (sequence != null)
					{
						string cmd = args[2];
						switch (cmd)
						{
							case "play":
								// "play" resumes a paused sequence rather than restarting it.
								if (sequence.IsPaused)
								{
									sequence.Resume();
								}
								else
								{
									sequence.Play();
								}
								sent = true;
								break;
							case "pause":
								// "pause" toggles: it resumes a paused sequence and pauses any
								// other.
								if (sequence.IsPaused)
								{
									sequence.Resume();
								}
								else
								{
									sequence.Pause();
								}
								sent = true;
								break;
							case "stop":
								sequence.Stop();
								sent = true;
								break;
							case "previousCue":
								sequence.PreviousCue(1500000);
								sent = true;
								break;
							case "nextCue":
								sequence.GoToNextCue();
								sent = true;
								break;
							case "goToCue":
								if (args.Length >= 4)
								{
									SequenceCueImpl cue = Guid.TryParse(args[3], out guid) ? this._runtimeContent.GetInstance(guid) as SequenceCueImpl : null;
									if (cue != null)
									{
										sequence.GoToCue(cue);
									}
								}
								// Known commands answer OK even when their extra argument is
								// missing or names no cue; only an unknown command or sequence
								// gives 404.
								sent = true;
								break;
							case "finish":
								if (args.Length >= 4)
								{
									sequence.SetFinish(args[3] == "true");
								}
								sent = true;
								break;
							case "opacity":
								if (args.Length >= 4)
								{
									// The current opacity is passed as the fallback, and the
									// property is assigned only when parsing succeeds.
									if (FloatSerializer.Instance.ParseTextValue(args[3], true, sequence.Opacity, out float opacity))
									{
										sequence.Opacity = opacity;
									}
								}
								sent = true;
								break;
							case "position":
								if (args.Length >= 4)
								{
									if (LongSerializer.Instance.ParseTextValue(args[3], true, 0, out long position))
									{
										// Scales the parsed number by 1,000,000, the same factor
										// the status feed divides PositionMicroseconds by to
										// report seconds; "90" is set as 90,000,000.
										sequence.Position = position * 1000000;
									}
								}
								sent = true;
								break;
						}
					}
				}

				if (sent)
				{
					context.SendAndClose("OK", "text/plain");
				}
				else
				{
					context.CloseWithHttpError(HttpStatusCode.NotFound);
				}
				// POST replies are already written to the response, so the caller is told not to
				// render a page.
				return AdministrativeWebUi.AlreadyHandledResult;
			}

			if (shortUri == "/sequences.json")
			{
				// The feed is polled for live state, so caching is turned off.
				context.Response.AddHeader("Cache-Control", "no-cache");
				this.GenerateSequenceStatus(context);
				return AdministrativeWebUi.AlreadyHandledResult;
			}

			OutputModuleTemplate template = new OutputModuleTemplate();

			template.PushIndent("\t\t");
			string content = template.TransformText();

			return new[] { new WebUiInlineResult(this.Title, content, HttpStatusCode.OK) };
		}

		#endregion

		private void HandleRuntimeContentPropertyChanged(object sender, ValueEventArgs<RuntimeProperty> e)
		{
			// Cue changes alter the cue lists in the feed but not the sequence order, so only the
			// counter moves.
			if (e.Value.Description == Sequence.PropertyCues)
			{
				lock (this._sequencerLock)
				{
					this._listUpdateId++;
				}
			}
			if (e.Value.Description == Sequence.PropertyPriority)
			{
				lock (this._sequencerLock)
				{
					this._listUpdateId++;
					// Priority changes reorder the existing array without fetching it from the
					// sequencer again.
					Array.Sort(this._sequences, (lhs, rhs) => rhs.Priority - lhs.Priority);
				}
			}
		}

		private void HandleSequencerSequenceListChanged(object sender, EventArgs e)
		{
			lock (this._sequencerLock)
			{
				this._listUpdateId++;
				this._sequences = this._sequencer.GetSequences();
				// Highest Priority first.
				Array.Sort(this._sequences, (lhs, rhs) => rhs.Priority - lhs.Priority);
			}
		}

		private void GenerateSequenceStatus(HttpContext context)
		{
			int listUpdateId;
			SequenceImpl[] sequences;
			lock (this._sequencerLock)
			{
				// Counter and array reference are copied together under the lock, and the JSON is
				// built outside it so event handlers are not held up while properties are read.
				listUpdateId = this._listUpdateId;
				sequences = this._sequences;
			}

			List<JsonSequenceStatusTemplate.SequenceInfo> sequenceInfo = new();
			for (int i = 0; i < sequences.Length; i++)
			{
				SequenceImpl sequence = sequences[i];

				// One TimeSpan tick is 100 ns, so microseconds times 10 gives ticks.
				long posTicks = sequence.PositionMicroseconds * 10;
				long lenTicks = sequence.LengthMicroseconds * 10;
				TimeSpan pos = TimeSpan.FromTicks(posTicks);
				TimeSpan len = TimeSpan.FromTicks(lenTicks);
				int posHours = pos.Hours;
				// Whole days are folded into the hour field: 90,061,000,000 µs is 1 day 1:01:01,
				// so posHours becomes 1 + 24 = 25 and the text reads "25:01:01".
				if (pos.Days > 0)
				{
					posHours += pos.Days * 24;
				}
				int lenHours = len.Hours;
				if (len.Days > 0)
				{
					lenHours += len.Days * 24;
				}

				IList<RuntimeContentObject> cues = sequence.GetPropertyValue(Sequence.PropertyCues);
				List<JsonSequenceStatusTemplate.SequenceCueInfo> cueInfo = new();
				if (cues != null)
				{
					for (int j = 0; j < cues.Count; j++)
					{
						RuntimeContentObject cue = cues[j];
						cueInfo.Add(new JsonSequenceStatusTemplate.SequenceCueInfo(
							cue.ID.ToString(),
							cue.GetPropertyValue(BaseContentClass.PropertyDisplayName),
							j == cues.Count - 1
						));
						// Each cue taken from the property list is released once its ID and
						// display name are read.
						cue.Release();
					}
				}

				// The final-entry flags, here and for cues, tell the template which item is last.
				// Position and length go out both as hh:mm:ss text and as whole seconds, where the
				// division truncates, so 2,999,999 µs reports 2.
				sequenceInfo.Add(new JsonSequenceStatusTemplate.SequenceInfo(
					sequence.ID.ToString(),
					sequence.GetPropertyValue(BaseContentClass.PropertyDisplayName),
					sequence.GetPropertyValue(Sequence.PropertyPlaybackState).ToString(),
					sequence.IsActive ? sequence.CurrentCueName : string.Empty,
					cueInfo,
					$"{posHours:D2}:{pos.Minutes:D2}:{pos.Seconds:D2} / {lenHours:D2}:{len.Minutes:D2}:{len.Seconds:D2}",
					(int)(sequence.PositionMicroseconds / 1000000),
					(int)(sequence.LengthMicroseconds / 1000000),
					sequence.GetPropertyValue(Sequence.PropertyFinishing),
					(int)sequence.Opacity,
					i == sequences.Length - 1
				));
			}

			JsonSequenceStatusTemplate template = new JsonSequenceStatusTemplate(listUpdateId, sequenceInfo);
			context.SendAndClose(template.TransformText(), "application/json");
		}
	}
}
