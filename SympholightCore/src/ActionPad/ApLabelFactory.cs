/*
 * Supplies a factory for ActionPad label controls that passes one stored IActionPadHandler to
 * every ApLabelImpl it creates.
 */
using Torverex.Content.ActionPad;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.Model;
using Torverex.Content.ActionPad.Controls.Data;
using System;
using Torverex.Scripting.Compatibility;
using Torverex.Content.ActionPad.Controls;

namespace SympholightCore.ActionPad
{
    internal class ApLabelFactory : ContentObjectFactory
    {
        private static ApLabelFactory _instance;
        private readonly IActionPadHandler _actionPadHandler;
        public ApLabelFactory(IActionPadHandler actionPadHandler) : base( ApLabel.Type )
        {
            _actionPadHandler = actionPadHandler;
        }
        /// <summary>
        /// The first call caches its factory in a static field, so later calls return that factory
        /// and ignore their handler argument. Calling the public constructor directly makes a
        /// separate factory that GetInstance does not return.
        /// </summary>
        public static ApLabelFactory GetInstance(IActionPadHandler actionPadHandler)
        {
            if(_instance != null)
                return _instance;
            _instance = new ApLabelFactory( actionPadHandler );
            return _instance;
        }
        public override RuntimeContentObject CreateInstance( RuntimeContent owner, Guid id, object designTimeObjectIdentificator )
        {
            return new ApLabelImpl( owner, ManufacturedType, id, _actionPadHandler, designTimeObjectIdentificator );
        }
    }
}
