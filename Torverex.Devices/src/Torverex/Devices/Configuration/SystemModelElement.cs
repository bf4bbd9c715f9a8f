/*
 * Base for parts of a system model. It ties each element to its model at construction and refuses
 * a null model.
 */
using System;
using Torverex.Devices.Contracts.Internal.Configuration;

namespace Torverex.Devices.Configuration
{
    public abstract class SystemModelElement : ISystemModelElement
    {
        private readonly ISystemModel _model;

        protected SystemModelElement(ISystemModel model)
        {
            // Rejecting null here means Model never returns null for any subclass.
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            _model = model;
        }

        public ISystemModel Model
        {
            get
            {
                return _model;
            }
        }
    }
}
