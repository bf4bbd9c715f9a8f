/*
 * Group off action with no properties of its own; only its ObjectType string separates it from
 * DaliGroupOnAction.
 */
using Torverex.DistributedData;

namespace Torverex.Model.Automation.Actions
{
    public class DaliGroupOffAction : DaliGroupBaseAction
    {
        public new const string ObjectType = "DaliGroupOffAction";

        public DaliGroupOffAction(DistributedRepository owner, string type, string identifier) : base(owner, type,
            identifier)
        {
        }
    }
}
