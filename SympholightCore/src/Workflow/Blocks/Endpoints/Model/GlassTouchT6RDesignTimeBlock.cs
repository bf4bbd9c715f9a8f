/*
 * Design-time model of a six-button touch terminal with a play-pause button and a jog control.
 * Property changes drive the set of ports. The play-pause toggle flag swaps between toggle ports
 * and push ports, the jog increment minimum and maximum are clamped against each other, and the
 * offset flag adds or removes an offset port. A sort rank per port identifier, filled once in the
 * constructor, decides where re-created play-pause ports are inserted. That keeps the port list in
 * a fixed order whichever mode was active before.
 */
using SympholightCore.Workflow.Blocks.Interfaces.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using System.Collections.Generic;

namespace SympholightCore.Workflow.Blocks.Endpoints.Model
{
    internal sealed class GlassTouchT6RDesignTimeBlock : GlassTouchDesignTimeBlock
    {
        public GlassTouchT6RDesignTimeBlock(IDesignTimeWorkflowModel owner, string targetId, string hardwareId, double posX, double posY, Guid tabView, Guid blockId, WorkflowScheduleModes scheduleMode, Guid scheduleInstance) :
            base(owner, GlassTouchT6RBlock.Type, targetId, hardwareId, posX, posY, tabView, blockId, scheduleMode, scheduleInstance)
        {
            // The play-pause button starts in toggle mode.
            SetPropertyValue(GlassTouchT6RBlock.ButtonPlayPauseIsToggleButton, true);

            // Fills _portSortOrder, which both switch methods index directly for each port they
            // create.
            CreatePortOrderList();
        }

        protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
        {
            // The four properties handled here are not passed to the base class; all other
            // properties are.
            if (property.Descriptor == GlassTouchT6RBlock.ButtonPlayPauseIsToggleButton)
            {
                if ((bool) property.Value)
                {
                    SwitchToToggleButton();
                }
                else
                {
                    SwitchToNormalButton();
                }
            }
            else if (property.Descriptor == GlassTouchT6RBlock.PropertyJogIncrementMinValue)
            {
                double upperBound = GetPropertyValue(GlassTouchT6RBlock.PropertyJogIncrementMaxValue);
                // Keeps the minimum at or below the maximum: with a maximum of 10, setting the
                // minimum to 12 stores 10.
                if (((IDesignTimeBlockProperty<double>) property).Value > upperBound)
                {
                    ((IDesignTimeBlockProperty<double>) property).Value = upperBound;
                }
            }
            else if (property.Descriptor == GlassTouchT6RBlock.PropertyJogIncrementMaxValue)
            {
                double lowerBound = GetPropertyValue(GlassTouchT6RBlock.PropertyJogIncrementMinValue);
                // Mirror of the case above: with a minimum of 2, setting the maximum to 1 stores
                // 2.
                if (((IDesignTimeBlockProperty<double>) property).Value < lowerBound)
                {
                    ((IDesignTimeBlockProperty<double>) property).Value = lowerBound;
                }
            }
            else if (property.Descriptor == GlassTouchT6RBlock.PropertyEnableJogIncrementOffset)
            {
                if (((IDesignTimeBlockProperty<bool>) property).Value)
                {
                    List<IDesignTimePort> offsetPort = CreateDesignTimePorts(new List<IPortDescriptor> {GlassTouchT6RBlock.PortJogIncrementAbsoluteOffset});
                    if (offsetPort.Count > 0)
                    {
                        // The offset port goes at index 2 of the port list. It has no sort rank,
                        // so the switch methods skip it when they look for an insertion point.
                        InsertPort(2, offsetPort[0]);
                    }
                }
                else
                {
                    RemovePorts(new List<IDesignTimePort> {GetPort(GlassTouchT6RBlock.PortJogIncrementAbsoluteOffset)});
                }
            }
            else
            {
                base.OnPropertyChanged(property);
            }
        }

