using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;

namespace SympholightCore.Http.WebUi.Templates
{
    /// <summary>
    /// State of the show's sequences as JSON, polled by the output page.
    /// </summary>
    internal sealed class JsonSequenceStatusTemplate : WebUiTemplateBase
    {
        public JsonSequenceStatusTemplate(int listUpdateId, List<SequenceInfo> sequences)
        {
            ListUpdateId = listUpdateId;
            Sequences = sequences;
        }

        /// <summary>
        /// Changes whenever the list of sequences or their cues changed.
        /// </summary>
        public int ListUpdateId { get; }

        public List<SequenceInfo> Sequences { get; }

        public override string TransformText()
        {
            var json = new StringBuilder();
            json.Append("{\"listUpdateId\":").Append(ListUpdateId.ToString(CultureInfo.InvariantCulture)).Append(",\"sequences\":[");
            foreach (var sequence in Sequences)
            {
                json.Append("{\"id\":").Append(Text(sequence.Id))
                    .Append(",\"name\":").Append(Text(sequence.Name))
                    .Append(",\"state\":").Append(Text(sequence.PlaybackState))
                    .Append(",\"cue\":").Append(Text(sequence.CueName))
                    .Append(",\"time\":").Append(Text(sequence.TimeText))
                    .Append(",\"position\":").Append(sequence.Position.ToString(CultureInfo.InvariantCulture))
                    .Append(",\"length\":").Append(sequence.Length.ToString(CultureInfo.InvariantCulture))
                    .Append(",\"finishing\":").Append(sequence.IsFinishing ? "true" : "false")
                    .Append(",\"opacity\":").Append(sequence.Opacity.ToString(CultureInfo.InvariantCulture))
                    .Append(",\"cues\":[");
                foreach (var cue in sequence.Cues)
                {
                    json.Append("{\"id\":").Append(Text(cue.Id)).Append(",\"name\":").Append(Text(cue.Name)).Append('}').Append(cue.IsLast ? string.Empty : ",");
                }
                json.Append("]}").Append(sequence.IsLast ? string.Empty : ",");
            }
            json.Append("]}");
            Write(json.ToString());
            return GenerationEnvironment.ToString();
        }

        private static string Text(string value)
        {
            return "\"" + HttpUtility.JavaScriptStringEncode(value ?? string.Empty) + "\"";
        }

        /// <summary>
        /// One sequence; <see cref="IsLast"/> marks the last of the list.
        /// </summary>
        public sealed class SequenceInfo
        {
            public SequenceInfo(string id, string name, string playbackState, string cueName, List<SequenceCueInfo> cues, string timeText,
                int position, int length, bool isFinishing, int opacity, bool isLast)
            {
                Id = id;
                Name = name;
                PlaybackState = playbackState;
                CueName = cueName;
                Cues = cues;
                TimeText = timeText;
                Position = position;
                Length = length;
                IsFinishing = isFinishing;
                Opacity = opacity;
                IsLast = isLast;
            }

            public string Id { get; }

            public string Name { get; }

            public string PlaybackState { get; }

            public string CueName { get; }

            public List<SequenceCueInfo> Cues { get; }

            public string TimeText { get; }

            /// <summary>
            /// Position in seconds.
            /// </summary>
            public int Position { get; }

            /// <summary>
            /// Length in seconds.
            /// </summary>
            public int Length { get; }

            public bool IsFinishing { get; }

            public int Opacity { get; }

            public bool IsLast { get; }
        }

        /// <summary>
        /// One cue of a sequence; <see cref="IsLast"/> marks the last cue.
        /// </summary>
        public sealed class SequenceCueInfo
        {
            public SequenceCueInfo(string id, string name, bool isLast)
            {
                Id = id;
                Name = name;
                IsLast = isLast;
            }

            public string Id { get; }

            public string Name { get; }

            public bool IsLast { get; }
        }
    }
}
