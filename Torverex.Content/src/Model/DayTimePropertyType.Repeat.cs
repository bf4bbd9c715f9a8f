/*
 * Singleton property type named "DayTime" that holds DateTime values, serializes with
 * DayTimeSerializer, and builds DayTimeDesignTimeProperty or DayTimeRuntimeProperty objects, so
 * its design-time values print as time of day only.
 */
using Torverex.Base.Data.Serialization;
using System;

namespace Torverex.Content.Model
{
    sealed class DayTimePropertyType : ValueTypePropertyType<DateTime>
    {
        public static readonly DayTimePropertyType Instance = new DayTimePropertyType();

        /// <summary>
        /// Private constructor; callers use Instance, which DayTimeProperty.Type also exposes.
        /// </summary>
        private DayTimePropertyType()
            : base("DayTime", DayTimeSerializer.Instance)
        {
        }

        protected override DesignTimeProperty<DateTime> CreateDesignTimeInstance
                (DesignTimeContentObject owner, ContentObjectPropertyDescriptor<DateTime, DateTime> description)
        { return new DayTimeDesignTimeProperty(owner, description); }

        protected override RuntimeProperty<DateTime> CreateRuntimeInstance
                (RuntimeContentObject owner, ContentObjectPropertyDescriptor<DateTime, DateTime> description)
        { return new DayTimeRuntimeProperty(owner, description); }
    }
}
