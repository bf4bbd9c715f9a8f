using MessagePack;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Quartz;
using Torverex.Automation.DaliGroups;
using Torverex.Automation.Sequences;
using Torverex.Model.Automation.Actions;
using Torverex.Model.Automation.Scheduler;
using Xunit;

namespace Torverex.Tests.Automation
{
    /// <summary>
    /// The actions as the scheduler job runs them once licensed (the licence gate itself is tested in <see cref="SchedulerTests"/>): each action
    /// implementation built by the actions repository reaches its object's remote method through InvokeEverywhere.
    /// </summary>
    [Collection("Automation")]
    public class ActionTests
    {
        internal static List<(string Method, object[] Parameters)> InvocationsOf(string objectIdentifier)
        {
            return RecordingHubClient.Calls.Where(c => c.Method == "NotifyInvokeObjectMethod" && (string)c.Args[3] == objectIdentifier)
                                     .Select(c => ((string)c.Args[4], (object[])MessagePackSerializer.Typeless.Deserialize((byte[])c.Args[5])))
                                     .ToList();
        }

        private static async Task Run(MainAction action)
        {
            await ((IJob)action).Execute(JobContext.For(Guid.NewGuid().ToString(), "Begin"));
        }

        [Fact]
        public async Task DaliGroupActionsReachTheGroupCommands()
        {
            await using var host = await AutomationHost.StartAsync();
            var group = host.Provider.GetRequiredService<DaliGroupRepositoryImplementation>().CreateObject("DaliGroup", Guid.NewGuid().ToString());
            var id = Guid.Parse(group.Identifier);
            var actions = host.Actions;

            await Run(actions.CreateDaliGroupOnAction("on", "", id));
            await Run(actions.CreateDaliGroupOffAction("off", "", id));
            await Run(actions.CreateDaliGroupSceneNumberAction("scene", "", 4, id));
            await Run(actions.CreateDaliGroupSceneNumberAction("scene out of range", "", 15, id));
            await Run(actions.CreateDaliGroupBrightnessAction("bright", "", 80, id));
            await Run(actions.CreateDaliGroupBrightnessAction("bright out of range", "", 120, id));
            await Run(actions.CreateDaliGroupColorTemperatureAction("temp", "", 4000, id));
            await Run(actions.CreateDaliGroupColorTemperatureAction("temp out of range", "", 1800, id));
            await Run(actions.CreateDaliGroupColorHslAction("hsl", "", 120, 50, 40, id));
            await Run(actions.CreateDaliGroupDaylightHarvestAction("harvest", "", 300.0, true, 2.5, id));

            var calls = InvocationsOf(group.Identifier);
            Assert.Equal(new[] { "ExecCmdOn", "ExecCmdOff", "ExecCmdSceneNumber", "ExecCmdLightingLevel", "ExecCmdColorTemperature", "ExecCmdColorHsl", "ExecCmdDaylightHarvest" },
                         calls.Select(c => c.Method));
            Assert.Equal(4, Convert.ToInt32(calls[2].Parameters[0]));
            Assert.Equal(80.0, Convert.ToDouble(calls[3].Parameters[0]));
            Assert.Equal(4000, Convert.ToInt32(calls[4].Parameters[0]));
            Assert.Equal(new[] { 120.0, 50.0, 40.0 }, calls[5].Parameters.Select(Convert.ToDouble));
            Assert.Equal(new object[] { 300.0, true, 2.5 }, calls[6].Parameters);
        }

        [Fact]
        public async Task SequenceActionsPlayStopAndPause()
        {
            await using var host = await AutomationHost.StartAsync();
            var sequence = host.Provider.GetRequiredService<SequenceRepositoryImplementation>().CreateObject("Sequence", Guid.NewGuid().ToString());
            var id = Guid.Parse(sequence.Identifier);

            await Run(host.Actions.CreateSequenceAction("play", "", SequenceActionType.Play, id));
            await Run(host.Actions.CreateSequenceAction("pause", "", SequenceActionType.Pause, id));
            await Run(host.Actions.CreateSequenceAction("stop", "", SequenceActionType.Stop, id));

            Assert.Equal(new[] { "SetStartTimestamp", "Play", "Pause", "Stop" }, InvocationsOf(sequence.Identifier).Select(c => c.Method));
        }

        [Fact]
        public async Task ActionForAMissingGroupDoesNothing()
        {
            await using var host = await AutomationHost.StartAsync();
            var missing = Guid.NewGuid();

            await Run(host.Actions.CreateDaliGroupOnAction("on", "", missing));

            Assert.Empty(InvocationsOf(missing.ToString()));
        }
    }
}
