/*
 * Describes the Converter block: its port and property descriptors, the BlockType built from a
 * subset of them, and two lookup tables of which data type names may be converted into which. All
 * state is static and read-only after type initialization. The field initializers for the help
 * texts run first, then the static constructor builds the descriptors, the type and both tables,
 * so the public list methods can be called once the type is touched. CreateForwardConversionList
 * answers "what can this input become" and CreateBackwardConversionList answers "what can produce
 * this output", both keyed by a data type's Name.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;
using System;
using SympholightCore.Workflow.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
    /// <summary>
    /// Determines the properties of blocks of type Converter.
    /// </summary>
    public static class ConverterBlock
    {
        /// <summary>
        /// Message for how the format commands used.
        /// </summary>
        static readonly string _formatCommands = "Examples:\n" +
            "MM/dd/yyyy\n" +
            "dddd, dd MMMM yyyy\n" +
            "dddd, dd MMMM yyyy\n" +
            "dddd, dd MMMM yyyy\n" +
            "dddd, dd MMMM yyyy\n" +
            "dddd, dd MMMM yyyy\n" +
            "dddd, dd MMMM yyyy HH:mm:ss\n" +
            "MM/dd/yyyy HH:mm\n" +
            "MM/dd/yyyy hh:mm tt\n" +
            "MM/dd/yyyy H:mm\n" +
            "MM/dd/yyyy h:mm tt\n" +
            "MM/dd/yyyy HH:mm:ss\n" +
            "MMMM dd\n" +
            "yyyy’-‘MM’-‘dd’T’HH’:’mm’:’ss.fffffffK\n" +
            "ddd, dd MMM yyy HH’:’mm’:’ss ‘GMT’\n" +
            "yyyy’-‘MM’-‘dd’T’HH’:’mm’:’ss\n" +
            "HH:mm\n" +
            "hh:mm tt\n" +
            "H:mm\n" +
            "h:mm tt\n" +
            "HH:mm:ss\n" +
            "yyyy MMMM\n" +
            "\nDefinitions:\n" +
            "'d' day of month\n" +
            "'dd' day of the month in two digits\n" +
            "'ddd' abbreviated day name\n" +
            "'dddd' full day name\n" +
            "'h' 12-hour\n" +
            "'hh' 12-hour in two digits\n" +
            "'H' 24-hour\n" +
            "'HH' 24-hour in two digits\n" +
            "'m' Minutes\n" +
            "'mm' Minutes in two digits\n" +
            "'M' Month\n" +
            "'MM' Month in two digits\n" +
            "'MMM' Short Month Name\n" +
            "'MMMM' Full month name\n" +
            "'s' Seconds\n" +
            "'ss' Seconds in two digits\n" +
            "'t' short AM/PM \n" +
            "'tt' full AM/PM\n" +
            "'y' Year\n" +
            "'yy' Year in two digits\n" +
            "'yyy' Year in four digits\n" +
            "'yyyy' Year in four digits\n" +
            "'K' Time Zone offset\n" +
            "'z' Local operating system's time zone offset\n" +
            "'zz' Local operating system's time zone offset in two digits\n" +
            "'zzz' Local operating system's time zone offset in hour:minutes\n";

        /// <summary>
        /// Message list for the different localizations.
        /// </summary>
        static readonly string _formatLocalization = "Examples:\ninvariant\tInvariant Culture\n" + GetLocalizations();

        /// <summary>
        /// Type descriptor for <see cref="ConverterBlock"/> instances.
        /// </summary>
        public static readonly IBlockType Type;

        /// <summary>
        /// The interchangeable input to select what localization the converter should use.
        /// Values that match to a language and culture follow the RFC 4646 standard respectively:
        /// Examples: nl-BE or en-US.
        /// </summary>
        public static readonly InterchangeableInputDescriptor Localization;

        /// <summary>
        /// Port for accepting an Int64.
        /// </summary>
        public static readonly Int64PortDescriptor Int64PortIn;

        /// <summary>
        /// Port for accepting a Double.
        /// </summary>
        public static readonly DoublePortDescriptor DoublePortIn;

        /// <summary>
        /// Port for accepting a String.
        /// </summary>
        public static readonly StringPortDescriptor StringPortIn;

        /// <summary>
        /// Port for accepting a Bool.
        /// </summary>
        public static readonly BoolPortDescriptor BoolPortIn;

        /// <summary>
        /// Port for accepting an Object.
        /// </summary>
        public static readonly ObjectPortDescriptor ObjectPortIn;

        /// <summary>
        /// Port for outputting an Int64.
        /// </summary>
        public static readonly Int64PortDescriptor Int64PortOut;

        /// <summary>
        /// Port for outputting a Double.
        /// </summary>
        public static readonly DoublePortDescriptor DoublePortOut;

        /// <summary>
        /// Port for outputting a String.
        /// </summary>
        public static readonly StringPortDescriptor StringPortOut;

        /// <summary>
        /// Port for outputting a Bool.
        /// </summary>
        public static readonly BoolPortDescriptor BoolPortOut;

        /// <summary>
        /// Port for outputting an Object.
        /// </summary>
        public static readonly ObjectPortDescriptor ObjectPortOut;

        /// <summary>
        /// Property for specifying the data type to convert from.
        /// </summary>
        public static readonly StringBlockPropertyDescriptor InputPortTypes;

        /// <summary>
        /// Property for specifying the data type to convert to.
        /// </summary>
        public static readonly StringBlockPropertyDescriptor OutputPortTypes;

        /// <summary>
        /// Property for specifying the way we want to treat the input for the date and time conversion.
        /// </summary>
        public static readonly EnumBlockPropertyDescriptor<AvailableDateOrders> InputDateOrder;

        /// <summary>
        /// Property for specifying the rounding rule for converting doubles to Int64.
        /// </summary>
        public static readonly EnumBlockPropertyDescriptor<RoundingRules> MathRoundingRules;

        /// <summary>
        /// Property for specifying the format string for specifying what kind of format is needed for output.
        /// </summary>
        public static readonly StringBlockPropertyDescriptor DateTimeFormat;

        /// <summary>
        /// Maps an input data type name to the output type names it may be converted to; each list
        /// starts with the key type itself.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _forwardConversionTable;
        /// <summary>
        /// Maps an output data type name to the input type names that may be converted to it. It is
        /// the exact inverse of _forwardConversionTable: type X is listed under key Y here exactly
        /// when Y is listed under key X there. Keep both in step when adding or removing a
        /// conversion.
        /// </summary>
        private static readonly Dictionary<string, List<string>> _backwardConversionTable;

        /// <summary>
        /// Type of the available formats for conversion..
        /// </summary>
        public enum AvailableDateOrders
        {
            /// <summary>
            /// Applies Day/Month/Year order to the string that is being converted to datetime.
            /// </summary>
            [Description("Day/Month/Year")]
            DayMonthYear,

            /// <summary>
            /// Applies Month/Day/Year order to the string that is being converted to datetime.
            /// </summary>
            [Description("Month/Day/Year")]
            MonthDayYear,

            /// <summary>
            /// Applies Year/Month/Day order to the string that is being converted to datetime.
            /// </summary>
            [Description("Year/Month/Day")]
            YearMonthDay
        }

        /// <summary>
        /// Static constructor.
        /// </summary>
        static ConverterBlock()
        {
            // Built first in the constructor; its description embeds _formatLocalization, which is
            // already filled because static field initializers run before the static constructor
            // body. The input starts as a property with an empty default, and can be switched to a
            // passive string port.
            Localization = new InterchangeableInputDescriptor(
                new StringPortDescriptor(
                     "Localization",
                     "Localization",
                     PortDirection.In,
                     AllowedPortModes.Passive,
                     null, 1, 1),
                new StringBlockPropertyDescriptor(
                     id: "Localization",
                     name: "Localization",
                     defaultValue: "",
                     access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                     description: "Localization:\n" +
                     "This is used for converting to use a special localization. If empty so we use the current system localization.\n" +
                     _formatLocalization,
                     category: null),
                InterchangeableInputType.Property);

            #region Port Descriptors

            // Each typed input port shares the display name "In" but has its own identifier, so
            // the identifier, not the name, tells the ports apart.
            Int64PortIn = new Int64PortDescriptor(
                 "Int64DataIn",
                 "In",
                 PortDirection.In, AllowedPortModes.Both, "Input Port", 1, 1);

            // Double input, same shape as the other input ports: both active and passive modes
            // allowed.
            DoublePortIn = new DoublePortDescriptor(
                 "DoubleDataIn", 
                 "In",
                 PortDirection.In, AllowedPortModes.Both, "Input Port", 1, 1);

            // String input; together with StringPortOut it forms the starting port set passed to
            // the block type below.
            StringPortIn = new StringPortDescriptor(
                 "StringDataIn", 
                 "In",
                 PortDirection.In, AllowedPortModes.Both, "Input Port", 1, 1);

            // Bool input port, built like the other typed inputs.
            BoolPortIn = new BoolPortDescriptor(
                 "BoolDataIn", 
                 "In",
                 PortDirection.In, AllowedPortModes.Both, "Input Port", 1, 1);

            // Object input port, built like the other typed inputs.
            ObjectPortIn = new ObjectPortDescriptor(
                 "ObjectDataIn",
                 "In",
                 PortDirection.In, AllowedPortModes.Both, "Input Port", 1, 1);
            
            // Output ports mirror the inputs: display name "Out", one per data type, distinguished
            // by identifier.
            Int64PortOut = new Int64PortDescriptor(
                 "Int64DataOut", 
                 "Out",
                 PortDirection.Out, AllowedPortModes.Both, "Output Port", 1, 1);
            
            // Double output port, built like the other typed outputs.
            DoublePortOut = new DoublePortDescriptor(
                 "DoubleDataOut", 
                 "Out",
                 PortDirection.Out, AllowedPortModes.Both, "Output Port", 1, 1);
            
            // String output; paired with StringPortIn in the initial descriptor set.
            StringPortOut = new StringPortDescriptor(
                 "StringDataOut", 
                 "Out",
                 PortDirection.Out, AllowedPortModes.Both, "Output Port", 1, 1);
            
            // Bool output port, built like the other typed outputs.
            BoolPortOut = new BoolPortDescriptor(
                 "BoolDataOut", 
                 "Out",
                 PortDirection.Out, AllowedPortModes.Both, "Output Port", 1, 1);
            
            // Object output port, built like the other typed outputs.
            ObjectPortOut = new ObjectPortDescriptor(
                 "ObjectDataOut", 
                 "Out",
                 PortDirection.Out, AllowedPortModes.Both, "Output Port", 1, 1);

            #endregion

            #region Property Descriptors

            // Default is the String type name, matching the string input port the block type
            // starts with. It is design-time only, unlike OutputPortTypes, which stays readable at
            // runtime.
            InputPortTypes = new StringBlockPropertyDescriptor(
                 id: "InputPortTypes",
                 name: "Data Type",
                 defaultValue: StringDataType.Instance.Name,
                 access: WorkflowPropertyAccess.DesignTimeOnly,
                 description: "The type to convert from.",
                 category: "Input Port");

            // Also defaults to the String name, so a fresh block has a String-to-String conversion
            // selected, which is a valid pair since each forward list contains its own key.
            OutputPortTypes = new StringBlockPropertyDescriptor(
                 id: "OutputPortTypes",
                 name: "Data Type",
                 defaultValue: StringDataType.Instance.Name,
                 access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                 description: "The type to convert to.",
                 category: "Output Port");

            // Defaults to DayMonthYear; the description offers the three AvailableDateOrders
            // values.
            InputDateOrder = new EnumBlockPropertyDescriptor<AvailableDateOrders>(
                 id: "InputDateOrder",
                 name: "Input Date Order",
                 defaultValue: AvailableDateOrders.DayMonthYear,
                 access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                 description: $"The order in which the date is expected. It's either Day/Month/Year, Month/Day/Year or Year/Month/Day.",
                 category: "String to DateTime Conversion");

            // The only descriptor here with FullAccess. Its tooltip states that Round sends x.5
            // up, so 2.5 would give 3, while RoundDown gives 2.
            MathRoundingRules = new EnumBlockPropertyDescriptor<RoundingRules>(
                 id: "Rounding",
                 name: "Rounding Rule",
                 defaultValue: RoundingRules.Round,
                 access: WorkflowPropertyAccess.FullAccess,
                 description: "Round:\t\t x.0 - x.49 -> x \n" +
                 "Round:\t\t x.5 - x.99 -> x+1 \n" +
                 "RoundDown:\t x.x -> x \n" +
                 "DoundUp:\t x.x -> x+1",
                 category: null);

            // Empty by default. The description appends the _formatCommands help text so the
            // property editor shows the format tokens.
            DateTimeFormat = new StringBlockPropertyDescriptor(
                 id: "DateTimeFormat",
                 name: "Format",
                 defaultValue: "",
                 access: WorkflowPropertyAccess.DesignTimeRuntimeReadable,
                 description: $"Format Individual:\n" +
                 "This is used for converting from DateTime to String.\n" +
                 _formatCommands,
                 category: "DateTime to String Conversion");
            
            #endregion

            // Only the string ports are registered with the type at construction.
            var portDescriptors = new IPortDescriptor[] 
            { 
                StringPortIn,
                StringPortOut,
            };
            
            // Only the two data type selectors are registered as block properties at construction;
            // the other property descriptors are not in this array.
            var propertyDescriptors = new BlockPropertyDescriptor[] 
            { 
                InputPortTypes,
                OutputPortTypes,
            };

            // The localization input is passed separately from ports and properties because it can
            // act as either one.
            var inputDescriptors = new[] { Localization };

            // Built after all descriptors exist, since the arrays it receives must hold non-null
            // descriptors.
            Type = new BlockType("TypeConverter",
                 "Converter",
                 true,
                 portDescriptors,
                 propertyDescriptors,
                 inputDescriptors);

            // Init conversion tables
            
            #region Forward Conversion

            _forwardConversionTable = new Dictionary<string, List<string>>();
            
            // Int64 can become Bool, String or DateTime, but not Double or HdrIntensity.
            _forwardConversionTable[Int64DataType.Instance.Name] = new List<string> 
            { 
                Int64DataType.Instance.Name, 
                BoolDataType.Instance.Name, 
                StringDataType.Instance.Name, 
                DateTimeDataType.Instance.Name 
            };
            
            // Double has the widest numeric reach, including HdrIntensity and DateTime.
            _forwardConversionTable[DoubleDataType.Instance.Name] = new List<string> 
            { 
                DoubleDataType.Instance.Name, 
                Int64DataType.Instance.Name, 
                BoolDataType.Instance.Name, 
                StringDataType.Instance.Name,
                HdrIntensityDataType.Instance.Name, 
                DateTimeDataType.Instance.Name 
            };
            
            // String can be parsed into every other type here, including ProPhotoColor, which no
            // other input reaches.
            _forwardConversionTable[StringDataType.Instance.Name] = new List<string> 
            { 
                StringDataType.Instance.Name, 
                Int64DataType.Instance.Name, 
                DoubleDataType.Instance.Name, 
                BoolDataType.Instance.Name,
                DateTimeDataType.Instance.Name,
                HdrIntensityDataType.Instance.Name, 
                ProPhotoColorDataType.Instance.Name
            };
            
            // Bool converts only to the plain scalar types and String, not to DateTime.
            _forwardConversionTable[BoolDataType.Instance.Name] = new List<string> 
            { 
                BoolDataType.Instance.Name, 
                Int64DataType.Instance.Name, 
                DoubleDataType.Instance.Name,
                StringDataType.Instance.Name
            };
            
            // DateTime converts to numbers or text, not back to Bool.
            _forwardConversionTable[DateTimeDataType.Instance.Name] = new List<string> 
            { 
                DateTimeDataType.Instance.Name, 
                Int64DataType.Instance.Name, 
                DoubleDataType.Instance.Name,
                StringDataType.Instance.Name
            };

            // HdrIntensity leaves only as Double or String.
            _forwardConversionTable[HdrIntensityDataType.Instance.Name] = new List<string>
            {
                HdrIntensityDataType.Instance.Name,
                DoubleDataType.Instance.Name,
                StringDataType.Instance.Name
            };

            // ProPhotoColor can only be turned into a String.
            _forwardConversionTable[ProPhotoColorDataType.Instance.Name] = new List<string>
            {
                ProPhotoColorDataType.Instance.Name,
                StringDataType.Instance.Name
            };

            #endregion

            #region Backward Conversion

            // Built key by key as the inverse of the forward table; see its field comment for the
            // invariant.
            _backwardConversionTable = new Dictionary<string, List<string>>();
            
            // Inputs that can produce Int64: every forward list holding Int64, that is Double,
            // String, Bool and DateTime, plus Int64 itself.
            _backwardConversionTable[Int64DataType.Instance.Name] = new List<string> 
            { 
                Int64DataType.Instance.Name, 
                DoubleDataType.Instance.Name, 
                StringDataType.Instance.Name, 
                BoolDataType.Instance.Name,
                DateTimeDataType.Instance.Name
            };
            
            // Int64 is absent because the forward Int64 list has no Double.
            _backwardConversionTable[DoubleDataType.Instance.Name] = new List<string> 
            { 
                DoubleDataType.Instance.Name, 
                StringDataType.Instance.Name,
                DateTimeDataType.Instance.Name,
                BoolDataType.Instance.Name,
                HdrIntensityDataType.Instance.Name
            };
            
            // Every type can be converted to String, so all seven names appear.
            _backwardConversionTable[StringDataType.Instance.Name] = new List<string>
            { 
                StringDataType.Instance.Name, 
                Int64DataType.Instance.Name, 
                DoubleDataType.Instance.Name, 
                BoolDataType.Instance.Name,
                DateTimeDataType.Instance.Name,
                HdrIntensityDataType.Instance.Name,
                ProPhotoColorDataType.Instance.Name
            };
            
            // DateTime is absent because the forward DateTime list has no Bool.
            _backwardConversionTable[BoolDataType.Instance.Name] = new List<string> 
            {
                BoolDataType.Instance.Name,
                Int64DataType.Instance.Name,
                DoubleDataType.Instance.Name,
                StringDataType.Instance.Name
            };
            
            // Bool is absent because the forward Bool list has no DateTime.
            _backwardConversionTable[DateTimeDataType.Instance.Name] = new List<string> 
            { 
                DateTimeDataType.Instance.Name,
                Int64DataType.Instance.Name,
                DoubleDataType.Instance.Name,
                StringDataType.Instance.Name
            };

            // Only Double and String feed HdrIntensity, matching their forward lists.
            _backwardConversionTable[HdrIntensityDataType.Instance.Name] = new List<string>
            {
                HdrIntensityDataType.Instance.Name,
                DoubleDataType.Instance.Name,
                StringDataType.Instance.Name
            };

            // Only String produces ProPhotoColor.
            _backwardConversionTable[ProPhotoColorDataType.Instance.Name] = new List<string>
            {
                ProPhotoColorDataType.Instance.Name,
                StringDataType.Instance.Name
            };
            #endregion
        }

        /// <summary>
        /// Creates a forward conversion selection for the inputs.
        /// </summary>
        public static List<string> CreateForwardConversionList(string inputTypeName)
        {
            // Null or empty means no input type is chosen yet, so every type is offered.
            if (string.IsNullOrEmpty(inputTypeName))
            {
                // A new list is built on each call, in a fixed order that differs from the table
                // order.
                return new List<string> 
                {
                    Int64DataType.Instance.Name,
                    DoubleDataType.Instance.Name,
                    BoolDataType.Instance.Name,
                    StringDataType.Instance.Name,
                    DateTimeDataType.Instance.Name,
                    HdrIntensityDataType.Instance.Name,
                    ProPhotoColorDataType.Instance.Name
                };
            }
            // Returns the stored table list itself, so a caller that changes it changes later
            // results. A name missing from the table makes the dictionary indexer throw
            // KeyNotFoundException.
            return _forwardConversionTable[inputTypeName];
        }

        /// <summary>
        /// Creates a backwards conversion selection for the outputs.
        /// </summary>
        public static List<string> CreateBackwardConversionList(string outputTypeName)
        {
            // Same rule as the forward case: no output type chosen means all seven types are
            // candidates.
            if (string.IsNullOrEmpty(outputTypeName))
            {
                // A fresh list of all seven names, in the same order as the forward fallback.
                return new List<string> 
                {
                    Int64DataType.Instance.Name,
                    DoubleDataType.Instance.Name,
                    BoolDataType.Instance.Name,
                    StringDataType.Instance.Name,
                    DateTimeDataType.Instance.Name,
                    HdrIntensityDataType.Instance.Name,
                    ProPhotoColorDataType.Instance.Name
                };
            }
            // Returns the table's own list; unknown names throw KeyNotFoundException like the
            // forward lookup.
            return _backwardConversionTable[outputTypeName];
        }

        /// <summary>
        /// Returns a list of all localizations in the format: cultureName\name
        /// </summary>
        private static string GetLocalizations()
        {
            // Only specific cultures such as en-US are listed, not neutral ones such as en; which
            // ones are present depends on the machine.
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures);
            // Starts empty, so a machine with no specific cultures leaves only the invariant line
            // in _formatLocalization.
            string format = string.Empty;

            // Runs once, during static initialization, through the _formatLocalization
            // initializer.
            foreach (CultureInfo cultureInfo in cultures)
            {
                // Each line is the culture name, a tab, the display name and a newline, for
                // example "en-US", a tab, then its display name in the current UI language.
                format += cultureInfo.Name + "\t" + cultureInfo.DisplayName + "\n";
            }
            // The text ends with a newline and is appended after the "invariant" line in
            // _formatLocalization.
            return format;
        }
    }
}
