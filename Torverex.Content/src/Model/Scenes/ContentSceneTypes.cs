/*
 * Builds the three concrete scene kinds (color, intensity and RGBW), each as a class, an object
 * type and an object-reference property type tied to that class. The static constructor finishes
 * one kind at a time, because both the type helper and the reference helper take the class just
 * made. Each class gets ContentScene's shared properties plus a Values collection of
 * ProPhotoColor, HdrIntensity or RgbwColor elements, starting from a new CollectionPropertyValue.
 * SceneEffectTypes reads the reference property types to give scene effects their scene slot.
 */
using Torverex.Content.Model.Sequencer;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.Model.Scenes
{
    public static class ContentSceneTypes
    {
		public static readonly ContentClass ColorClass;
		public static readonly ContentClass IntensityClass;
		public static readonly ContentClass RgbwClass;

		public static readonly ContentObjectType ColorType;
		public static readonly ContentObjectType IntensityType;
		public static readonly ContentObjectType RgbwType;

		public static readonly ObjectRefPropertyType ColorPropertyType;
		public static readonly ObjectRefPropertyType IntensityPropertyType;
		public static readonly ObjectRefPropertyType RgbwPropertyType;

		static ContentSceneTypes()
		{
			// Name and identifier receive the same string, and CreateContentSceneTypeHelper then
			// reuses both for the type.
			ColorClass = CreateContentSceneClassHelper<ProPhotoColor>("Torverex.ContentScene.ColorScene", "Torverex.ContentScene.ColorScene",
				"ColorScene.Class", ContentScenePropertyType.ColorScene);
			ColorType = CreateContentSceneTypeHelper(ColorClass);
			ColorPropertyType = CreateContentSceneRefPropertyTypeHelper(ColorClass);

			IntensityClass = CreateContentSceneClassHelper<HdrIntensity>("Torverex.ContentScene.IntensityScene", "Torverex.ContentScene.IntensityScene",
				"IntensityScene.Class", ContentScenePropertyType.IntensityScene);
			IntensityType = CreateContentSceneTypeHelper(IntensityClass);
			IntensityPropertyType = CreateContentSceneRefPropertyTypeHelper(IntensityClass);

			RgbwClass = CreateContentSceneClassHelper<RgbwColor>("Torverex.ContentScene.RgbwScene", "Torverex.ContentScene.RgbwScene",
				"RgbwScene.Class", ContentScenePropertyType.RgbwScene);
			RgbwType = CreateContentSceneTypeHelper(RgbwClass);
			RgbwPropertyType = CreateContentSceneRefPropertyTypeHelper(RgbwClass);
		}

		/// <summary>
		/// Each call supplies its own new initial collection value rather than sharing one instance
		/// across kinds.
		/// </summary>
		private static ContentClass CreateContentSceneClassHelper<TValueType>(string name, string identifier, string description, CollectionPropertyType<TValueType> valuesPropertyType)
		{
			return ContentScene.CreateClass(name, identifier, description,
				valuesPropertyType, new CollectionPropertyValue<TValueType>());
		}
		/// <summary>
		/// The type copies its class's display name and identifier.
		/// </summary>
		private static ContentObjectType CreateContentSceneTypeHelper(ContentClass contentClass)
		{
			return ContentScene.CreateType(contentClass.DisplayName, contentClass.Identifier, contentClass);
		}
		/// <summary>
		/// The reference property type is named after the class and bound to it.
		/// </summary>
		private static ObjectRefPropertyType CreateContentSceneRefPropertyTypeHelper(ContentClass contentClass)
		{
			return new ObjectRefPropertyType(contentClass.DisplayName, contentClass);
		}
	}
}
