/*
 * Binds a Sequence action parameter by looking up a live sequence by its string identifier from
 * the request values, then populating it from the JSON request body. A missing or empty
 * identifier, or one the provider does not resolve, leaves the result unset, so no model is bound.
 * A body that JSON cannot process marks binding failed and adds a model error.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Torverex.Contracts.Content;
using Torverex.Contracts.Providers;

using Microsoft.AspNetCore.Mvc.ModelBinding;

using Newtonsoft.Json;

using SympholightWebApi.Properties;

namespace SympholightWebApi.Entities
{
	public class SequenceEntityBinder : IModelBinder
	{
		private readonly IRuntimeContentProvider _runtimeContentProvider;
		
		public SequenceEntityBinder(IRuntimeContentProvider runtimeContentProvider)
		{
			_runtimeContentProvider = runtimeContentProvider;
		}

		public Task BindModelAsync(ModelBindingContext bindingContext)
		{
			if (bindingContext == null)
			{
				throw new ArgumentNullException(nameof(bindingContext));
			}

			string modelName = bindingContext.BinderModelName;
			if (string.IsNullOrEmpty(modelName))
			{
				modelName = "sequenceidentifier";
			}

			ValueProviderResult valueProviderResult = bindingContext.ValueProvider.GetValue(modelName);
			if (valueProviderResult == ValueProviderResult.None)
			{
				return Task.CompletedTask;
			}

			bindingContext.ModelState.SetModelValue(modelName, valueProviderResult);
			// Only the first value is used when the key appears more than once.
			string modelValue = valueProviderResult.FirstValue;
			
			if (string.IsNullOrEmpty(modelValue))
			{
				return Task.CompletedTask;
			}

			// Unlike the mutex group binder, this passes the identifier through without parsing
			// it.
			ISequence sequence = _runtimeContentProvider.GetSequence(modelValue);
			if (sequence != null)
			{
				var loc = new Sequence(sequence);

				// Populating writes IsLooping and Opacity straight through to the live sequence,
				// so those changes take effect during binding, before the action runs.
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
