/*
 * Design-time block property holding a content object, starting at null. Persisted text is parsed
 * through the current data type and accepted only if it fits the descriptor's content class;
 * change hooks keep a reference count on the held object.
 */
using System;
using Torverex.Content.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.Workflow.Model {
	internal sealed class ContentObjectDesignTimeBlockProperty : DesignTimeBlockProperty<DesignTimeContentObject>, IContentObjectDesignTimeBlockProperty {
		private readonly ContentObjectBlockPropertyDescriptor _propertyDescriptor;

		public ContentObjectDesignTimeBlockProperty(DesignTimeContent designTimeContent, ContentObjectBlockPropertyDescriptor propertyDescriptor, IDesignTimeBlock owner) : base(propertyDescriptor, owner, null) {
			this.DesignTimeContent = designTimeContent;
			_propertyDescriptor = propertyDescriptor;
		}

		public DesignTimeContent DesignTimeContent { get; }

		/// <summary>
		/// Returns false and leaves Value untouched when parsing fails or the parsed object's class
		/// is not a kind of the required class; a null result, or a descriptor with no class,
		/// always passes.
		/// </summary>
		protected override bool OnAssignPersistentValue(IPersistentWorkflowProperty source) {
			// special case, content objects always return to an initial value of null
			bool isValueSet = ((IDesignTimeBlockDataType<DesignTimeContentObject>)this.CurrentDataType).ParseTextValueForDesignTime(source.Value, null, out DesignTimeContentObject pValue) &&
			                  (_propertyDescriptor.Type.ContentClass == null || pValue == null || pValue.Type.ContentClass.IsKindOf(_propertyDescriptor.Type.ContentClass));

			if (isValueSet) this.Value = pValue;
			return isValueSet;
		}

		/// <summary>
		/// Release runs before replacement and AddReference after, so each held object gains one
		/// reference per property holding it.
		/// </summary>
		protected override void OnValueChanging() {
			DesignTimeContentObject oldValue = this.Value;
			oldValue?.Release();
		}

		protected override void OnValueChanged() {
			DesignTimeContentObject newValue = this.Value;
			newValue?.AddReference();
		}
	}
}
