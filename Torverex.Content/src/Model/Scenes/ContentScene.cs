/*
 * Defines the content scene base class and the helpers that derive concrete scene classes and
 * types from it. CreateClass gives each derived class a Values collection of the caller's element
 * type, plus shared collections for function positions and sizes. CreateType checks that a class
 * descends from Class before wrapping it in a ContentSceneType. ContentSceneTypes uses both
 * helpers to build its color, intensity and RGBW scenes.
 */
using Torverex.Content.Model.Sequencer;
using Torverex.Scripting.Compatibility;

using System;

namespace Torverex.Content.Model.Scenes
{
    public static class ContentScene 
    {
        /// <summary>
        /// Writable string holding the Values identifier. CreateClass writes the same literal
        /// instead of reading this field, so changing one does not change the other.
        /// </summary>
        public static String PropertyNameValues = "Torverex.ContentScene.Values";

		/// <summary>
		/// Each of these descriptors is a single instance shared by every class that CreateClass
		/// makes, and each starts with a null initial collection.
		/// </summary>
		public static readonly Vector3DCollectionPropertyDescriptor PropertyFunctionPositions = new Vector3DCollectionPropertyDescriptor(
			"Torverex.ContentScene.FunctionPositions",
			"Function Positions",
			ContentObjectPropertyAccess.FullAccess,
			null,			
			"ContentScene.FunctionPositions");
		public static readonly Size3DCollectionPropertyDescriptor PropertyFunctionSizes = new Size3DCollectionPropertyDescriptor(
			"Torverex.ContentScene.FunctionSizes",
			"Function Sizes",
			ContentObjectPropertyAccess.FullAccess,
			null,
			"ContentScene.FunctionSizes");

		public static readonly ContentClass Class = new ContentClass(
			"Torverex.ContentScene",
			"Torverex.ContentScene",
			"ContentScene.Class");

		/// <summary>
		/// Each call makes a new Values descriptor with the caller's element type and initial
		/// value, while positions and sizes reuse the shared descriptors.
		/// </summary>
		public static ContentClass CreateClass<TValueType>(String name, String identifier, String description, CollectionPropertyType<TValueType> valuesPropertyType, CollectionPropertyValue<TValueType> valuesInitialValue)
		{
			return new ContentClass(name, identifier, description,
					Class,
					new ContentObjectPropertyDescriptor[]
					{
					    new CollectionPropertyDescriptor<TValueType>(
                            "Torverex.ContentScene.Values",
                            "Torverex.ContentScene.Values",
                            valuesPropertyType,
                            ContentObjectPropertyAccess.FullAccess,
                            valuesInitialValue,
                            "Torverex.ContentScene.Values"),
						PropertyFunctionPositions,
						PropertyFunctionSizes
					});
		}

		/// <summary>
		/// Throws ArgumentException for any class without Class among its ancestors.
		/// </summary>
		public static ContentObjectType CreateType(String name, String identifier, ContentClass contentClass)
        {
            if (!contentClass.IsKindOf(Class))
            {
                throw new ArgumentException("Content class must be a Content Scene class.", "contentClass");
            }

            return new ContentSceneType(name, identifier, contentClass);
        }
    }
}