        private void CreatePortOrderList()
        {
            // Ranks run upward from 0 in the order they are assigned, giving 64 entries. LED
            // on/off is 0, LEDs 1 to 6 are 1 to 6, beep is 7, then come the pressed ports and the
            // jog ports 16 to 19. After that there is one group per push kind, each ending with
            // the play-pause variant; for example short pushes take 20 to 25 and the play-pause
            // short push takes 26.
            int portSortId = 0;

            // LED and beep Out Ports start
            _portSortOrder[GlassTouchBlock.LedOnOffState.Identifier] = portSortId++;
            for (int i = 1; i <= 6; ++i)
            {
                _portSortOrder[GlassTouchBlock.GetLedStateIdentifier(i.ToString())] = portSortId++;
            }

            _portSortOrder[GlassTouchBlock.BeepOnce.Identifier] = portSortId++;

            // LED and beep Out Ports end

            // Button In Ports start
            _portSortOrder[GlassTouchBlock.ButtonOnOffIsPressed.Identifier] = portSortId++;
            for (int i = 1; i <= 6; ++i)
            {
                _portSortOrder[GlassTouchBlock.GetButtonIsPressedIdentifier(i.ToString())] = portSortId++;
            }

            _portSortOrder[GlassTouchT6RBlock.ButtonPlayPauseIsPressed.Identifier] = portSortId++;
            _portSortOrder[GlassTouchT6RBlock.PortJogPosition.Identifier] = portSortId++;
            _portSortOrder[GlassTouchT6RBlock.PortJogIncrementAbsolute.Identifier] = portSortId++;
            _portSortOrder[GlassTouchT6RBlock.PortJogIncrementRelative.Identifier] = portSortId++;
            _portSortOrder[GlassTouchT6RBlock.PortJogPush.Identifier] = portSortId++;

            for (int i = 1; i <= 6; ++i)
            {
                _portSortOrder[GlassTouchBlock.GetButtonShortPushIdentifier(i.ToString())] = portSortId++;
            }

            _portSortOrder[GlassTouchT6RBlock.ButtonPlayPauseShortPush.Identifier] = portSortId++;

            for (int i = 1; i <= 6; ++i)
            {
                _portSortOrder[GlassTouchBlock.GetButtonLongPushStartIdentifier(i.ToString())] = portSortId++;
            }

            _portSortOrder[GlassTouchT6RBlock.ButtonPlayPauseLongPushStart.Identifier] = portSortId++;

            for (int i = 1; i <= 6; ++i)
            {
                _portSortOrder[GlassTouchBlock.GetButtonLongPushStopIdentifier(i.ToString())] = portSortId++;
            }

            _portSortOrder[GlassTouchT6RBlock.ButtonPlayPauseLongPushStop.Identifier] = portSortId++;
            for (int i = 1; i <= 6; ++i)
            {
                _portSortOrder[GlassTouchBlock.GetButtonDoublePressIdentifier(i.ToString())] = portSortId++;
            }

            _portSortOrder[GlassTouchT6RBlock.ButtonPlayPauseDoublePress.Identifier] = portSortId++;
            _portSortOrder[GlassTouchBlock.ButtonOnOffToggleOn.Identifier] = portSortId++;

            for (int i = 1; i <= 6; ++i)
            {
                _portSortOrder[GlassTouchBlock.GetButtonToggleOnIdentifier(i.ToString())] = portSortId++;
            }

            _portSortOrder[GlassTouchT6RBlock.ButtonPlayPauseToggleOn.Identifier] = portSortId++;
            _portSortOrder[GlassTouchBlock.ButtonOnOffToggleOff.Identifier] = portSortId++;

            for (int i = 1; i <= 6; ++i)
            {
                _portSortOrder[GlassTouchBlock.GetButtonToggleOffIdentifier(i.ToString())] = portSortId++;
            }

            // The last rank, 63, needs no increment after it.
            _portSortOrder[GlassTouchT6RBlock.ButtonPlayPauseToggleOff.Identifier] = portSortId;

            // Button In Ports end
        }

