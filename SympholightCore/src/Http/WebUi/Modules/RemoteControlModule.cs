/*
 * Lets a browser list content objects, view their callable methods and call one with string
 * arguments taken from the query string. Handle strips the "/webui/{menu}/" prefix from the
 * unescaped path and routes by segment count. An object name or GUID shows that object's methods,
 * an object plus method name calls the method, and the object list is appended after either. A
 * method qualifies only when all its arguments have direction In, a rule applied by
 * HasSupportedMethods, ShowObjectMethods and CallMethod alike. CallMethod converts each argument
 * from text, calls the method and re-renders the methods page with the outcome and the submitted
 * values filled in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using Torverex.Content.Model;
using SympholightCore.Http.Core;
using SympholightCore.Http.WebUi.Templates;

namespace SympholightCore.Http.WebUi.Modules
{
	/// <summary>
	/// Implements the interface for remote-controlling the project.
	/// </summary>
	internal sealed class RemoteControlModule : IWebUiModule
	{
		private readonly RuntimeContent _runtimeContent;

		/// <summary>
		/// Initializes a new instance of the <see cref="RemoteControlModule"/> class.
		/// </summary>
		/// <param name="runtimeContent">The project's runtime content.</param>
		public RemoteControlModule(RuntimeContent runtimeContent)
		{
			this._runtimeContent = runtimeContent;
			this.Title = "Remote Control";
			this.Uri = "remoteControl";
		}

		#region IWebUiModule Members

		/// <summary>
		/// Gets the menu title of this module.
		/// </summary>
		public string Title { get; }

		/// <summary>
		/// Gets the URL of this module.
		/// </summary>
		public string Uri { get; }

		/// <summary>
		/// Gets a value indicating whether the administrative interface must provide post input shared across all modules.
		/// </summary>
		/// <returns></returns>
		public bool RequiresSharedPostInput
		{
			// False because arguments come from the URL query, not from shared POST input.
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Handles a request to this module.
		/// </summary>
		/// <param name="context">The HTTP context to handle.</param>
		/// <param name="callingMenu">The menu that called this module.</param>
		/// <param name="shortUri">The URI after the module URI in the HTTP context.</param>
		/// <param name="usesAuthentication">A value indicating whether the administrative interface requires authentication.</param>
		/// <param name="postInput">The input sent via a POST request. This object is shared across all modules and the current module should only consider the parameters relevant to itself.</param>
		/// <returns>
		///     A list of results to serve to the user.
		/// </returns>
		public IWebUiModuleResult[] Handle(HttpContext context, MenuEntry callingMenu, string shortUri, bool usesAuthentication, System.Collections.Specialized.NameValueCollection postInput)
		{
			// For a menu Uri of "remoteControl" this is "/webui/remoteControl/"; it also prefixes
			// every link built later.
			string key = "/webui/" + callingMenu.Uri + "/";
			string absPath = System.Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
			// Removes as many characters as the key has from the front of the path, and a path no
			// longer than the key gives an empty string; "/webui/remoteControl/Lamp%201/On"
			// becomes "Lamp 1/On".
			absPath = absPath.Length > key.Length ? System.Uri.UnescapeDataString(context.Request.Url.AbsolutePath).Remove(0, key.Length) : string.Empty;

			// The whole query is unescaped here, before CallMethod splits it on '&' and '='; with
			// no query this is null.
			string query = context.Request.Url.Query.StartsWith("?", StringComparison.Ordinal) ? System.Uri.UnescapeDataString(context.Request.Url.Query.Substring(1)) : null;

			string[] segments = absPath.Split('/');
			List<IWebUiModuleResult> results = new();

			// Split yields at least one segment. "" gives [""] (list only), "Lamp" or "Lamp/"
			// shows methods, "Lamp/On" calls On, and three or more segments are rejected.
			switch (segments.Length)
			{
				case 1:
				case 2:
					if (segments.Length == 2 && !string.IsNullOrWhiteSpace(segments[1]))
					{
						IWebUiModuleResult result = this.CallMethod(context, key, segments[0], segments[1], query);
						if (result != null)
						{
							results.Add(result);
						}
					}
					else if (!string.IsNullOrWhiteSpace(segments[0]))
					{
						IWebUiModuleResult result = this.ShowObjectMethods(context, key, segments[0], null, null, null, null);
						if (result != null)
						{
							results.Add(result);
						}
					}
					// The object list follows the method page or call result on every one- or
					// two-segment request.
					results.Add(this.ShowObjectList(key));
					break;
				default:
					results.Add(AdministrativeWebUi.CreateErrorResult(context, HttpStatusCode.BadRequest, "The request must be in the form " + key + "{object name or ID}/{command}[?arg1=value1&...]", false));
					break;
			}
			return results.ToArray();
		}

		#endregion

		private IWebUiModuleResult ShowObjectList(string key)
		{
			RemoteControlOverviewModuleTemplate template = new RemoteControlOverviewModuleTemplate();

			List<RuntimeContentObject> allObjects = this._runtimeContent.GetAllInstances();
			foreach (RuntimeContentObject obj in allObjects)
			{
				// Only objects with at least one callable method are listed. GetAllInstances adds
				// no reference, so none is released here.
				if (HasSupportedMethods(obj.Type.ContentClass))
				{
					string id = obj.GetPropertyValue(BaseContentClass.PropertyIdentifier);
					string name = obj.GetPropertyValue(BaseContentClass.PropertyDisplayName);
					string link = null;

					// Objects without an identifier are shown by display name and linked by GUID.
					// With neither, the "<unnamed>" label is shown with no link. The last field
					// links by GUID in every case.
					if (string.IsNullOrWhiteSpace(id))
					{
						if (string.IsNullOrEmpty(name))
						{
							id = "&lt;unnamed&gt;";
						}
						else
						{
							id = name;
							link = key + obj.ID.ToString();
						}
					}
					else
					{
						link = key + id;
					}

					template.ObjectInformation.Add(new RemoteControlOverviewModuleTemplate.ObjectInfo(
						id,
						obj.Type.Name,
						obj.ID.ToString(),
						name ?? string.Empty,
						link,
						key + obj.ID.ToString()
					));
				}
			}

			template.PushIndent("\t\t");

			return new WebUiInlineResult("Remote Control Overview", template.TransformText(), HttpStatusCode.OK);
		}

		private IWebUiModuleResult ShowObjectMethods(HttpContext context, string key, string objectName, string failureMessage, string successMessage, string prefilledMethodName, Dictionary<string, string> prefilledParameters)
		{
			// A name that parses as a GUID is looked up as an instance ID, anything else as an
			// object identifier.
			RuntimeContentObject obj = Guid.TryParse(objectName, out Guid id) ? this._runtimeContent.GetInstance(id, true) : this._runtimeContent.GetObjectByIdentifier(objectName);
			if (obj == null)
			{
				return AdministrativeWebUi.CreateErrorResult(context, HttpStatusCode.NotFound, "The specified target object was not found on this server.");
			}
			ContentObjectType type = obj.Type;
			ContentClass cls = obj.Type.ContentClass;
			// Only the type metadata is needed below, so the object reference is released at once.
			obj.Release();

			RemoteControlObjectMethodsModuleTemplate template = new RemoteControlObjectMethodsModuleTemplate(failureMessage, successMessage);
			foreach (ContentObjectMethodDescriptor method in cls.InheritedMethods)
			{
				// Methods with any argument whose direction is not In are left off the page,
				// matching the check CallMethod enforces.
				bool methodSupported = true;
				foreach (ContentObjectMethodArgument arg in method.Arguments)
				{
					if (arg.Direction != ContentObjectMethodArgumentDirection.In)
					{
						methodSupported = false;
						break;
					}
				}

				if (methodSupported)
				{
					RemoteControlObjectMethodsModuleTemplate.ObjectMethodInfo methodInfo = new RemoteControlObjectMethodsModuleTemplate.ObjectMethodInfo(method.Name, method.Description ?? string.Empty, key + objectName + "/" + method.Name);
					// For the method just called, each argument field is refilled with the
					// submitted value, or left empty if none was sent; prefilledParameters is read
					// only on this path.
					if (method.Name == prefilledMethodName)
					{
						foreach (ContentObjectMethodArgument arg in method.Arguments)
						{
							if (!prefilledParameters.TryGetValue(arg.Name, out string val))
							{
								val = string.Empty;
							}
							methodInfo.Parameters.Add(new Tuple<string, string, string>(arg.Name, val, arg.Description ?? string.Empty));
						}
					}
					else
					{
						foreach (ContentObjectMethodArgument arg in method.Arguments)
						{
							methodInfo.Parameters.Add(new Tuple<string, string, string>(arg.Name, string.Empty, arg.Description ?? string.Empty));
						}
					}
					template.ObjectMethodInformation.Add(methodInfo);
				}
			}

			return new WebUiInlineResult("Methods of " + type.Name + " " + objectName, template.TransformText(), HttpStatusCode.OK);
		}

		private IWebUiModuleResult CallMethod(HttpContext context, string key, string objectName, string methodName, string query)
		{
			// Same name-or-GUID lookup as ShowObjectMethods.
			RuntimeContentObject obj = Guid.TryParse(objectName, out Guid id) ? this._runtimeContent.GetInstance(id, true) : this._runtimeContent.GetObjectByIdentifier(objectName);
			if (obj == null)
			{
				return AdministrativeWebUi.CreateErrorResult(context, HttpStatusCode.NotFound, "The specified target object was not found on this server.");
			}

			ContentClass cls = obj.Type.ContentClass;
			ContentObjectMethodDescriptor method = null;
			// The first inherited method with a matching name wins.
			foreach (ContentObjectMethodDescriptor m in cls.InheritedMethods)
			{
				if (m.Name == methodName)
				{
					method = m;
					break;
				}
			}
			if (method == null)
			{
				obj.Release();
				return AdministrativeWebUi.CreateErrorResult(context, HttpStatusCode.NotFound, "The specified object does not implement the specified method.");
			}

			foreach (ContentObjectMethodArgument arg in method.Arguments)
			{
				// A method with any argument whose direction is not In is refused with 403, even
				// when called directly by URL.
				if (arg.Direction != ContentObjectMethodArgumentDirection.In)
				{
					obj.Release();
					return AdministrativeWebUi.CreateErrorResult(context, HttpStatusCode.Forbidden, "The specified method is not supported.");
				}
			}

			Dictionary<string, string> parameters = new Dictionary<string, string>();
			// Each pair must contain '='. The split is limited to two parts, so a value keeps any
			// further '=', and a repeated key keeps its last value: "a=1&b=x=y" gives a → "1", b →
			// "x=y".
			foreach (string parameter in query != null ? query.Split('&') : Array.Empty<string>())
			{
				string[] split = parameter.Split(new[] { '=' }, 2);
				if (split.Length != 2)
				{
					obj.Release();
					return AdministrativeWebUi.CreateErrorResult(context, HttpStatusCode.BadRequest, "The request must be in the form " + key + "{object name or ID}/{command}[?arg1=value1&...]", false);
				}
				parameters[split[0]] = split[1];
			}

			object[] args = new object[method.Arguments.Count];
			// Arguments are matched by name, and query keys that name no argument are ignored.
			foreach (KeyValuePair<string, string> param in parameters)
			{
				for (int i = 0; i < method.Arguments.Count; i++)
				{
					if (method.Arguments[i].Name == param.Key)
					{
						args[i] = param.Value;
						break;
					}
				}
			}

			bool sufficientArgCount = true;
			// If any argument got no value, no call is made and the page is re-rendered without a
			// message but with the submitted values.
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i] == null)
				{
					sufficientArgCount = false;
					break;
				}
			}

			string failureMessage = null;
			string successMessage = null;
			if (sufficientArgCount)
			{
				for (int i = 0; i < args.Length; i++)
				{
					if (args[i] != null)
					{
						switch (method.Arguments[i].Type)
						{
							// Object-reference arguments are looked up by identifier. A blank
							// value or a name that resolves is accepted, while a non-blank name
							// that finds nothing fails the call.
							case ObjectRefPropertyType _:
								RuntimeContentObject arg = null;
								string refObjectName = args[i] as string;
								if (refObjectName != null)
								{
									arg = this._runtimeContent.GetObjectByIdentifier(refObjectName);
								}
								arg?.Release();

								if (!(string.IsNullOrWhiteSpace(refObjectName) || arg != null))
								{
									// All user and object text is HTML-encoded because the message
									// is shown as HTML with <br> breaks.
									failureMessage = "Method " + WebUtility.HtmlEncode(methodName) + " could not be called on " + WebUtility.HtmlEncode(obj.Type.Name) + " " + WebUtility.HtmlEncode(objectName) + ".<br><br>Parsing argument " + WebUtility.HtmlEncode(method.Arguments[i].Name) + ": An object with the given name was not found.";
									obj.Release();
									// Setting i to args.Length ends the conversion loop at the
									// first failure.
									i = args.Length;
								}
								else
								{
									args[i] = arg;
								}
								break;
							default:
								Type type = method.Arguments[i].Type.RuntimeValueType;
								try
								{
									// Other arguments are converted from text to the argument's
									// runtime type by its TypeConverter, so for an int argument
									// "12" becomes 12. Text the converter rejects throws, and the
									// message of that exception becomes the failure text.
									args[i] = TypeDescriptor.GetConverter(type).ConvertFrom(args[i]);
								}
								catch (Exception ex)
								{
									failureMessage = "Method " + WebUtility.HtmlEncode(methodName) + " could not be called on " + WebUtility.HtmlEncode(obj.Type.Name) + " " + WebUtility.HtmlEncode(objectName) + ".<br><br>Parsing argument " + WebUtility.HtmlEncode(method.Arguments[i].Name) + ": " + WebUtility.HtmlEncode(ex.Message);
									obj.Release();
									i = args.Length;
								}
								break;
						}
					}
				}

				if (failureMessage == null)
				{
					try
					{
						// Exceptions from the called method are caught and shown as the failure
						// message instead of failing the request.
						object result = obj.CallContentMethodInOut(method.Name, args);
						successMessage = result != null ? "Method " + WebUtility.HtmlEncode(methodName) + " has been successfully executed on " + WebUtility.HtmlEncode(obj.Type.Name) + " " + WebUtility.HtmlEncode(objectName) + ". The result was " + WebUtility.HtmlEncode(result.ToString()) : "Method " + WebUtility.HtmlEncode(methodName) + " has been successfully executed on " + WebUtility.HtmlEncode(obj.Type.Name) + " " + WebUtility.HtmlEncode(objectName) + ".";
					}
					catch (Exception ex)
					{
						failureMessage = "Failed to execeute method " + WebUtility.HtmlEncode(method.Name) + " on target object " + WebUtility.HtmlEncode(obj.Type.Name) + " " + WebUtility.HtmlEncode(objectName) + ": " + WebUtility.HtmlEncode(ex.Message);
					}
					obj.Release();
				}
			}
			// Re-renders the methods page with the outcome; ShowObjectMethods looks the object up
			// again.
			return this.ShowObjectMethods(context, key, objectName, failureMessage, successMessage, methodName, parameters);
		}

		/// <summary>
		/// Returns true at the first method whose arguments are all In, and a method with no
		/// arguments qualifies.
		/// </summary>
		private static bool HasSupportedMethods(ContentClass contentClass)
		{
			foreach (ContentObjectMethodDescriptor method in contentClass.InheritedMethods)
			{
				bool methodSupported = true;
				foreach (ContentObjectMethodArgument arg in method.Arguments)
				{
					if (arg.Direction != ContentObjectMethodArgumentDirection.In)
					{
						methodSupported = false;
						break;
					}
				}

				if (methodSupported)
				{
					return true;
				}
			}
			return false;
		}
	}
}
