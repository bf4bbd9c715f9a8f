/*
 * Migrates workflow blocks from format 11 to 12 in place. Blocks typed ChangeObjectProperty become
 * SetObjectProperty, and blocks typed FetchObjectProperty become GetObjectProperty; each gains a
 * leading IsEventBased property. A PerformChange port is renamed RunEvent, and connections
 * entering that port on the same block are retargeted so the links survive. Then any get, set or
 * check object property block has its string TargetProperty converted into an ID value. The lists
 * are changed through their elements, and no ref parameter is reassigned.
 */
namespace SympholightCore.ShowManagement.Persistence.Workflow;

using System.Collections.Generic;
using SympholightCore.ShowManagement.Persistence.WorkflowModel;

public class PersistentWorkflowContentUpdater11To12 : IPersistentWorkflowContentUpdater
{
    public void UpdateContent(ref List<PersistentWorkflowBlock> blocks, ref List<PersistentWorkflowConnection> connections,
        ref List<PersistentWorkflowSignalFlag> signalFlags)
    {
        foreach (PersistentWorkflowBlock block in blocks)
        {
            if (block.Type.Equals("ChangeObjectProperty"))
            {
                block.Type = "SetObjectProperty";

                // This becomes true only when the old block had a PerformChange port, so a block
                // without one is recorded as not event based.
                bool isEventBased = false;
                for (int i = 0; i < block.Ports.Count; i++)
                {
                    if (block.Ports[i].Identifier.Equals("PerformChange"))
                    {
                        isEventBased = true;
                        block.Ports[i].Identifier = "RunEvent";
                        block.Ports[i].Attributes.Add(new PersistentWorkflowModelAttribute
                        {
                            Name = "PortInputValuesUnqueuedAttribute",
                            Value = "True"
                        });

                        // Matching on both block id and port name leaves connections into
                        // same-named ports of other blocks unchanged.
                        for (int j = 0; j < connections.Count; j++)
                        {
                            PersistentWorkflowConnection connection = connections[j];
                            if (block.Id == connection.InBlockId && connection.InPortIdentifier.Equals("PerformChange"))
                            {
                                connection.InPortIdentifier = "RunEvent";
                            }
                        }
                    }
                }

                var isEventBasedProperty = new PersistentWorkflowProperty
                {
                    Identifier = "IsEventBased",
                    DisplayName = "Is event based",
                    ValueType = SympholightCore.Workflow.Model.DataTypes.BoolDataType.Instance.Name,
                    Value = isEventBased ? "True" : "False",
                };
                // Index 0 puts IsEventBased ahead of the block's existing properties rather than
                // at the end.
                block.Properties.Insert(0, isEventBasedProperty);
            }
            else if (block.Type.Equals("FetchObjectProperty"))
            {
                block.Type = "GetObjectProperty";
                var isEventBasedProperty = new PersistentWorkflowProperty
                {
                    Identifier = "IsEventBased",
                    DisplayName = "Is event based",
                    ValueType = SympholightCore.Workflow.Model.DataTypes.BoolDataType.Instance.Name,
                    Value = "False",
                };
                // A converted fetch block is never event based, so the flag is fixed at False.
                block.Properties.Insert(0, isEventBasedProperty);
            }

            //Make sure all object identifiers are set correctly
            if (block.Type.Equals(SympholightCore.Workflow.Blocks.ContentModel.Model.GetObjectPropertyBlock.Type.Identifier)
                || block.Type.Equals(SympholightCore.Workflow.Blocks.ContentModel.Model.SetObjectPropertyBlock.Type.Identifier)
                || block.Type.Equals(SympholightCore.Workflow.Blocks.ContentModel.Model.CheckObjectPropertyBlock.Type.Identifier))
            {
                // This check reads block.Type after the renames above, so a converted block is
                // tested under its new name.
                UpdateContentObjectBlockDisplayNamesToIdentifier(block);
            }
        }
    }

    private static void UpdateContentObjectBlockDisplayNamesToIdentifier(PersistentWorkflowBlock block)
    {
        // Only a TargetProperty still typed String is converted, so a property already typed ID is
        // skipped and its value is not wrapped a second time.
        var targetProperty = block.Properties.Find(prop => prop.Identifier == "TargetProperty" && prop.ValueType == "String");
        if (targetProperty != null)
        {
            var textValue = targetProperty.Value;
            // The old text becomes the pair's second argument with an empty first argument, and
            // the serialized pair replaces the plain string.
            var sdPair = new Torverex.Base.Data.StringDescriptionPair(string.Empty, textValue);
            targetProperty.ValueType = "ID";
            targetProperty.Value = sdPair.ToTextValue();
        }
    }
}
