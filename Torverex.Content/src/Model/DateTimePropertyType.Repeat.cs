/*
 * Singleton property type named "DateTime" that serializes through DateTimeSerializer and builds
 * DateTimeDesignTimeProperty or DateTimeRuntimeProperty objects, so its design-time values print
 * in the "r" format.
 */
using Torverex.Base.Data.Serialization;
using System;

namespace Torverex.Content.Model
{
    sealed class DateTimePropertyType : ValueTypePropertyType<DateTime>
    {
        public static readonly DateTimePropertyType Instance = new DateTimePropertyType();

        /// <summary>
        /// Private constructor; callers use Instance, which DateTimeProperty.Type also exposes.
        /// </summary>
        private DateTimePropertyType()
            : base("DateTime", DateTimeSerializer.Instance)
        {
        }

        protected override DesignTimeProperty<DateTime> CreateDesignTimeInstance
                (DesignTimeContentObject owner, ContentObjectPropertyDescriptor<DateTime, DateTime> description)
        { return new DateTimeDesignTimeProperty(owner, description); }

        protected override RuntimeProperty<DateTime> CreateRuntimeInstance
                (RuntimeContentObject owner, ContentObjectPropertyDescriptor<DateTime, DateTime> description)
        { return new DateTimeRuntimeProperty(owner, description); }
    }
}
