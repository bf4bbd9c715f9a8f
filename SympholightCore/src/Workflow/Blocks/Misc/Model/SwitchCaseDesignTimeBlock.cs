/*
 * Keeps a switch-case block's design-time result ports in step with a list of (expression, output
 * type) pairs, and with a persisted list of ignored cases. SetNewPortList reuses, renames, creates
 * and removes result ports and records each one in a private map keyed by the pair. OnPortsLoaded
 * rebuilds that same map from the ports restored by persistence, so both paths have to leave the
 * map matching the block's actual ports. IgnoredCasesList stores its entries as one string
 * property, joined by a separator that UpdateSeparator picks before each save. Changing the
 * default port mode property adds or removes the default event and boolean ports, and a singleton
 * factory creates the block.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Torverex.Contracts.Internal.EventArgs;
using SympholightCore.Workflow.Blocks.Data;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Result ports are identified by strings that SwitchCaseBlock derives from an expression and
    /// an output type. This class relies on those helpers to turn identifiers back into pairs.
    /// </summary>
    public sealed class SwitchCaseDesignTimeBlock : DesignTimeBlock
    {
        /// <summary>
        /// Maps each (expression, output type) pair to its result port. Tuple keys compare by
        /// value, so a pair built again from the same text and type finds the same entry.
        /// </summary>
        private readonly Dictionary<Tuple<string, SwitchCaseOutputTypes>, IDesignTimePort> _expressionToPortMap;
        /// <summary>
        /// Cached ignored cases. It is null until the getter first reads the persisted property,
        /// and after that the getter does not read the property again.
        /// </summary>
        private List<string> _ignoredCasesList;

        public SwitchCaseDesignTimeBlock(IDesignTimeWorkflowModel owner, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance)
            : base(owner, SwitchCaseBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, 80)
        {
            // The read-only wrapper is a live view of this private map, so later additions and
            // removals in SetNewPortList and OnPortsLoaded show through ExpressionToPortMap
            // without building it again.
            _expressionToPortMap = new Dictionary<Tuple<string, SwitchCaseOutputTypes>, IDesignTimePort>();
            ExpressionToPortMap = new ReadOnlyDictionary<Tuple<string, SwitchCaseOutputTypes>, IDesignTimePort>(_expressionToPortMap);
        }

        public ReadOnlyDictionary<Tuple<string, SwitchCaseOutputTypes>, IDesignTimePort> ExpressionToPortMap { get; }

        /// <summary>
        /// Makes the result ports match newPorts. Only EventOut and BoolOut pairs produce ports,
        /// and any mapped pair that newPorts lacks loses its port.
        /// </summary>
        public void SetNewPortList(List<Tuple<string, SwitchCaseOutputTypes>> newPorts)
        {
            bool portsWereChanged
                = false;
            //Add new ResultPorts or Change the display name of the portlist
            foreach (Tuple<string, SwitchCaseOutputTypes> port in newPorts)
            {
                // Pairs of other output types are skipped here. They still count as present in the
                // removal check below, because that check tests newPorts itself.
                if (port.Item2 == SwitchCaseOutputTypes.EventOut || port.Item2 == SwitchCaseOutputTypes.BoolOut)
                {
                    IDesignTimePort addedPort;
                    // A pair that is already mapped only gets its display name rewritten, and this
                    // marks the model dirty even when the name is the same. A duplicate pair in
                    // newPorts lands here on its second pass, so it never creates a second port.
                    if (_expressionToPortMap.TryGetValue(port, out addedPort))
                    {
                        addedPort.DisplayName = port.Item1;
                        portsWereChanged = true;
                        continue;
                    }

                    // A port with the derived identifier may already sit on the block without a
                    // map entry. In that case it is adopted into the map instead of being created
                    // again.
                    string id = SwitchCaseBlock.GetResultPortIdentifier(port.Item1, port.Item2);
                    addedPort = FindPortByIdentifier(id);
                    if (addedPort != null)
                    {
                        _expressionToPortMap.Add(port, addedPort);
                        addedPort.DisplayName = port.Item1;
                        portsWereChanged = true;
                        continue;
                    }

                    // The descriptor receives the expression with a trailing underscore, and the
                    // port's shown name is then set to the bare expression. For expression "on",
                    // the descriptor gets "on_" and the port shows "on".
                    IPortDescriptor pD = SwitchCaseBlock.GetResultPortDescriptor(port.Item1, port.Item2, port.Item1 + "_");

                    // CreateDesignTimePorts receives one descriptor, so First() is the new port.
                    // It goes into the map before AddPorts attaches it to the block.
                    List<IDesignTimePort> newPortList = CreateDesignTimePorts(new List<IPortDescriptor> { pD });
                    newPortList.First().DisplayName = port.Item1;
                    _expressionToPortMap.Add(port, newPortList.First());
                    AddPorts(newPortList);
                    portsWereChanged = true;
                }
            }

            // Stale pairs are collected first, because removing from _expressionToPortMap while
            // enumerating its Keys would throw.
            var portsToRemove = new List<Tuple<string, SwitchCaseOutputTypes>>();
            var portsList = new List<IDesignTimePort>();

            foreach (Tuple<string, SwitchCaseOutputTypes> oldPorts in _expressionToPortMap.Keys)
            {
                // Tuple equality compares both items. A pair whose type changed from EventOut to
                // BoolOut therefore counts as stale here and its old port is removed, while the
                // new pair was already added above.
                bool doesNotHaveThisPort = !newPorts.Contains(oldPorts);
                if (doesNotHaveThisPort)
                {
                    portsToRemove.Add(oldPorts);
                }
            }

            foreach (Tuple<string, SwitchCaseOutputTypes> port in portsToRemove)
            {
                _expressionToPortMap.Remove(port);
                // The port is looked up again through its identifier rather than taken from the
                // removed map value. If no port carries that identifier, only the map entry is
                // dropped.
                IDesignTimePort outputPort = FindPortByIdentifier(SwitchCaseBlock.GetResultPortIdentifier(port.Item1, port.Item2));
                if (outputPort != null)
                {
                    portsList.Add(outputPort);
                }
            }

            // RemovePorts runs once for all stale ports, after every addition above has been made.
            if (portsList.Count > 0)
            {
                RemovePorts(portsList);
                portsWereChanged = true;
            }

            // The model's dirty flag is only set here, never cleared, so an earlier dirty state
            // is kept.
            if (portsWereChanged)
            {
                Owner.IsDirty = true;
            }
        }

        /// <summary>
        /// Splits a joined ignored-cases string at the current separator property.
        /// StringSplitOptions.None keeps empty pieces, so with separator "," the text "a,,b" yields
        /// "a", "" and "b". An empty input returns the cached field itself; the getter has just set
        /// that field to an empty list, so nothing is added.
        /// </summary>
        private List<string> StringToList(string str)
        {
            List<string> result = new List<string>();
            if (str.Equals(string.Empty))
            {
                return _ignoredCasesList;
            }

            result.AddRange(str.Split(new[] { GetPropertyValue<string, string>(SwitchCaseBlock.Seperator) }, StringSplitOptions.None));

            return result;
        }
        
        /// <summary>
        /// Ignored cases as a list, persisted as one joined string in the IgnoredCases property.
        /// </summary>
        public List<string> IgnoredCasesList
        {
            get
            {
                // Only the first read parses the property. Later reads return the cached list, so
                // a change to IgnoredCases made elsewhere after that is not parsed again here.
                if (_ignoredCasesList == null)
                {
                    _ignoredCasesList = new List<string>();
                    _ignoredCasesList.AddRange(StringToList(GetPropertyValue<string, string>(SwitchCaseBlock.IgnoredCases)));
                }

                return _ignoredCasesList;
            }

            set
            {
                string val = string.Empty;                
                // The separator is chosen before joining, so the stored text uses the newly picked
                // separator. For example, "on" and "off" contain no space, so " " is chosen and
                // "on off" is stored.
                UpdateSeparator(value);
                for (int i = 0; i < value.Count; i++)
                {
                    val += value[i];
                    if (i < value.Count - 1)
                    {
                        val += GetPropertyValue<string, string>(SwitchCaseBlock.Seperator);
                    }
                }

                // The caller's list object becomes the cache, so the getter hands back that same
                // object.
                this._ignoredCasesList = value;
                SetPropertyValue<string, string>(SwitchCaseBlock.IgnoredCases, val);              
                // The model is marked dirty on every assignment, even when the joined text is
                // unchanged.
                Owner.IsDirty = true;
            }
        }

        /// <summary>
        /// Stores as separator the first candidate character that appears in no entry, and writes
        /// the property only if it differs from the current one. With entries "a b" and "c", space
        /// is present and "," is not, so "," is chosen. If every candidate appears somewhere, the
        /// loop finds nothing and the previous separator stays.
        /// </summary>
        private void UpdateSeparator(List<string> ignoredCasesList)
        {
            string possibleSeparators = " ,;|!&§$%~[]{}\"/\\.#+*'abcdefghijklmnopqrstuvwxyz0123456789";
            string completeList = "";
            // Concatenating the entries is enough for the check: a character absent from the
            // concatenation is absent from every entry.
            foreach (string s in ignoredCasesList)
            {
                completeList += s;
            }
            foreach (char c in possibleSeparators)
            {
                if(!completeList.Contains(c.ToString())){
                    if (!GetPropertyValue<string, string>(SwitchCaseBlock.Seperator).Equals(c.ToString()))
                    {
                        string newSeperator = c.ToString();
                        SetPropertyValue<string, string>(SwitchCaseBlock.Seperator, newSeperator);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Adds or removes the default event and boolean ports when the default port mode property
        /// changes. Any other property change only reaches the base handler.
        /// </summary>
        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            base.OnPropertyChanged(property);

            // IgnoredCases is excluded here, and the inner check narrows the handling further to
            // DefaultPortModeProperty.
            if (property.Descriptor != SwitchCaseBlock.IgnoredCases)
            {
                var portsToRemove = new List<IPortDescriptor>();
                var portsToAdd = new List<IPortDescriptor>();

                if (property.Descriptor == SwitchCaseBlock.DefaultPortModeProperty)
                {
                    switch (GetPropertyValue<SwitchCaseOutputTypes, SwitchCaseOutputTypes>(SwitchCaseBlock.DefaultPortModeProperty))
                    {
                        // None removes both default ports. BoolOut and EventOut keep the matching
                        // port and remove the other, and Both keeps both. A port is added only
                        // when GetPort finds it missing, so choosing the same mode again adds
                        // nothing.
                        case SwitchCaseOutputTypes.None:
                            portsToRemove.AddRange(new IPortDescriptor[] { SwitchCaseBlock.DefaultEventPort, SwitchCaseBlock.DefaultBooleanPort });
                            break;
                        case SwitchCaseOutputTypes.BoolOut:
                            portsToRemove.Add(SwitchCaseBlock.DefaultEventPort);
                            if (GetPort(SwitchCaseBlock.DefaultBooleanPort) == null)
                            {
                                portsToAdd.Add(SwitchCaseBlock.DefaultBooleanPort);
                            }

                            break;
                        case SwitchCaseOutputTypes.EventOut:
                            portsToRemove.Add(SwitchCaseBlock.DefaultBooleanPort);
                            if (GetPort(SwitchCaseBlock.DefaultEventPort) == null)
                            {
                                portsToAdd.Add(SwitchCaseBlock.DefaultEventPort);
                            }

                            break;
                        case SwitchCaseOutputTypes.Both:
                            if (GetPort(SwitchCaseBlock.DefaultEventPort) == null)
                            {
                                portsToAdd.Add(SwitchCaseBlock.DefaultEventPort);
                            }

                            if (GetPort(SwitchCaseBlock.DefaultBooleanPort) == null)
                            {
                                portsToAdd.Add(SwitchCaseBlock.DefaultBooleanPort);
                            }

                            break;
                    }

                    // Removals run before additions. Switching from BoolOut to EventOut therefore
                    // detaches the boolean port first and then creates the event port.
                    if (portsToRemove.Count > 0)
                    {
                        var portsList = new List<IDesignTimePort>();
                        foreach (IPortDescriptor portDescriptor in portsToRemove)
                        {
                            portsList.Add(GetPort(portDescriptor));
                        }

                        RemovePorts(portsList);
                    }
                    if (portsToAdd.Count > 0)
                    {
                        AddPorts(CreateDesignTimePorts(portsToAdd));
                    }
                }
            }
        }

        /// <summary>
        /// Restores result ports from persistence. The base loads the ports first; then every
        /// persisted identifier that is neither a fixed port nor already present is turned back
        /// into a result port descriptor.
        /// </summary>
        protected override void OnPortsLoaded(IList<IPersistentWorkflowPort> persistentPorts)
        {
            base.OnPortsLoaded(persistentPorts);
            List<IPortDescriptor> portdescriptorList = new List<IPortDescriptor>();

            foreach (IPersistentWorkflowPort persistentPort in persistentPorts)
            {
                // The input, the two default ports and the enable ports are fixed ports, so only
                // result ports pass this filter. FindPortByIdentifier skips any port the base has
                // already created.
                if (persistentPort.Identifier != SwitchCaseBlock.InputPort.Identifier &&
                    persistentPort.Identifier != SwitchCaseBlock.DefaultBooleanPort.Identifier &&
                    persistentPort.Identifier != SwitchCaseBlock.DefaultEventPort.Identifier &&
                    persistentPort.Identifier != DeactivatableBlock.Enable.Identifier &&
                    persistentPort.Identifier != DeactivatableBlock.IsEnabled.Identifier &&
                    FindPortByIdentifier(persistentPort.Identifier) == null)
                {
                    // As in SetNewPortList, the descriptor gets the stored name plus an
                    // underscore, which is trimmed off again below.
                    portdescriptorList.Add(SwitchCaseBlock.GetResultPortDescriptorFromIdentifier(persistentPort.Identifier, persistentPort.DisplayName + "_"));
                }
            }

            List<IDesignTimePort> newPortList = CreateDesignTimePorts(portdescriptorList);
            AddPorts(newPortList);
            foreach (IDesignTimePort port in newPortList)
            {
                // TrimEnd removes every trailing underscore. A stored name "x" becomes "x_" and
                // then "x", and a stored name "x_" also ends as "x".
                port.DisplayName = port.DisplayName.TrimEnd('_');
                // The expression and output type are parsed back from the identifier, so the map
                // key has the same pair form that SetNewPortList uses.
                string expression = SwitchCaseBlock.GetExpressionFromIdentifier(port.Identifier);
                SwitchCaseOutputTypes type = SwitchCaseBlock.GetPortTypeFromIdentifier(port.Identifier);
                _expressionToPortMap.Add(new Tuple<string, SwitchCaseOutputTypes>(expression, type), port);
            }
        }
    }

    /// <summary>
    /// Singleton factory that registers the switch-case block under the "Data" hierarchy entry. Its
    /// targetId argument is not used when a block is created.
    /// </summary>
    internal sealed class SwitchCaseDesignTimeBlockFactory : DesignTimeBlockFactory
    {
        private static readonly HierarchyElement _hierarchyElement = new HierarchyElement("Data", "Value to Event/State", 30, 10, string.Empty, "Use this block to compare Strings and Values that have been received from e.g. external sources and triggers actions based on the input received.", true, true, false);
        public static SwitchCaseDesignTimeBlockFactory Instance = new SwitchCaseDesignTimeBlockFactory();

        private SwitchCaseDesignTimeBlockFactory()
            : base(SwitchCaseBlock.Type, _hierarchyElement)
        {
        }

        public override bool CreatesInstanceBasedBlocks
        {
            get
            {
                return false;
            }
        }

        internal override IDesignTimeBlock CreateDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes mode, Guid scheduleInstance)
        {
            return new SwitchCaseDesignTimeBlock(owner, posX, posY, tabView, blockId, mode, scheduleInstance);
        }
    }
}
