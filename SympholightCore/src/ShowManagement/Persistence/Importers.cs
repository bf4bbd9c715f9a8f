/*
 * Declares importers for patch documents and workflow template files; template import reports
 * success as a bool with the template in an out parameter and accepts registered template
 * updaters.
 */
using Torverex.Contracts.Internal.ShowManagement;
using SympholightCore.Workflow.Model.TemplateTargetUpdater;
using SympholightCore.Workflow.Persistence;

namespace SympholightCore.ShowManagement.Persistence
{
    public interface IPatchelorDocImporter
    {
        LoadShowResult Import(string path, bool importWires = true);
    }

    public interface IPersistentWorkflowTemplateImporter
    {
        void RegisterWorkflowTemplateUpdater(IPersistentWorkflowTemplateUpdater templateUpdater);
        bool Import(string filePath, out IPersistentWorkflowTemplate importedTemplate);
    }

    /// <summary>
    /// Value record for one imported item: position, rotation, size, DMX universe and address,
    /// screen and link ids, copied on assignment.
    /// </summary>
    public struct PatchelorDocItemData
    {
        public double PosX;
        public double PosY;
        public double Rotation;
        public uint UniverseId;
        public uint DmxAddress;
        public uint ScreenID;
        public uint LinkedTo;
        public double Width;
        public double Height;
    }
}
