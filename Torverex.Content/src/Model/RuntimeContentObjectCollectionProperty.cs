/*
 * Runtime list of references to other content objects that keeps each referenced object informed
 * of which properties hold it. Every non-null element is registered with AddManagedProperty on
 * construction or assignment and unregistered with RemoveManagedProperty when replaced. Writes run
 * under the owner's GlobalLock. When RuntimeContentObject.ManageReferenceCounterOnValueAccess is
 * set, each read of Value adds one reference per non-null element. ReleaseRuntimeObjectInstance
 * lets a released object be cut out of the list, and the property has no text form.
 */
using System.Collections.Generic;

namespace Torverex.Content.Model
{
    sealed class RuntimeContentObjectCollectionProperty : RuntimeProperty<IList<RuntimeContentObject>>
    {
        public RuntimeContentObjectCollectionProperty(RuntimeContentObject owner, ContentObjectPropertyDescriptor<CollectionPropertyValue<DesignTimeContentObject>, IList<RuntimeContentObject>> description, RuntimeContentObject[] initialValue)
            : base(owner, description, initialValue)
        {
            // Initial elements are registered here; null slots are allowed and skipped.
            if (initialValue != null)
            {
                for (int loop = 0; loop < initialValue.Length; loop++)
                {
                    if (initialValue[loop] != null)
                    {
                        initialValue[loop].AddManagedProperty(this);
                    }
                }
            }
        }

        public override IList<RuntimeContentObject> Value
        {
            get
            {
                var value = base.Value;
                if (value != null)
                {
                    for (int loop = 0; loop < value.Count; loop++)
                    {
                        var valueObject = value[loop];

                        // A list of three slots with one null adds two references on every read;
                        // reads of base.Value elsewhere in this class avoid this count.
                        if (RuntimeContentObject.ManageReferenceCounterOnValueAccess)
                        {
                            if (valueObject != null)
                            {
                                valueObject.AddReference();
                            }
                        }
                    }
                }
                return value;
            }
            set
            {
                lock (this.OwnerObject.Owner.GlobalLock)
                {
                    var currentValues = base.Value;
                    // Assigning the instance already held changes nothing, so its elements are not
                    // unregistered and registered again.
                    if (!object.ReferenceEquals(currentValues, value))
                    {
                        if (currentValues != null)
                        {
                            for (int loop = 0; loop < currentValues.Count; loop++)
                            {
                                if (currentValues[loop] != null)
                                {
                                    currentValues[loop].RemoveManagedProperty(this);
                                }
                            }
                        }
                        if (value != null)
                        {
                            // Elements are copied into a new array, so later changes to the
                            // caller's list neither alter the stored value nor bypass the
                            // registration.
                            var newValues = new RuntimeContentObject[value.Count];
                            for (int loop = 0; loop < value.Count; loop++)
                            {
                                newValues[loop] = value[loop];
                                if (newValues[loop] != null)
                                {
                                    newValues[loop].AddManagedProperty(this);
                                }
                            }
                            base.Value = newValues;
                        }
                        else
                        {
                            base.Value = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// プロパティの現在の値を文字列で取得します。
        /// </summary>
        public override string GetTextValue()
        {
            // A list of references has no text form; TryParse likewise always fails.
            return null;
        }

        /// <summary>
        /// 文字列の内容を読み取り分析することによって、プロパティ値への設定を行います。
        /// </summary>
        public override bool TryParse(string textValue)
        {
            return false;
        }

        /// <summary>
        /// Writes go through base.Value and bypass this class's setter, so its lock and its
        /// RemoveManagedProperty calls are skipped.
        /// </summary>
        internal override void ReleaseRuntimeObjectInstance(RuntimeContentObject runtimeObject)
        {
            var currentValue = base.Value;

            if (currentValue != null)
            {
                var updatedValue = new RuntimeContentObject[currentValue.Count];
                var isCleared = false;

                for (int loop = 0; loop < currentValue.Count; loop++)
                {
                    var value = currentValue[loop];
                    if (!object.ReferenceEquals(value, runtimeObject))
                    {
                        updatedValue[loop] = value;
                    }
                    else
                    {
                        // Matching slots become null rather than being removed, which keeps
                        // positions: [A, B, A] releasing A gives [null, B, null]. Without a match,
                        // Value is left as it is.
                        updatedValue[loop] = null;
                        isCleared = true;
                    }
                }

                if (isCleared)
                {
                    base.Value = updatedValue;
                }
            }
        }
    }
}
