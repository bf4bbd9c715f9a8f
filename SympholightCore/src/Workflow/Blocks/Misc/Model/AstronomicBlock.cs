/*
 * Declares the astronomic settings shared by the astronomic condition and trigger blocks: event
 * kind, twilight type, place name and country, latitude and longitude as degrees, minutes and a
 * sign, two minute offsets and three time zone names. The condition and trigger block types both
 * list these same descriptor instances, so an edit here changes both block types at once. Field
 * initializers run before the static constructor body. That ordering lets the constructor attach
 * value ranges and grid-visibility attributes to objects that already exist.
 */
using System;
using Torverex.Contracts.Internal.Astronomy;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    public static class AstronomicBlock
    {
        #region Properties
        /// <summary>
        /// The first argument of each descriptor is its key. The second is its label, the third its
        /// default and the last its description. The design-time blocks overwrite every one of
        /// these defaults with configuration values when they are created.
        /// </summary>
        public static readonly EnumBlockPropertyDescriptor<AstronomicEvent> PropertyAstronomicEvent = new EnumBlockPropertyDescriptor<AstronomicEvent>("AstronomicEvent", "Astronomic Event", AstronomicEvent.TwilightAm, WorkflowPropertyAccess.FullAccess, "Astronomic Event Property");
        public static readonly EnumBlockPropertyDescriptor<Twilight> PropertyTwilight = new EnumBlockPropertyDescriptor<Twilight>("Twilight", "Twilight", Twilight.Civil, WorkflowPropertyAccess.FullAccess, "Twilight Type");
        /// <summary>
        /// The place name and country are plain strings with no validation here.
        /// </summary>
        public static readonly StringBlockPropertyDescriptor PropertyLocationName = new StringBlockPropertyDescriptor("LocationName", "Location Name", "Berlin", WorkflowPropertyAccess.FullAccess, "Name of the City");
        public static readonly StringBlockPropertyDescriptor PropertyLocationCountry = new StringBlockPropertyDescriptor("LocationCountry", "Location Country", "GERMANY", WorkflowPropertyAccess.FullAccess, "Name of the Country");
        /// <summary>
        /// The defaults describe 52°27' North, 13°18' East, split across the degree, minute and
        /// sign properties below.
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor PropertyLocationLatitudeDegrees = new Int64BlockPropertyDescriptor("LatitudeDegrees", "Latitude °", 52, WorkflowPropertyAccess.FullAccess, "Latitude Degrees");
        public static readonly Int64BlockPropertyDescriptor PropertyLocationLatitudeMinutes = new Int64BlockPropertyDescriptor("LatitudeMinutes", "Latitude Min", 27, WorkflowPropertyAccess.FullAccess, "Latitude Minutes");
        /// <summary>
        /// Latitude and longitude use separate sign enums, so a coordinate's direction is never
        /// carried by a negative degree value.
        /// </summary>
        public static readonly EnumBlockPropertyDescriptor<LatitudeSign> PropertyLocationLatitudeSign = new EnumBlockPropertyDescriptor<LatitudeSign>("LatitudeSign", "Latitude Sign", LatitudeSign.North, WorkflowPropertyAccess.FullAccess, "-1 South, +1 North");
        public static readonly Int64BlockPropertyDescriptor PropertyLocationLongitudeDegrees = new Int64BlockPropertyDescriptor("LongitudeDegrees", "Longitude °", 13, WorkflowPropertyAccess.FullAccess, "Longitude Degrees");
        public static readonly Int64BlockPropertyDescriptor PropertyLocationLongitudeMinutes = new Int64BlockPropertyDescriptor("LongitudeMinutes", "Longitude Min", 18, WorkflowPropertyAccess.FullAccess, "Longitude Minutes");
        public static readonly EnumBlockPropertyDescriptor<LongitudeSign> PropertyLocationLongitudeSign = new EnumBlockPropertyDescriptor<LongitudeSign>("LongitudeSign", "Longitude Sign", LongitudeSign.East, WorkflowPropertyAccess.FullAccess, "-1 = East, +1 = West");
        /// <summary>
        /// This is a signed minute count, so a negative value can be stored. The static constructor
        /// gives it no range.
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor PropertyTimeOffset = new Int64BlockPropertyDescriptor("TimeOffset", "Time Offset", 0, WorkflowPropertyAccess.FullAccess, "Offset in minutes on which the astronomic event should be fired");
        /// <summary>
        /// The stored key is "StartOffset", not the field name. Renaming the field leaves the key
        /// unchanged, and changing the key string changes which value is looked up.
        /// </summary>
        public static readonly Int64BlockPropertyDescriptor PropertyLatestStartOffset = new Int64BlockPropertyDescriptor("StartOffset", "Start Offset (Min)", 0, WorkflowPropertyAccess.FullAccess, "Offset of minutes after which the event is executed if it was not checked and executed before");

        // The following properties are needed for internal calculation.
        public static readonly StringBlockPropertyDescriptor PropertyTimeZoneStandardName = new StringBlockPropertyDescriptor("TimeZoneStandardName", "Timezone Standard Name", "W. Europe Standard Time", WorkflowPropertyAccess.FullAccess, "The standardname of the Timezone");
        /// <summary>
        /// These time zone strings are not checked against any time zone list here.
        /// </summary>
        public static readonly StringBlockPropertyDescriptor PropertyTimeZoneDisplayName = new StringBlockPropertyDescriptor("TimeZoneDisplayName", "Timezone Display Name", "(UTC+01:00) Amsterdam, Berlin, Bern, Rome, Stockholm, Vienna", WorkflowPropertyAccess.FullAccess, "The displayname of the Timezone");
        /// <summary>
        /// The key's casing, "DayLight", differs from the field name's "Daylight". Code that looks
        /// up by key must match the string, not the field name.
        /// </summary>
        public static readonly StringBlockPropertyDescriptor PropertyTimeZoneDaylightName = new StringBlockPropertyDescriptor("TimeZoneDayLightName", "Timezone Daylight Name", "W. Europe Daylight Time", WorkflowPropertyAccess.FullAccess, "The daylightname of the Timezone");
        #endregion

        /// <summary>
        /// The class's first static access runs this constructor, and each block type's property
        /// array touches these fields. So every descriptor has its attributes attached before the
        /// block types are built from it.
        /// </summary>
        static AstronomicBlock()
        {
            // Both minute properties get a 0–60 range. Both degree properties below get a 0–360
            // range, and the sign enums carry direction instead.
            PropertyLocationLongitudeMinutes.AddAttributes(new BlockPropertyValueRangeAttribute(0L, 60L), new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyLocationLatitudeMinutes.AddAttributes(new BlockPropertyValueRangeAttribute(0L, 60L), new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyLocationLongitudeDegrees.AddAttributes(new BlockPropertyValueRangeAttribute(0L, 360L), new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyLocationLatitudeDegrees.AddAttributes(new BlockPropertyValueRangeAttribute(0L, 360L), new BlockPropertyPropertyGridVisibleAttribute(false));
            // The remaining properties get no range, only the grid-visibility attribute. All
            // fifteen descriptors end up with visibility set to false.
            PropertyAstronomicEvent.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyTwilight.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyTimeZoneStandardName.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyTimeZoneDisplayName.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyTimeZoneDaylightName.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyLocationName.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyLocationCountry.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyLocationLatitudeSign.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyLocationLongitudeSign.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyTimeOffset.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
            PropertyLatestStartOffset.AddAttributes(new BlockPropertyPropertyGridVisibleAttribute(false));
        }
    }
}
