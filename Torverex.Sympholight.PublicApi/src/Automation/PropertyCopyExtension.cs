using System.Reflection;

namespace Torverex.Sympholight.PublicApi.Automation;

/// <summary>
/// Defines that the property this attribute is set on represents a property defined by whichever device owns this automation object.
/// </summary>
/// <param name="parentPropertyName">Name of the parent's property to bind this property to.</param>
[AttributeUsage(AttributeTargets.Property)]
public class MatchParentAttribute(string parentPropertyName) : Attribute
{
	/// <summary>
	/// Name of the property representing the parent object when matching its content using <see cref="PropertyCopyExtension"/>.
	/// </summary>
	public readonly string ParentPropertyName = parentPropertyName;
}

/// <summary>
/// Helper class to copy the content of same-typed properties of two objects.
/// </summary>
public static class PropertyCopyExtension
{
	/// <summary>
	/// Copies the properties of two objects to this object.
	/// </summary>
	/// <param name="self">This object.</param>
	/// <param name="parent">Parent object.</param>
	public static void CopyPropertiesFrom(this object self, object parent)
	{
		// GetProperties returns only public properties, including static ones.
		PropertyInfo[] parentProperties = parent.GetType().GetProperties();
		PropertyInfo[] selfProperties = self.GetType().GetProperties();

		foreach (PropertyInfo parentProperty in parentProperties)
		{
			foreach (PropertyInfo selfProperty in selfProperties)
			{
				// The types must be identical. A property typed as a base class or interface of
				// the parent's type is not copied.
				if (parentProperty.Name == selfProperty.Name && parentProperty.PropertyType == selfProperty.PropertyType)
				{
					// A parent property without a public getter, or a self property without a
					// setter, makes this call throw.
					selfProperty.SetValue(self, parentProperty.GetValue(parent));
					break;
				}
			}
		}
	}

	/// <summary>
	/// Copies the properties of two objects to this object, filtering by a <see cref="MatchParentAttribute"/> on the InstanceProperty.
	/// </summary>
	/// <param name="self">This object.</param>
	/// <param name="parent">Instance object.</param>
	public static void MatchPropertiesFrom(this object self, object parent)
	{
		PropertyInfo[] automationProperties = self.GetType().GetProperties();
		foreach (PropertyInfo property in automationProperties)
		{
			// determine if the passed-in property has a MatchParentAttribute
			object[] attrs = property.GetCustomAttributes(typeof(MatchParentAttribute), true);
			bool haveAttribute = false;
			MatchParentAttribute? attr = null;
			foreach (object singleAttr in attrs)
			{
				if (singleAttr.GetType() == typeof(MatchParentAttribute))
				{
					haveAttribute = true;
					attr = (MatchParentAttribute)singleAttr;
					break;
				}
			}
			if (haveAttribute)
			{
				// find the property of the parent that is named 'propertyNameOfParent'
				PropertyInfo[] parentProperties = parent.GetType().GetProperties();
				// If no parent property matches both name and type, this stays null. The target is
				// then overwritten with null, or with the default for value types.
				object? parentPropValue = null;
				foreach (PropertyInfo parentProperty in parentProperties)
				{
					// match the property's name
					if (parentProperty.Name == attr!.ParentPropertyName && parentProperty.PropertyType == property.PropertyType)
					{
						// There is no break here, so if several properties match, the last one
						// found wins.
						parentPropValue = parentProperty.GetValue(parent);
					}
				}
				// set parent's matching prop value to 'self's matching prop
				property.SetValue(self, parentPropValue);
			}
		}
	}
}
