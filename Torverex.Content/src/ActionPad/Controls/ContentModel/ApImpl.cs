/*
 * Serves as the base runtime object for ActionPad controls. It keeps the IActionPadHandler given
 * at construction, caches the latest script JSON, and raises events when a property or the script
 * content changes. Subclasses call the protected Fire methods. BeginSkipUpdate and EndSkipUpdate
 * toggle a flag that is left for subclasses to read.
 */
using System;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ContentModel
{
    public class ApImpl : RuntimeContentObject
    {
        /// <summary>
        /// This is a plain bool, not a counter, so EndSkipUpdate clears it even if BeginSkipUpdate
        /// was called several times.
        /// </summary>
        protected bool _shouldSkipUpdate = false;
        private string _json;
        private readonly IActionPadHandler _actionPadHandler;

        public ApImpl(RuntimeContent owner, ContentObjectType type, Guid id, IActionPadHandler actionPadHandler, object designTimeObjectIdentificator) : base(owner, type, id, designTimeObjectIdentificator)
        {
            _actionPadHandler = actionPadHandler;
        }

        public string Json
        {
            get
            {
                return _json;
            }
            protected set
            {
                _json = value;
            }
        }
        protected IActionPadHandler ActionPadHandler
        {
            get
            {
                return _actionPadHandler;
            }
        }

        public event EventHandler<ApPropertyUpdatedEventArgs> ApPropertyUpdated;
        public event EventHandler<ApScriptContentUpdatedEventArgs> ApScriptContentUpdated;

        /// <summary>
        /// An empty virtual hook for subclasses to override.
        /// </summary>
        public virtual void Rebuilt()
        {
        }

        protected void FireApPropertyUpdated(ContentObjectPropertyDescriptor descriptor, object value)
        {
            ApPropertyUpdated?.Invoke(this, new ApPropertyUpdatedEventArgs(descriptor, value));
        }

        /// <summary>
        /// The JSON is stored and written to ApBasic.PropertySettings before any handlers run, so
        /// handlers see the new settings. The LastUpdated counter is bumped by one afterwards, once
        /// per call.
        /// </summary>
        protected void FireApScriptContentUpdated(string id, string json, string tabId)
        {
            Json = json;
            SetPropertyValueInternal(ApBasic.PropertySettings, Json);

            ApScriptContentUpdated?.Invoke(this, new ApScriptContentUpdatedEventArgs(id, json, tabId));

            var lastUpdated = GetPropertyValue(ApBasic.PropertyLastUpdated);
            lastUpdated++;
            SetPropertyValueInternal(ApBasic.PropertyLastUpdated, lastUpdated);
        }

        public void BeginSkipUpdate()
        {
            _shouldSkipUpdate = true;
        }

        public void EndSkipUpdate()
        {
            _shouldSkipUpdate = false;
        }
    }
}
