/*
 * Group on action with no properties of its own; only its ObjectType string separates it from
 * DaliGroupOffAction.
 */
using Torverex.DistributedData;

namespace Torverex.Model.Automation.Actions
{
    public class DaliGroupOnAction : DaliGroupBaseAction
    {
        public new const string ObjectType = "DaliGroupOnAction";

        public DaliGroupOnAction(DistributedRepository owner, string type, string identifier) : base(owner, type,
            identifier)
        {
        }
    }
}