        /// <summary>
        /// Adds the play-pause button's remaining ports (and removes the toggle ports).
        /// </summary>
        private void SwitchToNormalButton()
        {
            // newPorts first holds the toggle ports to remove; after Clear it holds the ports
            // created below.
            List<IDesignTimePort> newPorts = new List<IDesignTimePort>();

            IDesignTimePort newPort = GetPort(GlassTouchT6RBlock.ButtonPlayPauseToggleOn);
            if (null != newPort)
            {
                newPorts.Add(newPort);
            }

            newPort = GetPort(GlassTouchT6RBlock.ButtonPlayPauseToggleOff);
            if (null != newPort)
            {
                newPorts.Add(newPort);
            }

            RemovePorts(newPorts);

            newPorts.Clear();
            // Collects descriptors only for push ports that are still missing, so switching twice
            // creates no duplicates.
            List<IPortDescriptor> oldPorts = new List<IPortDescriptor>();

            newPort = GetPort(GlassTouchT6RBlock.ButtonPlayPauseShortPush);
            if (null == newPort)
            {
                oldPorts.Add(GlassTouchT6RBlock.ButtonPlayPauseShortPush);
            }

            newPort = GetPort(GlassTouchT6RBlock.ButtonPlayPauseLongPushStart);
            if (null == newPort)
            {
                oldPorts.Add(GlassTouchT6RBlock.ButtonPlayPauseLongPushStart);
            }

            newPort = GetPort(GlassTouchT6RBlock.ButtonPlayPauseLongPushStop);
            if (null == newPort)
            {
                oldPorts.Add(GlassTouchT6RBlock.ButtonPlayPauseLongPushStop);
            }

            newPort = GetPort(GlassTouchT6RBlock.ButtonPlayPauseDoublePress);
            if (null == newPort)
            {
                oldPorts.Add(GlassTouchT6RBlock.ButtonPlayPauseDoublePress);
            }

            // Only add non-existent ports
            if (oldPorts.Count > 0)
            {
                newPorts = CreateDesignTimePorts(oldPorts);
                for (int surplusPortIndex = 0; surplusPortIndex < newPorts.Count; ++surplusPortIndex)
                {
                    bool inserted = false;
                    newPort = newPorts[surplusPortIndex];
                    // Every descriptor created here has a rank, so this lookup finds a value.
                    int newPortSortOrder = _portSortOrder[newPort.Identifier];

                    // Search for a port where the new port shall be inserted
                    for (int existingPortIndex = 0; existingPortIndex < Ports.Count; ++existingPortIndex)
                    {
                        IDesignTimePort existingPort = Ports[existingPortIndex];

                        int existingPortSortOrder;
                        if (_portSortOrder.TryGetValue(existingPort.Identifier, out existingPortSortOrder))
                        {
                            if (existingPortSortOrder > newPortSortOrder)
                            {
                                InsertPort(existingPortIndex, newPort);
                                inserted = true;
                                break;
                            }
                        }
                    }

                    if (!inserted)
                    {
                        // No port with a higher rank exists, so the new port goes at the end.
                        AddPorts(new List<IDesignTimePort> {newPort});
                    }
                }
            }
        }

        /// <summary>
        /// Adds the play-pause toggle button ports (and removes the normal ports).
        /// </summary>
        private void SwitchToToggleButton()
        {
            // Mirror of SwitchToNormalButton: the push ports are removed first, then any missing
            // toggle ports are created and placed by rank.
            List<IDesignTimePort> oldPorts = new List<IDesignTimePort>();

            IDesignTimePort oldPort = GetPort(GlassTouchT6RBlock.ButtonPlayPauseShortPush);
            if (null != oldPort)
            {
                oldPorts.Add(oldPort);
            }

            oldPort = GetPort(GlassTouchT6RBlock.ButtonPlayPauseLongPushStart);
            if (null != oldPort)
            {
                oldPorts.Add(oldPort);
            }

            oldPort = GetPort(GlassTouchT6RBlock.ButtonPlayPauseLongPushStop);
            if (null != oldPort)
            {
                oldPorts.Add(oldPort);
            }

            oldPort = GetPort(GlassTouchT6RBlock.ButtonPlayPauseDoublePress);
            if (null != oldPort)
            {
                oldPorts.Add(oldPort);
            }

            RemovePorts(oldPorts);

            List<IPortDescriptor> newPorts = new List<IPortDescriptor>();

            oldPort = GetPort(GlassTouchT6RBlock.ButtonPlayPauseToggleOn);
            if (null == oldPort)
            {
                newPorts.Add(GlassTouchT6RBlock.ButtonPlayPauseToggleOn);
            }

            oldPort = GetPort(GlassTouchT6RBlock.ButtonPlayPauseToggleOff);
            if (null == oldPort)
            {
                newPorts.Add(GlassTouchT6RBlock.ButtonPlayPauseToggleOff);
            }

            // Only add non-existent ports
            if (newPorts.Count > 0)
            {
                oldPorts = CreateDesignTimePorts(newPorts);
                for (int newPortIndex = 0; newPortIndex < oldPorts.Count; ++newPortIndex)
                {
                    bool inserted = false;
                    oldPort = oldPorts[newPortIndex];
                    int newPortSortOrder = _portSortOrder[oldPort.Identifier];

                    // Search for a port where the new port shall be inserted
                    for (int existingPortIndex = 0; existingPortIndex < Ports.Count; ++existingPortIndex)
                    {
                        IDesignTimePort existingPort = Ports[existingPortIndex];

                        int existingPortSortOrder;
                        // The play-pause toggle on port (rank 55) lands before the on/off toggle
                        // off port (rank 56) when that port is present.
                        if (_portSortOrder.TryGetValue(existingPort.Identifier, out existingPortSortOrder))
                        {
                            if (existingPortSortOrder > newPortSortOrder)
                            {
                                InsertPort(existingPortIndex, oldPort);
                                inserted = true;
                                break;
                            }
                        }
                    }

                    if (!inserted)
                    {
                        // Appended when no ranked port follows it, as for toggle off at rank 63.
                        AddPorts(new List<IDesignTimePort> {oldPort});
                    }
                }
            }
        }
    }
}
