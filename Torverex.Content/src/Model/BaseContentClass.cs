/*
 * Builds the root content class once, in the static constructor, from two string property
 * descriptors, and exposes it through Instance. The descriptors are also public fields so other
 * code can refer to them directly.
 */
namespace Torverex.Content.Model {
    #region Using Directives

    using Torverex.Content.Model.Attributes;

    #endregion

    #region Auxiliary methods

    public static class BaseContentClass {

        public static readonly StringPropertyDescriptor PropertyIdentifier;
        public static readonly StringPropertyDescriptor PropertyDisplayName;
        public static readonly ContentClass Instance;
        /// <summary>
        /// Order matters: both descriptors must exist before the array is built, and the array
        /// before ContentClass.Create, or the class would receive nulls.
        /// </summary>
        static BaseContentClass() {
            // HC.K(973) is passed as both the first and second arguments; the default value and
            // the last argument are null.
            BaseContentClass.PropertyIdentifier = new StringPropertyDescriptor(A.HC.K(973), A.HC.K(973), ContentObjectPropertyAccess.DesignTimeRuntimeReadable, default(System.String), A.HC.K(994), default(System.String));
            BaseContentClass.PropertyDisplayName = new StringPropertyDescriptor(A.HC.K(1063), A.HC.K(1086), ContentObjectPropertyAccess.DesignTimeRuntimeReadable, default(System.String), A.HC.K(1111), default(System.String));
            // The array holds what AddAttributes returns: PropertyIdentifier gets three
            // attributes, PropertyDisplayName only the inspectable one.
            ContentObjectPropertyDescriptor[] properties = new ContentObjectPropertyDescriptor[] {
                BaseContentClass.PropertyIdentifier.AddAttributes(new ContentObjectPropertyAttribute[] {
                    new Torverex.Content.Model.Attributes.ContentObjectPropertyInspectableAttribute(),
                    new Torverex.Content.Model.Attributes.ContentObjectPropertyTimelineRepresentedAttribute(),
                    new Torverex.Content.Model.Attributes.ContentObjectPropertyPublishedAttribute() }),
                BaseContentClass.PropertyDisplayName.AddAttributes(new ContentObjectPropertyAttribute[] {
                    new Torverex.Content.Model.Attributes.ContentObjectPropertyInspectableAttribute() })
            };
            // HC.K(1180) is passed as both the first and third arguments, and the last argument is
            // null.
            BaseContentClass.Instance = ContentClass.Create(A.HC.K(1180), A.HC.K(1225), A.HC.K(1180), properties, null);
        }

    }

    #endregion
}
