using System;

namespace Torverex.Content.Model
{
    /// <summary>
    /// Builds design-time and runtime property instances and copies values from design-time to
    /// runtime. The two value types are stored only for reflection by callers.
    /// </summary>
    public abstract class ContentObjectPropertyType
    {
        private readonly string name;
        private readonly Type designTimeValueType;
        private readonly Type runtimeValueType;


        /// <summary>
        /// Arguments are stored as given, with no null checks.
        /// </summary>
        protected ContentObjectPropertyType(string name, Type designTimeValueType, Type runtimeValueType)
        {
            this.name = name;
            this.designTimeValueType = designTimeValueType;
            this.runtimeValueType = runtimeValueType;
        }


        public abstract DesignTimeProperty CreateDesignTimeInstance(DesignTimeContentObject owner,
            ContentObjectPropertyDescriptor description);

        public abstract RuntimeProperty CreateRuntimeInstance(RuntimeContentObject owner,
            ContentObjectPropertyDescriptor description);

        /// <summary>
        /// Copies the value of a design-time property into its runtime counterpart. The security
        /// token is passed through to the implementation.
        /// </summary>
        public abstract void AssignDesignTimePropertyValueToRuntime(RuntimeContent runtimeContent,
            DesignTimeProperty source, RuntimeProperty target, object securityToken);


        /// <summary>Gets the name of the type</summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>Gets the .NET <see cref="Type" /> that represents a <see cref="DesignTimeProperty" /> created from this type</summary>
        public Type DesignTimeValueType
        {
            get { return designTimeValueType; }
        }

        /// <summary>Gets the .NET <see cref="Type" /> that represents a <see cref="RuntimeProperty" /> created from this type</summary>
        public Type RuntimeValueType
        {
            get { return runtimeValueType; }
        }
    }
}
