/*
 * Holds a versioned, identified collection of RDM command templates that can be written to XML,
 * with each template stored as a Command element. New templates go through AddCommandTemplate,
 * which accepts only the concrete RdmCommandTemplate type. It then runs ValidateCommandTemplate
 * before appending the template. That check requires a PID of at least 1, a non-empty description
 * and display name, and an Id not already in the list. A template that fails any check throws
 * ArgumentException and is not added.
 */
namespace SympholightCore.Workflow.Blocks.Rdm.PersistentCommand
{
	using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using Torverex.Contracts.Internal.RdmCommand;

    [Serializable]
    public class RdmCommandTemplateLibrary : IRdmCommandTemplateLibrary
    {
        public RdmCommandTemplateLibrary()
        {
            // Creates the list up front so the interface view and AddCommandTemplate work on a new
            // library.
            Commands = new List<RdmCommandTemplate>();
        }

        [XmlAttribute]
        public int Version { get; set; }

        [XmlAttribute]
        public Guid Id { get; set; }

        [XmlAttribute]
        public string DisplayName { get; set; }

        [XmlArray, XmlArrayItem("Command")]
        public List<RdmCommandTemplate> Commands;

        [XmlIgnore]
        IReadOnlyList<IRdmCommandTemplate> IRdmCommandTemplateLibrary.RdmCommands
        {
            // Returns the same List instance, so later additions show up through this view.
            get { return Commands; }
        }

        public void AddCommandTemplate(IRdmCommandTemplate commandTemplate)
        {
            if (commandTemplate == null)
                throw new ArgumentNullException("commandTemplate");

            // Other implementations of the interface cannot be stored in the typed list, so they
            // are rejected below.
            var commandTemplateAsNot = commandTemplate as RdmCommandTemplate;
            if (commandTemplateAsNot != null)
            {
                // Validation runs before Add, so a template that fails any check never enters the
                // list.
                ValidateCommandTemplate(commandTemplateAsNot);
                Commands.Add(commandTemplateAsNot);
            }
            else
            {
                throw new ArgumentException("The specified command template is not supported.", "commandTemplate");
            }
        }

        private void ValidateCommandTemplate(IRdmCommandTemplate commandTemplate)
        {
            // A PID of 0 or below is rejected.
            if (commandTemplate.Pid < 1)
                throw new ArgumentException("The PID of an RDM command template must be between 0x0001 and 0xFFFF.", "Pid");

            if (string.IsNullOrEmpty(commandTemplate.Description))
                throw new ArgumentException("The Description of an RDM command template must not be empty.", "Description");

            if (string.IsNullOrEmpty(commandTemplate.DisplayName))
                throw new ArgumentException("The Display-Name of an RDM command template must not be empty.", "DisplayName");

            // Compares the new Id against every stored template; for example, adding a second
            // template whose Id equals an existing one throws.
            if (Commands.Count(x => x.Id == commandTemplate.Id) > 0)
                throw new ArgumentException(string.Format("The ID of an RDM command template must be unique within its library. Duplicate Id: {0}",
                    commandTemplate.Id), "Id");
        }
    }
}
