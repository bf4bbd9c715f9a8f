/*
 * Represents content objects as a block data type that can back block properties but never ports,
 * and holds the content stores it resolves objects from. ContentObjectDataTypeProvider hands out
 * one ContentObjectBlockDataType per content class, plus a shared unfiltered one for a null class.
 * It keeps the design-time and runtime content stores that Initialize sets and Uninitialize
 * clears. Parsing, design-time property creation and design-to-runtime assignment all read those
 * static stores, so Initialize has to run first: until then parsing returns false, and the other
 * two throw once they need a store. Values travel as text through their IDs and come back by GUID
 * lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torverex.Base.Data.Serialization;
using Torverex.Content.Model;
using SympholightCore.Workflow.Engine;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Model.DataTypes
{
	sealed class ContentObjectBlockDataType : BlockDataType<DesignTimeContentObject, RuntimeContentObject>, IContentObjectBlockDataType
	{
		/// <summary>
		/// A null class names the type "ContentObject"; otherwise the class's Identifier names it,
		/// so each filtered type carries its class's identifier.
		/// </summary>
		internal ContentObjectBlockDataType(ContentClass contentClass) : base((contentClass == null ? "ContentObject" : contentClass.Identifier), false)
		{
			ContentClass = contentClass;
		}

		public ContentClass ContentClass { get; }

		/// <summary>
		/// Both port factories throw, so this type can only back block properties.
		/// </summary>
		public override IDesignTimePort CreateDesignTimeInstance(IDesignTimeBlock owner, IPortDescriptor description)
		{
			throw new InvalidOperationException("Content Objects cannot be used with Workflow ports.");
		}
		public override IDesignTimeBlockProperty CreateDesignTimeInstance(IDesignTimeBlock owner, BlockPropertyDescriptor description)
		{
			// The store is checked first, so an uninitialized provider fails here with a message
			// rather than giving the property a null store.
			if (ContentObjectDataTypeProvider.DesignTimeContent == null)
			{
				throw new InvalidOperationException("ContentObjectDataTypeProvider has not been initialized.");
			}

			// The cast throws InvalidCastException for any descriptor that is not a
			// ContentObjectBlockPropertyDescriptor.
			var d = (ContentObjectBlockPropertyDescriptor)description;
			return new ContentObjectDesignTimeBlockProperty(ContentObjectDataTypeProvider.DesignTimeContent, d, owner);
		}
		/// <summary>
		/// The text form is the object's ID, which the Parse methods read back as a GUID; a null
		/// object gives null text.
		/// </summary>
		public override string GetTextValueForDesignTime(DesignTimeContentObject value)
		{
			if (value == null) return null;
			return value.ID.ToString();
		}
		public override string GetTextValueForRuntime(RuntimeContentObject value)
		{
			if (value == null) return null;
			return value.ID.ToString();
		}
		/// <summary>
		/// value starts as the fallback and only changes on a successful lookup. With no
		/// design-time store the result is false. Empty text gives true and keeps the fallback, so
		/// "" with fallback X yields true and X. Text that is not a GUID, or a GUID the store
		/// doesn't find, gives false and still leaves X.
		/// </summary>
		public override bool ParseTextValueForDesignTime(string textValue, DesignTimeContentObject fallbackValue, out DesignTimeContentObject value)
		{
			value = fallbackValue;

			if (ContentObjectDataTypeProvider.DesignTimeContent == null) return false;

			if (String.IsNullOrEmpty(textValue)) return true;

			Guid id;
			if (Guid.TryParse(textValue, out id))
			{
				var c = ContentObjectDataTypeProvider.DesignTimeContent.Find(id);
				if (c != null)
				{
					value = c;
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// Follows the same outcomes as the design-time parse, but resolves the GUID through the
		/// runtime store's GetInstance.
		/// </summary>
		public override bool ParseTextValueForRuntime(string textValue, RuntimeContentObject fallbackValue, out RuntimeContentObject value)
		{
			value = fallbackValue;

			if (ContentObjectDataTypeProvider.RuntimeContent == null) return false;

			if (String.IsNullOrEmpty(textValue)) return true;

			Guid id;
			if (Guid.TryParse(textValue, out id))
			{
				var c = ContentObjectDataTypeProvider.RuntimeContent.GetInstance(id, true);
				if (c != null)
				{
					value = c;
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		protected override void AssignDesignTimePropertyValueToRuntime(DesignTimeContentObject designTimeValue, RuntimeBlockProperty<RuntimeContentObject> target, object securityToken)
		{
			// A null value is passed on without touching the runtime store, so clearing a property
			// works even before Initialize.
			if (designTimeValue == null)
			{
				target.UpdatePropertyFromOwner(securityToken, null);
				return;
			}

			if (ContentObjectDataTypeProvider.RuntimeContent == null)
			{
				throw new InvalidOperationException("ContentObjectDataTypeProvider has not been initialized.");
			}

			// EnforceInstance yields the runtime object for the design-time one. The release comes
			// after UpdatePropertyFromOwner, so the instance obtained here is given back only once
			// the target has received it.
			var instance = ContentObjectDataTypeProvider.RuntimeContent.EnforceInstance(designTimeValue);
			target.UpdatePropertyFromOwner(securityToken, instance);
			RuntimeContentObject.SafeRelease(instance);
		}
		/// <summary>
		/// No conversions in either direction: both checks report false and both converters throw.
		/// </summary>
		protected override bool CheckCanConvertDesignTime(Type from)
		{
			return false;
		}
		protected override bool CheckCanConvertRuntime(Type from)
		{
			return false;
		}
		protected override object DoConvertDesignTime<TOtherType>(TOtherType from)
		{
			throw new InvalidOperationException();
		}
		protected override object DoConvertRuntime<TOtherType>(TOtherType from)
		{
			throw new InvalidOperationException();
		}
		public override RuntimePort CreateRuntimeInstance(RuntimeBlock owner, IPortDescriptor description, IPortAttribute[] attributes)
		{
			throw new InvalidOperationException("Content Objects cannot be used with Workflow ports.");
		}
		/// <summary>
		/// No store is needed here; only the descriptor cast can fail.
		/// </summary>
		public override RuntimeBlockProperty CreateRuntimeInstance(RuntimeBlock owner, BlockPropertyDescriptor description)
		{
			var d = (ContentObjectBlockPropertyDescriptor)description;
			return new ContentObjectRuntimeBlockProperty(owner, d);
		}
		/// <summary>
		/// Accepts only a descriptor that is already a content object property whose class filter
		/// matches this type's, compared with !=, and returns it unchanged. Any other descriptor
		/// throws, so a property can't be switched to this type or moved between content classes.
		/// </summary>
		public override BlockPropertyDescriptor CreateSuitableDescriptor(BlockPropertyDescriptor source)
		{
			var existing = source as ContentObjectBlockPropertyDescriptor;

			if (existing == null)
			{
				throw new InvalidOperationException("The type of content object block properties is not changeable.");
			}

			if (existing.Type.ContentClass != this.ContentClass)
			{
				throw new InvalidOperationException("The class filter for the content object block property must match.");
			}

			return source;
		}
	}

	static class ContentObjectDataTypeProvider
	{
		/// <summary>
		/// Filtered types, one per content class, filled lazily by GetDataTypeForContentClass; null
		/// never becomes a key.
		/// </summary>
		static readonly Dictionary<ContentClass, ContentObjectBlockDataType> _dataTypesForContentClasses = new Dictionary<ContentClass, ContentObjectBlockDataType>();
		public static ContentObjectBlockDataType UnfilteredType { get; } = new ContentObjectBlockDataType(null);
		public static DesignTimeContent DesignTimeContent { get; private set; }
		public static RuntimeContent RuntimeContent { get; private set; }

		/// <summary>
		/// Repeated calls for the same class return the same cached instance; a null class returns
		/// the shared UnfilteredType.
		/// </summary>
		public static ContentObjectBlockDataType GetDataTypeForContentClass(ContentClass contentClass)
		{
			if (contentClass == null) return UnfilteredType;
			ContentObjectBlockDataType dataType;
			if (_dataTypesForContentClasses.TryGetValue(contentClass, out dataType)) return dataType;
			dataType = new ContentObjectBlockDataType(contentClass);
			_dataTypesForContentClasses.Add(contentClass, dataType);
			return dataType;
		}

		/// <summary>
		/// Sets both stores used by the data type; after Uninitialize resets them to null, parsing
		/// returns false again.
		/// </summary>
		internal static void Initialize(DesignTimeContent designTimeContent, RuntimeContent runtimeContent)
		{
			DesignTimeContent = designTimeContent;
			RuntimeContent = runtimeContent;
		}

		internal static void Uninitialize()
		{
			DesignTimeContent = null;
			RuntimeContent = null;
		}
	}
}
