/*
 * Defines a double-valued property type and the two property objects it builds, one for design
 * time and one for runtime. NumberPropertyType is a singleton reached through Instance, and its
 * two factory overrides each wrap a given owner and descriptor in the matching property class.
 * Both property classes pass the descriptor's InitialValue to their base as the starting value,
 * and add no other behaviour.
 */
namespace A {
    using Torverex.Base.Data.Serialization;

    internal sealed class NumberPropertyType : Torverex.Content.Model.ValueTypePropertyType<double> {
        #region Construction and Destruction

        /// <summary>
        /// Private, so outside this class the type is reached only through Instance; passes
        /// HC.K(962) and DoubleSerializer.Instance to the base.
        /// </summary>
        private NumberPropertyType() : base(HC.K(962), DoubleSerializer.Instance) { }

        public static readonly NumberPropertyType Instance = new NumberPropertyType();
        #endregion

        #region Public methods

        /// <summary>
        /// Builds the design-time wrapper for owner, seeded from description.InitialValue by the
        /// DesignTimeNumberProperty constructor.
        /// </summary>
        protected override Torverex.Content.Model.DesignTimeProperty<double> CreateDesignTimeInstance(
            Torverex.Content.Model.DesignTimeContentObject owner,
            Torverex.Content.Model.ContentObjectPropertyDescriptor<double, double> description) {
            return new DesignTimeNumberProperty(owner, description);
        }

        /// <summary>
        /// Builds the runtime counterpart; the design-time and runtime objects are separate
        /// instances made from the same descriptor.
        /// </summary>
        protected override Torverex.Content.Model.RuntimeProperty<double> CreateRuntimeInstance(
            Torverex.Content.Model.RuntimeContentObject owner,
            Torverex.Content.Model.ContentObjectPropertyDescriptor<double, double> description) {
            return new RuntimeNumberProperty(owner, description);
        }
        #endregion
    }

    /// <summary>
    /// Runtime-side number property with no logic beyond seeding the base with the descriptor's
    /// initial value.
    /// </summary>
    internal sealed class RuntimeNumberProperty : Torverex.Content.Model.RuntimeProperty<double> {
        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the RuntimeNumberProperty class.
        /// </summary>
        /// <param name="owner">
        /// Runtime content object.
        /// 
        /// </param>
        /// <param name="description">
        /// Number property descriptor.
        /// 
        /// </param>
        public RuntimeNumberProperty(
            Torverex.Content.Model.RuntimeContentObject owner,
            Torverex.Content.Model.ContentObjectPropertyDescriptor<double, double> description
        ) : base(owner, description, description.InitialValue) {
        }

        #endregion
    }

    internal sealed class DesignTimeNumberProperty : Torverex.Content.Model.DesignTimeProperty<double> {
        #region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the DesignTimeNumberProperty class.
        /// </summary>
        /// <param name="owner">
        /// Design time content object.
        /// 
        /// </param>
        /// <param name="description">
        /// Number property descriptor.
        /// 
        /// </param>
        internal DesignTimeNumberProperty(Torverex.Content.Model.DesignTimeContentObject owner, Torverex.Content.Model.ContentObjectPropertyDescriptor<double, double> description) : base(owner, description, description.InitialValue) {
        }

        #endregion
    }
}
