/*
 * Base for effects applied to the stage state: callers use Transform, which passes the sequencer,
 * state and opacity unchanged to the subclass's OnTransform.
 */
using System;
using Torverex.Content.Model;
using Torverex.Contracts.Internal.Engine;

namespace Torverex.OldRenderEngine.Sequencer.Engine
{
    internal abstract class PostRenderEffectImpl : RuntimeContentObject
    {
        #region Construction

        protected PostRenderEffectImpl(RuntimeContent owner, ContentObjectType type, Guid id, object designTimeObjectIdentificator) :
            base(owner, type, id, designTimeObjectIdentificator)
        {
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Transforms the current stage.
        /// </summary>
        /// <param name="sequencer">The sequencer engine.</param>
        /// <param name="state">The current stage state.</param>
        /// <param name="opacity">The opacity.</param>
        public void Transform(Sequencer sequencer, IStageState state, float opacity)
        {
            OnTransform(sequencer, state, opacity);
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Subclasses apply the effect here; opacity arrives exactly as given to Transform, with no
        /// scaling in this class.
        /// </summary>
        protected abstract void OnTransform(Sequencer sequencer, IStageState state, float opacity);

        #endregion

    }
}
