using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Blocks.Misc.Engine
{
    /// <summary>
    /// Concatinates every value of the defined ports to a string
    /// </summary>
    internal sealed class StringBuilderRuntimeBlock : EventTriggeredRuntimeBlock
    {
        /// <summary>
        /// Regular expression used to extract the parameter-naumber positions
        /// </summary>
        private static readonly Regex _extractPortsRegex = new Regex(@"{\d+}", RegexOptions.IgnoreCase);

        #region Attributes

        /// <summary>
        /// This block's outPort
        /// </summary>
        private readonly RuntimeDataPort<string> _portOutput;

        /// <summary>
        /// Holds the string format property
        /// </summary>
        private readonly StringRuntimeBlockProperty _propertyFormatString;

        /// <summary>
        /// In this string the runtime block replaces all index parameters with the index of the parameters array
        /// </summary>
        private string _effectiveFormatString;

        /// <summary>
        /// Determins the wich property belongs to wich parameter index
        /// </summary>
        private Dictionary<string, int> _parametersMapping;

        /// <summary>
        /// A array of the actual parameter values
        /// </summary>
        private object[] _parameters;

        #endregion Attributes

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="StringBuilderRuntimeBlock"/> class
        /// </summary>
        /// <param name="owner">Reference to the runtime workflow model</param>
        /// <param name="notifyInitialized">Reference to the <see cref="INotifyInitialized"/> instance</param>
        /// <param name="blockId">The id of the runtime block</param>
        /// <param name="designTimeBlockIdentifier">The id of the according design time block</param>
        /// <param name="scheduleMode">The execution mode</param>
        /// <param name="scheduleInstance">The id (instance-id) of the schedule</param>
        public StringBuilderRuntimeBlock(RuntimeWorkflowModel owner, INotifyInitialized notifyInitialized, Guid blockId, object designTimeBlockIdentifier, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, notifyInitialized, StringBuilderBlock.Type, blockId,designTimeBlockIdentifier, scheduleMode, scheduleInstance)
        {
            // The port and property are looked up before the format string is parsed, because
            // parsing reads the property value and fills the mapping that RunInternal relies on.
            _portOutput = GetPort<string, string>(StringBuilderBlock.Output);
            _propertyFormatString = (StringRuntimeBlockProperty)GetProperty<string, string>(StringBuilderBlock.PropertyFormatString);

            //Determines the actual format and the indexes for the parameterlist
            CreateEffectiveFormatString(_propertyFormatString.Value);
        }
        #endregion Constructors

        #region Methods

        /// <summary>
        /// Called, when the execution is eventneeded (manual start, dataflow-driven)
        /// </summary>
        /// <param name="initiator">The initiator of the run</param>
        /// <param name="initiatorDescriptor">The run descriptor of the initiator</param>
        /// <param name="remoteInitiator">The initiator, who demands a run</param>
        /// <param name="waitingForBlocks">Describes, if the execution must be suspended and who are the initiators (otherwise null)</param>
        /// <param name="blockRequestedReschedule">Indicates, if the workflow model should schedule the block once again</param>
        /// <returns>true on success, false on failure (see <see cref="RuntimeBlock.LastException"/>)</returns>
        protected override bool RunInternal(object initiator, object initiatorDescriptor, RuntimePort remoteInitiator, out List<RuntimeBlock> waitingForBlocks, ref bool blockRequestedReschedule)
        {
            waitingForBlocks = null;

            //Get the parameters
            for (int i = 0; i < Ports.Count; i++)
            {
                // Only input data ports supply values; the output port and non-data ports are
                // skipped by the direction check below.
                RuntimeDataPort port = Ports[i] as RuntimeDataPort;
                if (port != null && port.PortDescriptor.Direction == PortDirection.In)
                {
                    object generic;
                    List<RuntimeBlock> waitingBlocks;
                    // A non-null waitingBlocks means the upstream value is not ready yet, so
                    // generic is not stored for this run.
                    port.GetValue(port, out generic, out waitingBlocks);

                    //Check if we must wait for other blocks
                    if (waitingBlocks != null)
                    {
                        if (waitingForBlocks == null)
                        {
                            // The waiting lists of all inputs are merged, so one suspension covers
                            // every block this run depends on.
                            waitingForBlocks = new List<RuntimeBlock>(waitingBlocks);
                        }
                        else
                        {
                            waitingForBlocks.AddRange(waitingBlocks);
                        }
                    }
                    else //Put the value into the parameterlist
                    {
                        //Determine the index in the parameter list
                        int parameterIndex;
                        // Several placeholders with the same number share one slot, so each port
                        // writes exactly one array entry.
                        if (_parametersMapping.TryGetValue(port.Identifier, out parameterIndex))
                            _parameters[parameterIndex] = generic;
                    }
                }
            }

            //No we can only go on, when we are not waiting for any other blocks
            if (waitingForBlocks == null)
            {
                // The string is produced either only on the run event, or only on data-driven
                // runs, depending on DoExecuteByRunPortActivity; the values read above are stored
                // in either case.
                if (DoExecuteByRunPortActivity() && initiatorDescriptor == EventTriggeredBlock.RunEvent 
                    || !DoExecuteByRunPortActivity() && initiatorDescriptor != EventTriggeredBlock.RunEvent)
                {
                    //Now make the string out of the parameters
                    _portOutput.SetValueFromOwner(this, string.Format(_effectiveFormatString, _parameters));
                }
            }

            // Returning true even while waiting is how the block signals "suspended" rather than
            // failure; waitingForBlocks carries the suspension.
            return true;
        }

        /// <summary>
        /// Called, when a property was changed
        /// </summary>
        /// <param name="property">The property that was changed</param>
        protected override void OnPropertyChanged(RuntimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            // The mapping and parameter array are rebuilt, so the values collected before the
            // change are dropped and the next run refills them.
            if (property.Descriptor == StringBuilderBlock.PropertyFormatString)
            {
                //Redetermin the effective formatstring
                this.CreateEffectiveFormatString(_propertyFormatString.Value);
                //reschedule the block so the new format will be set to the out-port
                this.Owner.ScheduleBlock(this);
            }
        }

        #endregion Methods

        #region HelperMethods

        /// <summary>
        /// Replaces the parameter indexes in the desired format string with new ones
        /// that will be used for faster string-building. 
        /// For example: "string{0}string{1}" will be rearanged to "string{0}string{1}" when the following ports are in use: 1,2
        /// and to "string{1}string{0}" when the port 2 will be used for parameter 0
        /// </summary>
        /// <param name="formatString">The format string that determins how the out-string will look like</param>
        private void CreateEffectiveFormatString(string formatString)
        {
            //use a regular expression to replace all parameter-indexes
            var match = _extractPortsRegex.Match(formatString);
            // The first pass only collects the numbers, so the second pass can use their order of
            // first appearance as the new dense indexes.
            List<int> allNumbers = new List<int>();

            while (match.Success)
            {
                //Get the sub index from the string
                string value = match.Value.Substring(1, match.Value.Length-2);
                // The regex matches only digits between braces, so int.Parse can only fail when
                // the number is too large for an int.
                int parameterIndex = int.Parse(value);

                //add the index to our index list
                allNumbers.Add(parameterIndex);
                
                //and then continue with the next match
                match = match.NextMatch();
            }

            //First, we create a list of unique indexes and create the parameter-array
            List<int> uniqueIndexList = allNumbers.Distinct().ToList();
            // The array holds one slot per distinct placeholder number. For example, "{5}-{2}-{5}"
            // gives two slots, 5 goes to 0 and 2 goes to 1, and the string becomes "{0}-{1}-{0}".
            _parameters = new object[uniqueIndexList.Count];

            //We also create the dictionary, that maps the index of the parameter array to the port-identifier
            _parametersMapping = new Dictionary<string, int>();

            //Use a SringBuilder to remove all parameter-indexes and redefine them in a way that they point to the
            //right index of the parameter array
            var sb = new StringBuilder(formatString);
            // A replacement index can be shorter than the original one, as when "{12}" becomes
            // "{0}". Later match positions, which refer to the unchanged input, are shifted by the
            // accumulated length difference.
            int sbCorrection = 0; //prohibits errors when the replaced index has different length
            match = _extractPortsRegex.Match(formatString);
            while (match.Success)
            {
                //Get the sub index from the string
                string textualIndex = match.Value.Substring(1, match.Value.Length-2);
                int portIndex = int.Parse(textualIndex);

                //In which position is the value in the parameters list?
                int parameterListIndex = uniqueIndexList.IndexOf(portIndex);

                //Map portIdentifier to parameterIndex
                //The outpot needs to know the position in the format string, so it can insert a redirecting value
                string portIdentifier = StringBuilderBlock.GetInputPortIdentifier(portIndex);
                // A repeated placeholder writes the same mapping entry again with the same value,
                // so duplicates are harmless here.
                _parametersMapping[portIdentifier] = parameterListIndex;

                //And replace all occurences of this index
                string lIndex = parameterListIndex.ToString();
                // The offset of +1 skips the opening brace, so only the digits are replaced and
                // the braces stay in place.
                sb.Remove(match.Index+1 + sbCorrection, textualIndex.Length);
                sb.Insert(match.Index+1 + sbCorrection, lIndex);
                sbCorrection += lIndex.Length - textualIndex.Length;

                //and then continue with the next match
                match = match.NextMatch();
            }

            //Set the effective format string
            _effectiveFormatString = sb.ToString();
        }

        #endregion HelperMethods
    }
}
