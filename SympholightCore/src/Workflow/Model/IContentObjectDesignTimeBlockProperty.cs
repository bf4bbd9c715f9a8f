/*
 * Declares a block property holding a design-time content object, plus its design-time content.
 */
using Torverex.Content.Model;

namespace SympholightCore.Workflow.Model
{
    public interface IContentObjectDesignTimeBlockProperty : IDesignTimeBlockProperty<DesignTimeContentObject>
    {
        DesignTimeContent DesignTimeContent { get; }
    }
}
