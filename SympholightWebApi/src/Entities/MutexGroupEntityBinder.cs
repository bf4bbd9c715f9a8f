/*
 * Binds a MutexGroup action parameter by looking up a live group by its integer id from the
 * request values, then applying the JSON request body onto it. The binder returns without setting
 * a result, so no model is bound, when the id is missing, empty, not an integer or zero, or when
 * no group has that id. A body that JSON cannot process marks binding failed and adds a model
 * error.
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
	public class MutexGroupEntityBinder : IModelBinder
	{
		private readonly IRuntimeContentProvider _runtimeContentProvider;

		public MutexGroupEntityBinder(IRuntimeContentProvider runtimeContentProvider)
		{
			_runtimeContentProvider = runtimeContentProvider;
		}

		public Task BindModelAsync(ModelBindingContext bindingContext)
		{
			if (bindingContext == null)
			{
				throw new ArgumentNullException(nameof(bindingContext));
			}

			// A binder model name set on the parameter takes precedence over the default key.
			string modelName = bindingContext.BinderModelName;
			if (string.IsNullOrEmpty(modelName))
			{
				modelName = "mutexgroupid";
			}

			ValueProviderResult valueProviderResult = bindingContext.ValueProvider.GetValue(modelName);
			if (valueProviderResult == ValueProviderResult.None)
			{
				return Task.CompletedTask;
			}

			// Records the raw value in ModelState under the same key that later errors are added
			// to.
			bindingContext.ModelState.SetModelValue(modelName, valueProviderResult);
			string modelValue = valueProviderResult.FirstValue;

			int mutexGroupId = -1;
			// For example "42" parses and is looked up, while "abc" or an empty value stops here.
			// Negative values parse and are passed on to the provider.
			if (string.IsNullOrEmpty(modelValue) || !int.TryParse(modelValue, out mutexGroupId))
			{
				return Task.CompletedTask;
			}

			if (mutexGroupId == 0)
			{
				return Task.CompletedTask;
			}

			IMutexGroup mutexGroup = _runtimeContentProvider.GetMutexGroup(mutexGroupId);
			if (mutexGroup != null)
			{
				var loc = new MutexGroup(mutexGroup);

				// Populating the wrapper writes through to the live group, so a successful patch
				// changes runtime state during binding, before the action runs.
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
		/// Only JsonException is caught, so other errors from reading the body propagate. Disposing
		/// the reader also disposes the request body stream.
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
