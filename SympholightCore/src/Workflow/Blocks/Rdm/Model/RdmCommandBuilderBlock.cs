/*
 * Defines the static descriptor for the "Build RDM Command" workflow block. The block has an
 * output object port carrying the command and two design-time properties for choosing a library
 * and a command template. These are combined into an event-triggered block type when the class is
 * first used. The class also builds and parses identifiers of the form name_number, such as
 * Param_3.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.Model
{
    using System;
    using System.Linq;

    using SympholightCore.Workflow.Model;
    using SympholightCore.Workflow.Model.DataTypes;
    using SympholightCore.Workflow.Model.Descriptors;

    internal static class RdmCommandBuilderBlock
    {
        #region Constants

        private const string CommandsLibraryCategory = "RDM Command Library";

        private const char ParamSplitter = '_';

        internal const string CommandParamPrefix = "Param";

        public const string RunPortDisplayName = "Create";

        #endregion

        #region Static Fields

        public static readonly IBlockType Type;

        public static readonly GuidDescriptionPairBlockPropertyDescriptor PropertyTemplateLibrary = new GuidDescriptionPairBlockPropertyDescriptor(
            "PropertyTemplateLibrary",
            "Library",
            null,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "Select the library to choose the RDM command from.",
            CommandsLibraryCategory);

        public static readonly GuidDescriptionPairBlockPropertyDescriptor PropertyCommandTemplate = new GuidDescriptionPairBlockPropertyDescriptor(
            "PropertyCommandTemplate",
            "Command",
            null,
            WorkflowPropertyAccess.DesignTimeRuntimeReadable,
            "Select the RDM command to create.",
            CommandsLibraryCategory);

        public static readonly ObjectPortDescriptor Command = new ObjectPortDescriptor(
            "Command",
            "RDM Command",
            PortDirection.Out,
            AllowedPortModes.Both);

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Static field initializers run in textual order before this body, so Command and both
        /// property descriptors are already set when the arrays are built.
        /// </summary>
        static RdmCommandBuilderBlock()
        {
            var ports = new IPortDescriptor[]
                            {
                                Command
                            };

            var blockProperties = new BlockPropertyDescriptor[]
                                      {
                                          PropertyTemplateLibrary,
                                          PropertyCommandTemplate
                                      };


            Type = new EventTriggeredBlockType(
                "RdmCommandBuilderBlock",
                "Build RDM Command",
                true,
                ports,
                blockProperties);
        }

        #endregion

        #region Methods

        /// <summary>
        /// With CommandParamPrefix and 3 this gives "Param_3"; GetIdFromIdentifier reverses it.
        /// </summary>
        internal static string CreateIdentifier(string paramName, int paramNumber)
        {
            return paramName + ParamSplitter + $"{paramNumber}";
        }

        /// <summary>
        /// Returns -1 for null or empty input, and whenever the text after the last underscore is
        /// not an int.
        /// </summary>
        internal static int GetIdFromIdentifier(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return -1;
            }

            string idString = string.Empty;
            // Collects characters from the end back to the last '_'; with no underscore the whole
            // string is taken. Example: "Param_12" gives "12" and returns 12, while "Param_" gives
            // an empty string and "Param" gives "Param", both returning -1.
            for (int i = identifier.Length - 1; i >= 0; i--)
            {
                if (identifier[i] == ParamSplitter)
                {
                    break;
                }

                idString = identifier[i] + idString;
            }

            int id;
            if (int.TryParse(idString, out id))
            {
                return id;
            }

            return -1;
        }

        #endregion
    }
}
