using System;
using Torverex.Content.ActionPad;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.ShowManagement.Persistence;
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls;

namespace SympholightCore.ActionPad
{
    /// <summary>
    /// Creates instances of the ApToggleButton control.
    /// </summary>
    class ApToggleButtonFactory : ContentObjectFactory
    {
        #region Fields
        
        /// <summary>
        /// Shared by all callers of GetInstance; set on first use and never replaced.
        /// </summary>
        static ApToggleButtonFactory _instance;

        #endregion Fields

        readonly IActionPadHandler _actionPadHandler;
        readonly IShowFileManager _showFileManager;

        /// <summary>
        /// Constructor
        /// </summary>
        public ApToggleButtonFactory(IActionPadHandler actionPadHandler, IShowFileManager showFileManager)
            : base(ApToggleButton.Type)
        {
            _actionPadHandler = actionPadHandler;
            _showFileManager = showFileManager;
        }

        /// <summary>
        /// Singleton access to factory
        /// </summary>
        /// <returns></returns>
        public static ApToggleButtonFactory GetInstance(IActionPadHandler actionPadHandler, IShowFileManager showFileManager)
        {
            // After the first call the arguments are ignored and the instance built with the first
            // handler and show file manager is returned. The check is not synchronized, so
            // concurrent first calls can each construct an instance.
            if (_instance != null)
            {
                return _instance;
            }

            // create new instance since it is not available yet
            _instance = new ApToggleButtonFactory(actionPadHandler, showFileManager);

            return _instance;
        }

        /// <summary>
        /// Creates an runtime instance of a content object with the given ID.
        /// </summary>
        /// <param name="owner">The owning runtime content.</param>
        /// <param name="id">The ID for the runtime object.</param>
        /// <param name="designTimeObjectIdentificator">The design time object ID.</param>
        /// <returns>The created runtime instance.</returns>
        public override RuntimeContentObject CreateInstance(RuntimeContent owner, Guid id, object designTimeObjectIdentificator)
        {
            // Every toggle button made by this factory shares the handler and show file manager
            // passed to the constructor.
            return new ApToggleButtonImpl(
                owner,
                ManufacturedType,
                id,
                _actionPadHandler,
                _showFileManager,
                designTimeObjectIdentificator);
        }
    }
}
