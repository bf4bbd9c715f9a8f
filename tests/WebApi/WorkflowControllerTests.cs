using System;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using SympholightCore.Workflow;
using SympholightCore.Workflow.Blocks.Misc.Engine;
using SympholightCore.Workflow.Blocks.Misc.Model;
using SympholightWebApi.Controllers;
using SympholightWebApi.Entities.Workflow;
using SympholightWebApi.ResponseCodes;
using Torverex.Tests.Workflow;
using Xunit;

namespace Torverex.Tests.WebApi
{
  /// <summary>
  /// The workflow block routes (behind the licence gate) through the controller over the core's
  /// workflow runtime model provider, on a workflow joined as the console joins it.
  /// </summary>
  [Collection("IoC")]
  public class WorkflowControllerTests
  {
    [Fact]
    public void ValueBlocksAreListedReadAndSet()
    {
      using var host = new WorkflowTestHost((ValueDesignTimeBlockFactory.Instance, new ValueRuntimeBlockFactory(null)));
      var block = host.Create(ValueBlock.Type);
      WorkflowTestHost.WaitFor(() => host.Runtime.FindBlock(block.Id) != null);
      var controller = new WorkflowController(new WorkflowRuntimeModelProvider(host.Runtime));

      var blocks = (SympholightWebApi.Entities.Workflow.WorkflowBlock[])Assert.IsType<OkObjectResult>(controller.GetAllBlocks().Result).Value;
      Assert.Equal(block.Id, Assert.Single(blocks).Id);
      var values = (Value[])Assert.IsType<OkObjectResult>(controller.GetAllValueBlocks().Result).Value;
      Assert.Equal(block.Id, Assert.Single(values).Id);

      // The PUT body is bound onto the block itself (its entity binder): the in-port value set
      // there is the value the block then answers.
      var value = (Value)Assert.IsType<OkObjectResult>(controller.GetOutPortValue(block.Id).Result).Value;
      value.InPortValue = "42";
      Assert.Same(value, Assert.IsType<OkObjectResult>(controller.SetInPortValue(block.Id, value).Result).Value);
      WorkflowTestHost.WaitFor(() => ((Value)((OkObjectResult)controller.GetOutPortValue(block.Id).Result).Value).OutPortValue == "42");
      Assert.Equal("42", ((Value)Assert.IsType<OkObjectResult>(controller.GetOutPortValue(block.Id).Result).Value).OutPortValue);

      // The answers are written as JSON.
      Assert.Contains("\"OutPortValue\":\"42\"", Newtonsoft.Json.JsonConvert.SerializeObject(controller.GetAllValueBlocks().Result is OkObjectResult ok ? ok.Value : null));
      Assert.Contains(block.Id.ToString(), Newtonsoft.Json.JsonConvert.SerializeObject(blocks));
      Assert.IsType<ApiNotFound>(controller.GetOutPortValue(Guid.NewGuid()).Result);
      Assert.IsType<ApiNotFound>(controller.SetInPortValue(block.Id, null).Result);
    }
  }
}
