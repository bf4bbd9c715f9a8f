/*
 * Binds a Value action parameter by looking up a workflow block by GUID from the request values
 * and populating it from the JSON request body. The id must parse as a GUID and the block found
 * must be a value block; otherwise the result stays unset and no model is bound. A body that JSON
 * cannot process marks binding failed and adds a model error.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Torverex.Contracts.Providers;
using Torverex.Contracts.Workflow;

using Microsoft.AspNetCore.Mvc.ModelBinding;

using Newtonsoft.Json;

using SympholightWebApi.Properties;

namespace SympholightWebApi.Entities.Workflow
{
	public class ValueEntityBinder : IModelBinder
	{
		private readonly IWorkflowRuntimeModelProvider _workflowRuntimeModelProvider;

		public ValueEntityBinder(IWorkflowRuntimeModelProvider workflowRuntimeModelProvider)
		{
			_workflowRuntimeModelProvider = workflowRuntimeModelProvider;
		}

		public Task BindModelAsync(ModelBindingContext bindingContext)
		{
			if (bindingContext == null)
			{
				throw new ArgumentNullException(nameof(bindingContext));
			}

			// A binder model name set on the parameter overrides the default key.
			string modelName = bindingContext.BinderModelName;
			if (string.IsNullOrEmpty(modelName))
			{
				modelName = "blockid";
			}

			ValueProviderResult valueProviderResult = bindingContext.ValueProvider.GetValue(modelName);
			if (valueProviderResult == ValueProviderResult.None)
			{
				return Task.CompletedTask;
			}

			bindingContext.ModelState.SetModelValue(modelName, valueProviderResult);
			string modelValue = valueProviderResult.FirstValue;
			
			if (string.IsNullOrEmpty(modelValue))
			{
				return Task.CompletedTask;
			}

			// For example a value of "abc" stops here, while any well-formed GUID text goes on to
			// the lookup.
			if (!Guid.TryParse(modelValue, out Guid blockId))
			{
				return Task.CompletedTask;
			}

			// The as cast turns a block that exists but is not a value block into null, so it is
			// treated like an unknown id.
			var valueRuntimeBlock = _workflowRuntimeModelProvider.FindBlock(blockId) as IValueRuntimeBlock;
			if (valueRuntimeBlock != null)
			{
				var loc = new Value(valueRuntimeBlock);

				// A successful populate has already set the live block's value through InPortValue
				// before the action runs.
				if (!Patch(loc, bindingContext.HttpContext.Request.Body))
				{
					bindingContext.Result = ModelBindingResult.Failed();
					bindingContext.ModelState.AddModelError(modelName, Resources.UnableToParseInputData);
				}
				else
				{
					bindingContext.Result = ModelBindingResult.Success(loc);
				}
			}

			return Task.CompletedTask;
		}

		/// <summary>
		/// Only JsonException is caught, so other errors propagate. Disposing the reader also
		/// disposes the request body stream.
		/// </summary>
		private static bool Patch<T>(T obj, Stream patch)
		{
			var serializer = new JsonSerializer();
			using (var sr = new StreamReader(patch))
			{
				try
				{
					serializer.Populate(sr, obj);
				}
				catch (JsonException)
				{
					// The input was JSON however the deserialize 
					// operation was unable to process the input.
					return false;
				}
			}
			return true;
		}
	}
}
