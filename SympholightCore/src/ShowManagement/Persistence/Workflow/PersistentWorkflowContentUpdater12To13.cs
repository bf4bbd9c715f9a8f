/*
 * Prunes template blocks in two passes. The first pass records the ids of template input and
 * output blocks, and collects each template block's ports, properties and interchangeable inputs
 * paired with their owner. The second pass removes each collected item whose identifier's Guid
 * prefix names no recorded block. Collecting first lets removal see every input and output block,
 * wherever it sits in the list. The sets are instance fields, so entries gathered by an earlier
 * call on the same instance remain.
 */
using Torverex.Base.Data;

namespace SympholightCore.ShowManagement.Persistence.Workflow;

using System;
using System.Collections.Generic;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightCore.Workflow.Model;

/// <summary>
/// Removes any left over ports of templates mistakenly not being removed when updating to workflow version 13.
/// </summary>
public class PersistentWorkflowContentUpdater12To13 : IPersistentWorkflowContentUpdater
{
    /// <summary>
    /// Each pair keeps the owning block so that the second pass knows which list to remove the item
    /// from.
    /// </summary>
    private readonly HashSet<Tuple<PersistentWorkflowPort, PersistentWorkflowBlock>> _templatePorts = new();

    private readonly HashSet<Tuple<PersistentWorkflowProperty, PersistentWorkflowBlock>>
        _templateProperties = new();

    private readonly HashSet<Tuple<PersistentWorkflowInterchangeableInput, PersistentWorkflowBlock>>
        _templateInputs = new();

    /// <summary>
    /// Holds the ids of template input and output blocks; a template member survives only if its
    /// identifier prefix is one of these.
    /// </summary>
    private readonly HashSet<Guid> _templatePortBlocks = new();

    public void UpdateContent(
        ref List<PersistentWorkflowBlock> blocks,
        ref List<PersistentWorkflowConnection> connections,
        ref List<PersistentWorkflowSignalFlag> signalFlags)
    {
        foreach (PersistentWorkflowBlock block in blocks)
        {
            PrepareOrphanTemplatePortDetection(block);
        }

        RemoveOrphanTemplatePorts();
    }

    private void PrepareOrphanTemplatePortDetection(PersistentWorkflowBlock block)
    {
        if (block.Type == TemplateInputBlock.Type.Identifier || block.Type == TemplateOutputBlock.Type.Identifier)
        {
            _templatePortBlocks.Add(block.Id);
            // Input and output blocks are recorded only by id, and their own ports are never
            // candidates for removal.
            return;
        }

        if (block.Type == TemplateBlock.Type.Identifier)
        {
            foreach (var port in block.Ports)
            {
                _templatePorts.Add(new Tuple<PersistentWorkflowPort, PersistentWorkflowBlock>(port, block));
            }

            foreach (var property in block.Properties)
            {
                _templateProperties.Add(new Tuple<PersistentWorkflowProperty, PersistentWorkflowBlock>(property, block));
            }

            foreach (var input in block.InterchangeableInputs)
            {
                _templateInputs.Add(new Tuple<PersistentWorkflowInterchangeableInput, PersistentWorkflowBlock>(input, block));
            }
        }
    }

    private void RemoveOrphanTemplatePorts()
    {
        foreach (var portBlockPair in _templatePorts)
        {
            var block = portBlockPair.Item2;
            var port = portBlockPair.Item1;
            // Identifiers are read as a Guid, a colon, then the rest; a port "<guid>:Value" is
            // kept only when that Guid is a recorded id. For a prefix that is not a Guid, the
            // constructor throws FormatException, which leaves UpdateContent.
            var splitted = port.Identifier.Split(':');
            var portGuid = new Guid(splitted[0]);
            if (!_templatePortBlocks.Contains(portGuid))
            {
                block.Ports.Remove(port);
            }
        }

        foreach (var propertyBlockPair in _templateProperties)
        {
            var block = propertyBlockPair.Item2;
            var property = propertyBlockPair.Item1;
            var splitted = property.Identifier.Split(':');
            // Properties without exactly one colon are skipped, and a non-Guid prefix is caught
            // and ignored, so such properties are kept.
            if (splitted.Length != 2) continue;

            try
            {
                var propertyGuid = new Guid(splitted[0]);
                if (!_templatePortBlocks.Contains(propertyGuid))
                {
                    block.Properties.Remove(property);
                }
            }
            catch (Exception)
            { }
        }

        foreach (var inputBlockPair in _templateInputs)
        {
            var block = inputBlockPair.Item2;
            var input = inputBlockPair.Item1;
            // The identifier comes from the port or the property, depending on the input type; a
            // missing one yields null and the input is kept.
            var splitted = (input.Type == InterchangeableInputType.Port
                ? input.Port?.Identifier.Split(':')
                : input.Property?.Identifier.Split(':'));
            if (splitted == null) continue;
            // An input whose prefix is not a Guid is kept, like a property.
            if (!Guid.TryParse(splitted[0], out var inputGuid)) continue;
            if(!_templatePortBlocks.Contains(inputGuid))
            {
                block.InterchangeableInputs.Remove(input);
            }
        }
    }
}
