/*
 * Design-time link between an out port and an in port, with a display color and a signal flag id
 * that is fixed at construction. The constructor rejects ports whose descriptor direction lacks
 * the required flag; a port carrying both flags passes either check.
 */
using System;
using Torverex.Contracts;
using Torverex.Contracts.Internal.EventArgs;
using Torverex.Scripting.Compatibility;
using log4net;
using SympholightCore.Workflow.Model.DataTypes;

namespace SympholightCore.Workflow.Model
{
    public sealed class DesignTimeConnection : WorkflowConnection<IDesignTimePort>, IDesignTimeConnection
    {
        private ProPhotoColor _color;

        public DesignTimeConnection(IDesignTimePort inPort, IDesignTimePort outPort)
            : this(inPort, outPort, Guid.Empty)
        {
        }

        public DesignTimeConnection(IDesignTimePort inPort, IDesignTimePort outPort,
            Guid signalFlagId)
            : base(inPort, outPort)
        {
            if ((inPort.PortDescriptor.Direction & PortDirection.In) == 0)
            {
                throw new ArgumentException("Given InPort has wrong direction.");
            }

            if ((outPort.PortDescriptor.Direction & PortDirection.Out) == 0)
            {
                throw new ArgumentException("Given OutPort has wrong direction.");
            }

            // Each connection gets its own color built from the default's components; no handler
            // can be attached yet, so the ColorChanged raised here reaches nobody.
            Color = new ProPhotoColor(DefaultColor.R, DefaultColor.G, DefaultColor.B, DefaultColor.A);

            SignalFlagId = signalFlagId;
        }

        public static readonly ProPhotoColor DefaultColor = ProPhotoColors.Black;

        public Guid SignalFlagId { get; }

        public ProPhotoColor Color
        {
            get { return _color; }
            // ColorChanged fires on every assignment, even when the new color equals the old one.
            set
            {
                var orgValue = _color;
                _color = value;
                ColorChanged?.Invoke(this, new ValueChangedEventArgs<ProPhotoColor>(orgValue, _color));
            }
        }

        public event EventHandler<ValueChangedEventArgs<ProPhotoColor>> ColorChanged;
    }
}
