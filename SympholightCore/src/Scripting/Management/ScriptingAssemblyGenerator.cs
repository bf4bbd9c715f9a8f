using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using Torverex.Content.Model;
using Microsoft.CSharp;
using Torverex.Base.Utils;
using Torverex.Contracts.Internal.Content;
using Torverex.Scripting.Compatibility;
using Torverex.VideoInput.Contracts.SourcesManagement;

namespace SympholightCore.Scripting.Management
{
	/// <summary>
	/// Generator for scripting assemblies
	/// </summary>
	internal sealed class ScriptingAssemblyGenerator
	{
		public const string ContentObjectAccessorClassName = "ContentObjectAccessor";

		/// <summary>
		/// Set to <code>true</code> to compile scripting assemblies with debug information.
		/// </summary>
		private static readonly bool _breakScriptForDebug;
		/// <summary>
		/// The currently 'running' scripting content
		/// </summary>
		private readonly RuntimeContent _runtimeContent;
		private bool _contentClassesAreGenerated;
		private readonly Dictionary<string, ContentClass> _baseClasses = new Dictionary<string, ContentClass>();
		private readonly Dictionary<string, string> _baseInterfaces = new Dictionary<string, string>();
		/// <summary>
		/// Generated source code for script-style content access.
		/// </summary>
		public string ContentClassCode { get; private set; } = string.Empty;
		public string LoggerClassName { get; } = "Logger";
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="runtimeContent">Content runtime (can be <code>null</code>)</param>
		public ScriptingAssemblyGenerator(RuntimeContent runtimeContent)
		{
			_runtimeContent = runtimeContent;
		}
		/// <summary>
		/// Gets the compilation results after <see cref="CreateScriptingAssembly"/> has been called.
		/// </summary>
		public CompilerResults ContentClassCompilerResults { get; private set; }
		/// <summary>
		/// Creates a scripting assembly
		/// </summary>
		/// <param name="assemblyFileName">The path and name of the assembly</param>
		/// <param name="docFileName">The path and name of the XML documentation file for the assembly</param>
		/// <returns>Returns <code>true</code> if the assembly was compiled without errors</returns>
		public bool CreateScriptingAssembly(string assemblyFileName, string docFileName)
		{
			try
			{
				// Generation runs only once per instance; a second call recompiles the same
				// ContentClassCode even if the registered types have changed.
				GenerateContentClasses();
				ContentClassCompilerResults = CompileContentClasses(assemblyFileName, docFileName);
				if (ContentClassCompilerResults == null)
					return false;
				// A null result means the old assembly file could not be deleted, which is
				// reported the same as a compile failure.
				return !ContentClassCompilerResults.Errors.HasErrors;
			}
			catch (Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Compiles a scripting assembly.
		/// </summary>
		/// <param name="assemblyFileName">The path and name of the assembly</param>
		/// <param name="docFileName">The path and name of the XML documentation file for the assembly</param>
		/// <returns>Compiler results (can be <code>null</code>)</returns>
		private CompilerResults CompileContentClasses(string assemblyFileName, string docFileName)
		{
			//Delete old assembly
			try
			{
				// File.Delete does not throw for a missing file, so this only fails when the file
				// is locked or the path is invalid; in that case nothing is compiled and the
				// previous results are replaced with null.
				File.Delete(assemblyFileName);
			}
			catch (Exception)
			{
				return null;
			}
			//Delete old xml file if it exists
			if (File.Exists(docFileName))
				File.Delete(docFileName);
			// Asks CodeDOM for the v4.0 C# compiler; without this option the provider may pick an
			// older compiler that lacks features used in the generated text.
			Dictionary<string, string> cppOptions = new Dictionary<string, string> { { "CompilerVersion", "v4.0" } };
			CodeDomProvider cDomProvider = CodeDomProvider.CreateProvider("CSharp", cppOptions);
			var compilerParameters =
				new CompilerParameters
				{
					GenerateInMemory = false,
					CompilerOptions = $"/doc:\"{docFileName}\"",
					IncludeDebugInformation = _breakScriptForDebug,
					OutputAssembly = assemblyFileName
				};
			// References must cover every assembly named by the generated code: the content model,
			// log4net, the assembly of HdrIntensity and that of IdentifierCreator (class lookup).
			compilerParameters.ReferencedAssemblies.Add("System.dll");
			compilerParameters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(System.Xml.Serialization.XmlSerializer)).Location);
			compilerParameters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(HashSet<string>)).Location);
			compilerParameters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(ILog)).Location);
			compilerParameters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(RuntimeContent)).Location);
			compilerParameters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(HdrIntensity)).Location);
			compilerParameters.ReferencedAssemblies.Add(Assembly.GetAssembly(typeof(IdentifierCreator)).Location);
			// Passing false removes intermediate temp files after compilation.
			compilerParameters.TempFiles = new TempFileCollection(Path.GetTempPath(), false);

			// The generated code sits inside the Scripting namespace, which
			// PreferNamespaceTypeName and the emitted "Scripting.I..." references depend on.
			string codeNs = $"using System;\n" +
				$"using System.Diagnostics;\n" +
				$"using System.Collections.Generic;\n" +
				$"using Torverex.Content.Model;\n" +
				$"using log4net;\n\n" +
				$"namespace Scripting\n" +
				$"{{\n" +
				$"{ContentClassCode}" +
				$"}}\n";
			//Compile it!
			var results = RoslynCompiler.CompileAssemblyFromSource(compilerParameters, new[] { codeNs });
			return results;
		}
		/// <summary>
		/// Generates C# source code for Sympholight script-style content access.
		/// </summary>
		private void GenerateContentClasses()
		{
			//Do we have content?
			if (_runtimeContent == null)
				return;

			//Were content classes already generated?
			if (_contentClassesAreGenerated)
				return;

			// The flag is set before any code is produced, so if generation throws part way, later
			// calls return early and ContentClassCode keeps its previous value.
			_contentClassesAreGenerated = true;

			// An empty list of registered types produces only the info, accessor and logger
			// classes.
			IEnumerable<ContentObjectType> registeredObjectTypes = _runtimeContent.RegisteredTypes;

			_baseInterfaces.Clear();
			_baseClasses.Clear();
			// Base classes are collected first because the interface pass, the class pass and
			// PreferNamespaceTypeName all look names up in this dictionary.
			GetAllContentClasses(_baseClasses);
			int indent = 1;
			//Create code for content interfaces
			foreach (var kv in _baseClasses)
				_baseInterfaces.Add(kv.Key, CreateContentInterfaceCode(kv.Value, indent));
			//Create code for content classes (and their interfaces)
			var contentClasses = new Dictionary<string, string>();
			// Types that share an identifier (the 1D, 2D and 3D variants of some effects) share the
			// first one's class, since the accessor looks classes up by that identifier.
			foreach (ContentObjectType contentObjType in registeredObjectTypes)
				contentClasses.TryAdd(ScriptName(contentObjType.Identifier), CreateContentClassCode(contentObjType, indent));
			//Create code for content object accessor
			var sb = new StringBuilder(CreateScriptClassesInfoCode(indent));
			sb.Append(CreateContenObjectAccessorCode(indent));
			sb.Append(CreateLoggerCode(indent));
			foreach (var contentInterface in _baseInterfaces)
			{
				sb.Append(contentInterface.Value);
				sb.Append("\n");
			}
			sb.Append("\n\n");
			foreach (var keyValue in contentClasses)
			{
				sb.Append(keyValue.Value);
				sb.Append("\n");
			}
			//Remember generated code
			ContentClassCode = sb.ToString();
		}
		/// <summary>
		/// Creates the code for an accessor object for all registered content objects.
		/// </summary>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code for the accessor object</returns>
		private static string CreateContenObjectAccessorCode(int indent)
		{
			var sb = new StringBuilder();
			sb.Append($"{IndentString(indent)}/// <summary>\n");
			sb.Append($"{IndentString(indent)}/// A static class for accessing to Sympholight content objects by identifier string that you see in the property grid\n");
			sb.Append($"{IndentString(indent)}/// </summary>\n");
			sb.Append($"{IndentString(indent)}public static class {ContentObjectAccessorClassName}\n");
			sb.Append($"{IndentString(indent)}{{\n");
			sb.Append($"{IndentString(indent + 1)}private static Torverex.Content.Model.RuntimeContent _runtimeContent = null;\n");
			sb.Append($"{IndentString(indent + 1)}private static Torverex.Content.Model.DesignTimeContent _designTimeContent = null;\n");
			sb.Append($"{IndentString(indent)}\n");
			sb.Append($"{IndentString(indent + 1)}public static Torverex.Content.Model.DesignTimeContent DesignTimeContent\n");
			sb.Append($"{IndentString(indent + 1)}{{\n");
			sb.Append($"{IndentString(indent + 2)}set {{ _designTimeContent = value; }}\n");
			sb.Append($"{IndentString(indent + 1)}}}\n");
			sb.Append($"{IndentString(indent)}\n");
			sb.Append($"{IndentString(indent + 1)}public static Torverex.Content.Model.RuntimeContent RuntimeContent\n");
			sb.Append($"{IndentString(indent + 1)}{{\n");
			sb.Append($"{IndentString(indent + 2)}set {{ _runtimeContent = value; }}\n");
			sb.Append($"{IndentString(indent + 1)}}}\n");
			sb.Append($"{IndentString(indent)}\n");
			sb.Append($"{IndentString(indent + 1)}/// <summary>\n");
			sb.Append($"{IndentString(indent + 1)}/// Gets the content object by identifier string.\n");
			sb.Append($"{IndentString(indent + 1)}/// </summary>\n");
			sb.Append($"{IndentString(indent + 1)}/// <param name=\"identifier\">The identifier string.</param>\n");
			sb.Append($"{IndentString(indent + 1)}/// <returns>The content object</returns>\n");
			sb.Append($"{IndentString(indent + 1)}public static object GetObject(string identifier)\n");
			sb.Append($"{IndentString(indent + 1)}{{\n");
			sb.Append($"{IndentString(indent + 2)}if (_runtimeContent == null)\n");
			sb.Append($"{IndentString(indent + 2)}    return null;\n");
			sb.Append($"{IndentString(indent + 2)}\n");
			sb.Append($"{IndentString(indent + 2)}if (_designTimeContent == null)\n");
			sb.Append($"{IndentString(indent + 2)}    return null;\n");
			sb.Append($"{IndentString(indent + 2)}\n");
			sb.Append($"{IndentString(indent + 2)}if (string.IsNullOrEmpty(identifier))\n");
			sb.Append($"{IndentString(indent + 2)}    return null;\n");
			sb.Append($"{IndentString(indent + 2)}\n");
			sb.Append($"{IndentString(indent + 2)}Torverex.Content.Model.DesignTimeContentObject designTimeContentObj = _designTimeContent.GetObjectByIdentifier(identifier);\n");
			sb.Append(  $"{IndentString(indent + 2)}if (designTimeContentObj == null)\n");
			sb.Append($"{IndentString(indent + 2)}    return null;\n");
			sb.Append($"{IndentString(indent + 2)}Torverex.Content.Model.RuntimeContentObject runtimeContentObj = _runtimeContent.GetInstance(designTimeContentObj.ID, false);\n");
			sb.Append($"{IndentString(indent + 2)}if (runtimeContentObj == null)\n");
			sb.Append($"{IndentString(indent + 2)}    return null;\n");
			if (_breakScriptForDebug)
				sb.Append($"{IndentString(indent + 2)}System.Diagnostics.Debugger.Break(); \n");
			sb.Append($"{IndentString(indent + 2)}Type classType = null;\n");
			// Resolving the namespace through reflection keeps the lookup working if the
			// "Scripting" namespace in the wrapper text is renamed.
			sb.Append($"{IndentString(indent + 2)}Type declaringType = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType;\n");
			sb.Append($"{IndentString(indent + 2)}if (declaringType != null)\n");
			sb.Append($"{IndentString(indent + 2)}{{\n");
			// The accessor class is looked up in the namespace of the generated code by the name
			// made from the content object type identifier (see ScriptName); a type without a
			// generated class falls back to returning the raw runtime object.
			sb.Append($"{IndentString(indent + 2)}\tstring name = string.Format(\"{{0}}.{{1}}\", declaringType.Namespace, Torverex.Base.Utils.IdentifierCreator.CreateIdentifierFromPrettyString(runtimeContentObj.Type.Identifier));\n");
			sb.Append($"{IndentString(indent + 2)}\tclassType = Type.GetType(name);\n");
			sb.Append($"{IndentString(indent + 2)}}}\n");
			sb.Append($"{IndentString(indent + 2)}if (classType == null)\n");
			sb.Append($"{IndentString(indent + 2)}    return runtimeContentObj;\n");
			sb.Append($"{IndentString(indent + 2)}\n");
			sb.Append  ($"{IndentString(indent + 2)}object[] args = {{runtimeContentObj}};\n");
			sb.Append($"{IndentString(indent + 2)}return Activator.CreateInstance(classType, args);\n");
			// Everything from here on in the emitted method follows an unconditional return, so
			// the try/catch path is never reached at run time.
			sb.Append($"{IndentString(indent + 2)}object obj = null;\n");
			sb.Append($"{IndentString(indent + 2)}try\n");
			sb.Append($"{IndentString(indent + 2)}{{\n");
			sb.Append($"{IndentString(indent + 2)}\tobj = Activator.CreateInstance(classType, args);\n");
			sb.Append($"{IndentString(indent + 2)}}}\n");
			sb.Append($"{IndentString(indent + 2)}catch (System.Exception exception)\n");
			sb.Append($"{IndentString(indent + 2)}{{\n");
			sb.Append($"{IndentString(indent + 2)}    Debug.WriteLine(exception.Message);\n");
			sb.Append($"{IndentString(indent + 2)}}}\n");
			sb.Append($"{IndentString(indent + 2)}return obj;\n");
			sb.Append($"{IndentString(indent + 1)}}}\n");
			sb.Append($"{IndentString(indent)}}}\n");
			return sb.ToString();
		}
		/// <summary>
		/// Creates source code for the global notification logger.
		/// </summary>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private string CreateLoggerCode(int indent)
		{
			var sb = new StringBuilder();
			sb.Append($"{IndentString(indent)}/// <summary>\n");
			sb.Append($"{IndentString(indent)}/// Provides access to Sympholight logging facilities\n");
			sb.Append($"{IndentString(indent)}/// </summary>\n");
			sb.Append($"{IndentString(indent)}public static class {LoggerClassName}\n");
			sb.Append($"{IndentString(indent)}{{\n");
			// There is no newline after this declaration, so the field and the following indented
			// blank line end up on one line of output; this still compiles.
			sb.Append($"{IndentString(indent + 1)}private static ILog _logbook = null;");
			sb.Append($"{IndentString(indent)}\n");
			// The setters are internal to the generated assembly, so any other assembly can only
			// assign them through reflection.
			sb.Append($"{IndentString(indent + 1)}internal static log4net.ILog Logbook\n");
			sb.Append($"{IndentString(indent + 1)}{{\n");
			sb.Append($"{IndentString(indent + 2)}set {{ _logbook = value; }}\n");
			sb.Append($"{IndentString(indent + 1)}}}\n");
			sb.Append($"{IndentString(indent)}\n");
			sb.Append($"{IndentString(indent + 1)}private static ILog _notifier = null;");
			sb.Append($"{IndentString(indent)}\n");
			sb.Append($"{IndentString(indent + 1)}internal static log4net.ILog Notifier\n");
			sb.Append($"{IndentString(indent + 1)}{{\n");
			sb.Append($"{IndentString(indent + 2)}set {{ _notifier = value; }}\n");
			sb.Append($"{IndentString(indent + 1)}}}\n");
			sb.Append($"{IndentString(indent)}\n");
			sb.Append(CreateLoggerLoggingMethodCode(nameof(ILog.Debug), "debug", indent));
			sb.Append(CreateLoggerLoggingMethodCode(nameof(ILog.Info), "information", indent));
			sb.Append(CreateLoggerLoggingMethodCode(nameof(ILog.Warn), "warning", indent));
			sb.Append(CreateLoggerLoggingMethodCode(nameof(ILog.Error), "error", indent));
			sb.Append(CreateLoggerLoggingMethodCode(nameof(ILog.Fatal), "fatal error", indent));
			sb.Append($"{IndentString(indent)}}}\n");
			return sb.ToString();
		}
		/// <summary>
		/// Creates source code for logging methods of the logger class.
		/// </summary>
		/// <param name="methodName">Name of the method</param>
		/// <param name="description">Description of the method</param>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private static string CreateLoggerLoggingMethodCode(string methodName, string description, int indent)
		{
			var sb = new StringBuilder();
			sb.Append($"{IndentString(indent + 1)}\n");
			sb.Append($"{IndentString(indent + 1)}/// <summary>\n");
			sb.Append($"{IndentString(indent + 1)}/// Log a {description} message to the Sympholight log.\n");
			sb.Append($"{IndentString(indent + 1)}/// </summary>\n");
			sb.Append($"{IndentString(indent + 1)}/// <param name=\"text\">The message text</param>\n");
			sb.Append($"{IndentString(indent + 1)}/// <param name=\"notify\">If <code>true</code>, an additional notification window will pop up temporarily.</param>\n");
			sb.Append($"{IndentString(indent + 1)}public static void {methodName}(string text, bool notify = false)\n");
			sb.Append($"{IndentString(indent + 1)}{{\n");
			// A notify call goes only to the notifier and never also to the logbook; an unassigned
			// target drops the message without error.
			sb.Append($"{IndentString(indent + 2)}if (notify)\n");
			sb.Append($"{IndentString(indent + 2)}{{\n");
			sb.Append($"{IndentString(indent + 3)}if (_notifier != null)\n");
			sb.Append($"{IndentString(indent + 4)}_notifier.{methodName}(text);\n");
			sb.Append($"{IndentString(indent + 2)}}}\n");
			sb.Append($"{IndentString(indent + 2)}else\n");
			sb.Append($"{IndentString(indent + 2)}{{\n");
			sb.Append($"{IndentString(indent + 3)}if (_logbook != null)\n");
			sb.Append($"{IndentString(indent + 4)}_logbook.{methodName}(text);\n");
			sb.Append($"{IndentString(indent + 2)}}}\n");
			sb.Append($"{IndentString(indent + 1)}}}\n");
			return sb.ToString();
		}
		/// <summary>
		/// Creates the source code for the ScriptClassesInfo class.
		/// </summary>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private string CreateScriptClassesInfoCode(int indent)
		{
			var sb = new StringBuilder();
			sb.Append($"{IndentString(indent)}public static class ScriptClassesInfo\n");
			sb.Append($"{IndentString(indent)}{{\n");
			// The static constructor fills these sets with the identifiers gathered at generation
			// time, so generated getters can test a referenced object's class at run time.
			sb.Append($"{IndentString(indent + 1)}private static readonly HashSet<string> _baseClasses = new HashSet<string>();\n");
			sb.Append($"{IndentString(indent + 1)}private static readonly HashSet<string> _baseInterfaces = new HashSet<string>();\n");
			sb.Append($"{IndentString(indent + 1)}public static HashSet<string> BaseClasses {{ get {{ return _baseClasses; }} }}\n");
			sb.Append($"{IndentString(indent + 1)}public static HashSet<string> BaseInterfaces {{ get {{ return _baseInterfaces; }} }}\n");
			sb.Append($"{IndentString(indent + 1)}\n");
			sb.Append($"{IndentString(indent + 1)}static ScriptClassesInfo()\n");
			sb.Append($"{IndentString(indent + 1)}{{\n");
			foreach (var keyValue in _baseClasses)
				sb.Append($"{IndentString(indent + 2)}_baseClasses.Add(\"{keyValue.Key}\");\n");
			foreach (var keyValue in _baseInterfaces)
				sb.Append($"{IndentString(indent + 2)}_baseInterfaces.Add(\"{keyValue.Key}\");\n");

			sb.Append($"{IndentString(indent + 1)}}}\n");
			sb.Append($"{IndentString(indent)}}}\n");
			return sb.ToString();
		}
		/// <summary>
		/// Extracts all content classes for the specified runtime content.
		/// </summary>
		/// <param name="baseClasses"></param>
		private void GetAllContentClasses(Dictionary<string, ContentClass> baseClasses)
		{
			if (baseClasses is null)
				return;

			// Clearing here repeats what the caller does, so the method also works on its own.
			baseClasses.Clear();

			var contentClasses = new List<ContentClass>();
			foreach (ContentObjectType contentObjectType in _runtimeContent.RegisteredTypes)
				contentClasses.Add(contentObjectType.ContentClass);

			foreach (ContentClass contentClass in contentClasses)
				GetAllParentContentClasses(baseClasses, contentClass);
		}
		/// <summary>
		/// Extracts all parents for the specified content class and merges with the specified list of base classes.
		/// </summary>
		/// <param name="baseClasses"></param>
		/// <param name="contentClass"></param>
		/// <returns></returns>
		private static void GetAllParentContentClasses(Dictionary<string, ContentClass> baseClasses, ContentClass contentClass)
		{
			if (baseClasses is null || contentClass is null)
				return;

			//Already in collection?
			if (baseClasses.ContainsKey(ScriptName(contentClass.Identifier)))
				return;

			baseClasses.Add(ScriptName(contentClass.Identifier), contentClass);

			//Scan properties
			for (int i = 0; i < contentClass.InheritedProperties.Count; i++)
			{
				ContentObjectPropertyDescriptor property = contentClass.InheritedProperties[i];
				ContentClass propertyChildClass = null;

				var objectRefPropertyType = property.Type as ObjectRefPropertyType;
				if (objectRefPropertyType is not null)
					propertyChildClass = objectRefPropertyType.ContentClass;

				var objectRefCollectionPropertyType = property.Type as ObjectRefCollectionPropertyType;
				// When a type is both kinds, the collection's class wins because it is assigned
				// last.
				if (objectRefCollectionPropertyType is not null)
					propertyChildClass = objectRefCollectionPropertyType.ContentClass;

				if (propertyChildClass is not null)
					GetAllParentContentClasses(baseClasses, propertyChildClass);
			}

			//Scan methods
			for (int i = 0; i < contentClass.InheritedMethods.Count; i++)
			{
				ContentObjectMethodDescriptor method = contentClass.InheritedMethods[i];
				//Get content classes from argument types
				for (int j = 0; j < method.Arguments.Count; j++)
				{
					ContentObjectMethodArgument argument = method.Arguments[j];
					ContentClass childClass = null;
					var objectRefPropertyType = argument.Type as ObjectRefPropertyType;
					if (objectRefPropertyType is not null)
						childClass = objectRefPropertyType.ContentClass;

					var objectRefCollectionPropertyType = argument.Type as ObjectRefCollectionPropertyType;
					if (objectRefCollectionPropertyType is not null)
						childClass = objectRefCollectionPropertyType.ContentClass;

					if (childClass is not null)
						GetAllParentContentClasses(baseClasses, childClass);
				}
				//Get content class from return type
				if (method.ReturnType is not null)
				{
					ContentClass childClass = null;
					var objectRefPropertyType = method.ReturnType as ObjectRefPropertyType;
					if (objectRefPropertyType is not null)
						childClass = objectRefPropertyType.ContentClass;

					var objectRefCollectionPropertyType = method.ReturnType as ObjectRefCollectionPropertyType;
					if (objectRefCollectionPropertyType is not null)
						childClass = objectRefCollectionPropertyType.ContentClass;

					if (childClass is not null)
						GetAllParentContentClasses(baseClasses, childClass);
				}
			}

			//Scan parents
			if (contentClass.Parents is null)
				return;

			for (int i = 0; i < contentClass.Parents.Count; i++)
			{
				ContentClass parentContentClass = contentClass.Parents[i];
				GetAllParentContentClasses(baseClasses, parentContentClass);
			}
		}
		/// <summary>
		/// Gets the source code type name for a content property type.
		/// </summary>
		/// <param name="propertyType">The property type</param>
		/// <returns>The type name</returns>
		private string GetPropertyTypeName(ContentObjectPropertyType propertyType)
		{
			if (propertyType is null)
				return "void";

			string typeName;
			var collectionPropertyType = propertyType as ObjectRefCollectionPropertyType;
			if (collectionPropertyType is not null)
			{
				// For a collection of class "Lamp" this starts as the ContentClass type's
				// namespace plus ".Lamp"; PreferNamespaceTypeName then turns a known base class
				// into "Scripting.ILamp", and "[]" makes "Scripting.ILamp[]".
				typeName = collectionPropertyType.ContentClass.GetType().Namespace + "." + ScriptName(collectionPropertyType.ContentClass.Identifier);
				typeName = PreferNamespaceTypeName(typeName, true);
				typeName += "[]";
			}
			else
				typeName = CreateGenericTypeName(propertyType.RuntimeValueType);
			return typeName;
		}
		/// <summary>
		/// Extracts the namespace and type name without generic arguments from a full type name string.
		/// For example "System.Nullable`1[[Torverex.Content.Model.ProximityActionType, Sympholight, Version=5.3.4294.1092, Culture=neutral, PublicKeyToken=null]]" becomes "System.Nullable".
		/// </summary>
		/// <param name="fullName"></param>
		/// <returns></returns>
		private static string ExtractNamespaceAndTypeNameFromFullName(string fullName)
		{
			//Find the start of the generic arguments
			int pos = fullName.IndexOf("`", StringComparison.Ordinal);
			// Without a backtick the cut falls at the first '['. For "Foo[]" that gives "Foo",
			// which drops the array brackets.
			if (pos < 0)
				pos = fullName.IndexOf("[", StringComparison.Ordinal);
			// A position of 0 keeps the whole name, since cutting there would leave an empty
			// string.
			string name = pos > 0 ? fullName.Substring(0, pos) : fullName;
			return name;
		}
		/// <summary>
		/// Creates a string of the full generic type name
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		private string CreateGenericTypeName(Type type)
		{
			// For a type such as Nullable<Int32> this yields "System.Nullable<System.Int32>";
			// arguments are resolved recursively so nested generics are expanded too.
			if (type.IsGenericType)
			{
				string baseTypeName = ExtractNamespaceAndTypeNameFromFullName(type.FullName);
				var name = new StringBuilder(PreferNamespaceTypeName(baseTypeName, true));
				name.Append("<");

				var first = false;
				Type[] genericArguments = type.GetGenericArguments();
				foreach (Type genericArgument in genericArguments)
				{
					// Although named first, the flag becomes true after the first argument, so
					// commas go only between arguments.
					if (first)
						name.Append(",");
					name.Append(CreateGenericTypeName(genericArgument));
					first = true;
				}
				name.Append(">");
				return name.ToString();
			}
			return ExtractNamespaceAndTypeNameFromFullName(type.FullName);
		}
		/// <summary>
		/// Provides the code for a class interface trait.
		/// </summary>
		/// <param name="contentClass">Base class</param>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private string CreateContentInterfaceCode(ContentClass contentClass, int indent)
		{
			if (contentClass is null)
				return string.Empty;

			string parentList = string.Empty;
			if (contentClass.HasParents())
			{
				foreach (ContentClass parentClass in contentClass.Parents)
				{
					if (parentList.Length > 0)
						parentList += ", ";
					// Parents become "I" plus the identifier with no namespace, which resolves
					// because every base interface is emitted in the same Scripting namespace.
					parentList += "I" + ScriptName(parentClass.Identifier);
				}
				parentList = parentList.Insert(0, " : ");
			}
			var sb = new StringBuilder();
			sb.Append(CreateSummaryComment(contentClass.Description, indent));
			sb.Append($"{IndentString(indent)}public interface I{ScriptName(contentClass.Identifier)}{parentList}\n");
			sb.Append($"{IndentString(indent)}{{\n");
			sb.Append(CreateContentInterfacePropertiesCode(contentClass, indent + 1));
			sb.Append(CreateContentInterfaceMethodsCode(contentClass, indent + 1));
			// Only the interface named after RuntimeContentObject gets this member, and the
			// generated collection setter casts elements to Scripting.IRuntimeContentObject to
			// call it.
			if (ScriptName(contentClass.Identifier) == nameof(RuntimeContentObject))
				sb.Append($"{IndentString(indent + 1)}Torverex.Content.Model.RuntimeContentObject GetRuntimeContentObject();\n");
			sb.Append($"{IndentString(indent)}}}\n");
			return sb.ToString();
		}
		/// <summary>
		/// Creates the code for a content interface's properties.
		/// </summary>
		/// <param name="contentClass">The content class</param>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private string CreateContentInterfacePropertiesCode(ContentClass contentClass, int indent)
		{
			var code = string.Empty;

			foreach (ContentObjectPropertyDescriptor propertyDescriptor in contentClass.Properties)
			{
				if (propertyDescriptor.IsRuntimeProperty)
				{
					code += CreateSummaryComment(propertyDescriptor.Description ?? propertyDescriptor.DisplayName, indent);
					//Property is scriptable
					if (!GetPropertyTypeName(propertyDescriptor.Type).Equals(typeof(IMediaLibraryImageItemInternal).FullName) &&
						!GetPropertyTypeName(propertyDescriptor.Type).Equals(typeof(IMediaLibraryVideoItemInternal).FullName) &&
						!GetPropertyTypeName(propertyDescriptor.Type).Equals(typeof(IVideoSourceDescriptor).FullName))
					{
						// A setter is emitted only when every RuntimeReadWrite flag is present; partial
						// write access still gives a read-only property.
						if ((propertyDescriptor.Access & ContentObjectPropertyAccess.RuntimeReadWrite) != ContentObjectPropertyAccess.RuntimeReadWrite)
							code += IndentString(indent) + GetPropertyTypeName(propertyDescriptor.Type) + " " + MakeFirstCharUpperCase(ScriptName(propertyDescriptor.Identifier)) + "{get;}\n";
						else
							code += IndentString(indent) + GetPropertyTypeName(propertyDescriptor.Type) + " " + MakeFirstCharUpperCase(ScriptName(propertyDescriptor.Identifier)) + "{get; set;}\n";
					}
				}
			}
			if (code.Length > 0)
				code += "\n";

			return code;
		}
		/// <summary>
		/// Creates the code for a content interface's methods.
		/// </summary>
		/// <param name="contentClass">The content class</param>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private string CreateContentInterfaceMethodsCode(ContentClass contentClass, int indent)
		{
			var code = string.Empty;

			// A method named like a runtime property of the class (Sequence: property and method
			// "Start") is left out, since a C# type cannot have both; it stays callable through
			// RuntimeContentObject.CallContentMethodInOut.
			foreach (ContentObjectMethodDescriptor methodDescriptor in contentClass.Methods)
				if (!IsHiddenByProperty(contentClass, methodDescriptor))
					code += CreateInterfaceOrClassMethodCode(methodDescriptor, true, indent);
			if (code.Length > 0)
				code += "\n";

			return code;
		}
		/// <summary>
		/// Creates the code for scripting content object accessing classes.
		/// </summary>
		/// <param name="contentObjectType">The content class</param>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private string CreateContentClassCode(ContentObjectType contentObjectType, int indent)
		{
			if (contentObjectType is null)
				return string.Empty;

			var parentList = string.Empty;
			// A type whose content class is itself a base class implements only that class's
			// interface, which already inherits the parent interfaces.
			if (_baseClasses.ContainsKey(ScriptName(contentObjectType.ContentClass.Identifier)))
				parentList = parentList + "I" + ScriptName(contentObjectType.ContentClass.Identifier);
			else if (contentObjectType.ContentClass.HasParents())
			{
				foreach (ContentClass parentClass in contentObjectType.ContentClass.Parents)
				{
					if (parentList.Length > 0)
						parentList += ", ";
					// Parent interfaces are referenced through the Scripting namespace, which
					// matches the interfaces emitted by CreateContentInterfaceCode.
					parentList += "Scripting.I" + ScriptName(parentClass.Identifier);
				}
			}
			if (parentList.Length > 0)
				parentList = parentList.Insert(0, " : ");

			var sb = new StringBuilder();
			sb.Append(CreateSummaryComment(contentObjectType.ContentClass.Description, indent));
			sb.Append($"{IndentString(indent)}public class {ScriptName(contentObjectType.Identifier)}{parentList}\n");
			sb.Append($"{IndentString(indent)}{{\n");
			sb.Append(CreateContentClassVariablesCode(contentObjectType.ContentClass, indent + 1));
			sb.Append(CreateContentClassConstructorCode(contentObjectType, indent + 1));
			sb.Append(CreateContentClassPropertiesCode(contentObjectType.ContentClass, indent + 1));
			sb.Append(CreateContentClassMethodsCode(contentObjectType.ContentClass, indent + 1));
			sb.Append(IndentString(indent) + "}\n");
			return sb.ToString();
		}
		/// <summary>
		/// Creates the code for the variables class of the class accessing a content object.
		/// </summary>
		/// <param name="contentClass">The content class to analyze</param>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private static string CreateContentClassVariablesCode(ContentClass contentClass, int indent)
		{
			var sb = new StringBuilder();
			// the handle to the instance of the content
			sb.Append(IndentString(indent) + "private readonly Torverex.Content.Model.RuntimeContentObject _runtimeContentObject;\n");
			//create variables for all scriptable properties
			foreach (ContentObjectPropertyDescriptor contentObjProperty in contentClass.InheritedProperties)
			{
				if (contentObjProperty.IsRuntimeProperty)
					sb.Append($"{IndentString(indent)}private readonly Torverex.Content.Model.RuntimeProperty _property{ScriptName(contentObjProperty.Identifier)};\n");
			}
			//create variables for all scriptable methods
			foreach (ContentObjectMethodDescriptor contentObjMethod in contentClass.InheritedMethods)
				sb.Append($"{IndentString(indent)}private readonly Torverex.Content.Model.RuntimeContentObjectMethod _method{contentObjMethod.Name};\n");
			return sb.ToString();
		}
		/// <summary>
		/// Creates the constructor code for all script-accessor classes.
		/// </summary>
		/// <param name="contentObjectType">The content class</param>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private static string CreateContentClassConstructorCode(ContentObjectType contentObjectType, int indent)
		{
			var sb = new StringBuilder();
			sb.Append($"{IndentString(indent)}public {ScriptName(contentObjectType.Identifier)}(Torverex.Content.Model.RuntimeContentObject runtimeContentObject)\n");
			sb.Append($"{IndentString(indent)}{{\n");
			// remember the current instance handle
			sb.Append($"{IndentString(indent + 1)}_runtimeContentObject = runtimeContentObject;\n");
			if (_breakScriptForDebug)
				sb.Append($"{IndentString(indent + 1)}System.Diagnostics.Debugger.Break();\n");
			//initialize property variables with property handles
			foreach (ContentObjectPropertyDescriptor contentObjProperty in contentObjectType.ContentClass.InheritedProperties)
			{
				if (contentObjProperty.IsRuntimeProperty)
					sb.Append($"{IndentString(indent + 1)}_property{ScriptName(contentObjProperty.Identifier)} = _runtimeContentObject.FindPropertyByIdentifier(\"{contentObjProperty.Identifier}\");\n");
			}
			//initialize method variables with method handles
			foreach (ContentObjectMethodDescriptor contentObjMethod in contentObjectType.ContentClass.InheritedMethods)
				sb.Append($"{IndentString(indent + 1)}_method{contentObjMethod.Name} = _runtimeContentObject.FindMethodByIdentifier(\"{contentObjMethod.Name}\");\n");
			sb.Append($"{IndentString(indent)}}}\n");

			return sb.ToString();
		}
		/// <summary>
		/// Creates the code for content class properties.
		/// </summary>
		/// <param name="contentClass">The content class</param>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private string CreateContentClassPropertiesCode(ContentClass contentClass, int indent)
		{
			var sb = new StringBuilder(IndentString(indent) + "public Torverex.Content.Model.RuntimeContentObject RuntimeContentObject { get {return _runtimeContentObject;} }\n");
			foreach (ContentObjectPropertyDescriptor contentObjProperty in contentClass.InheritedProperties)
			{
				if (contentObjProperty.IsRuntimeProperty)
					sb.Append(CreateContentClassPropertyCode(contentObjProperty, indent));
			}
			// The builder always holds the RuntimeContentObject line, so this newline is always
			// added.
			if (sb.Length > 0)
				sb.Append("\n");
			return sb.ToString();
		}
		/// <summary>
		/// Creates code for a single content class property.
		/// </summary>
		/// <param name="property">The descriptor for the property</param>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private string CreateContentClassPropertyCode(ContentObjectPropertyDescriptor property, int indent)
		{
			if (property is null)
				return string.Empty;

			var sb = new StringBuilder(CreateSummaryComment(property.Description ?? property.DisplayName, indent));

			var propertyTypeName = GetPropertyTypeName(property.Type);
			if (property.Type is ObjectRefCollectionPropertyType)
			{
				//Collections require their own get/set code
				sb.Append(IndentString(indent) + "public " + propertyTypeName + " " + MakeFirstCharUpperCase(ScriptName(property.Identifier)) + "\n");
				sb.Append(IndentString(indent) + "{\n");
				sb.Append(CreateContentClassPropertyGetCode(property, propertyTypeName, indent + 1));
				sb.Append(CreateContentClassPropertySetCode(property, propertyTypeName, indent + 1));
				sb.Append(IndentString(indent) + "}\n");
			}
			else
			{
				if (GetPropertyTypeName(property.Type).Equals(typeof(IMediaLibraryImageItemInternal).FullName))
					return String.Empty;
				if (GetPropertyTypeName(property.Type).Equals(typeof(IMediaLibraryVideoItemInternal).FullName))
					return String.Empty;
				if (GetPropertyTypeName(property.Type).Equals(typeof(IVideoSourceDescriptor).FullName))
					return String.Empty;
				if ((property.Access & ContentObjectPropertyAccess.RuntimeReadWrite) != ContentObjectPropertyAccess.RuntimeReadWrite)
					sb.Append(IndentString(indent) + string.Format("public {0} {2} {{ get {{return ({0})_property{1}.Value;}} }}\n", propertyTypeName, ScriptName(property.Identifier), MakeFirstCharUpperCase(ScriptName(property.Identifier))));
				else
					sb.Append(IndentString(indent) + string.Format("public {0} {2} {{ get {{return ({0})_property{1}.Value;}} set{{ _property{1}.SetValue(value);}} }}\n", propertyTypeName, ScriptName(property.Identifier), MakeFirstCharUpperCase(ScriptName(property.Identifier))));
			}

			return sb.ToString();
		}
		/// <summary>
		/// Creates the 'get' code for a collection property type.
		/// </summary>
		/// <param name="property">The descriptor for the property</param>
		/// <param name="propertyType">The name of the type</param>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private static string CreateContentClassPropertyGetCode(ContentObjectPropertyDescriptor property, string propertyType, int indent)
		{
			if (!(property.Type is ObjectRefCollectionPropertyType))
				return string.Empty;

			// Removing the brackets turns "Scripting.ILamp[]" into "Scripting.ILamp" for the
			// element type.
			string elementTypeName = propertyType.Replace("[", "");
			elementTypeName = elementTypeName.Replace("]", "");
			string propertyName = "_property" + ScriptName(property.Identifier);
			var sb = new StringBuilder();
			sb.Append($"{IndentString(indent)}get\n");
			sb.Append($"{IndentString(indent)}{{\n");
			// A null value returns null instead of an empty array, so scripts have to check both.
			sb.Append($"{IndentString(indent + 1)}if ({propertyName}.Value == null)\n");
			sb.Append($"{IndentString(indent + 1)}    return null;\n");
			sb.Append($"{IndentString(indent + 1)}\n");
			sb.Append($"{IndentString(indent + 1)}IList<RuntimeContentObject> referencedObjects = (IList<RuntimeContentObject>){propertyName}.Value;\n");
			sb.Append($"{IndentString(indent + 1)}if (referencedObjects == null)\n");
			sb.Append($"{IndentString(indent + 1)}    return null;\n");
			sb.Append($"{IndentString(indent + 1)}\n");
			// Elements whose class is not a known base class, or whose accessor type cannot be
			// resolved, stay null in the array.
			sb.Append($"{IndentString(indent + 1)}{propertyType} values = new {elementTypeName}[referencedObjects.Count];\n");
			sb.Append($"{IndentString(indent + 1)}for (int i1 = 0; i1 < referencedObjects.Count; i1++)\n");
			sb.Append($"{IndentString(indent + 1)}{{\n");
			sb.Append($"{IndentString(indent + 2)}RuntimeContentObject referencedObj = referencedObjects[i1];\n");
			sb.Append($"{IndentString(indent + 2)}if (Scripting.ScriptClassesInfo.BaseClasses.Contains(Torverex.Base.Utils.IdentifierCreator.CreateIdentifierFromPrettyString(referencedObj.Type.ContentClass.Identifier)))\n");
			sb.Append($"{IndentString(indent + 2)}{{\n");
			sb.Append($"{IndentString(indent + 3)}string typeString = \"Scripting.\" + Torverex.Base.Utils.IdentifierCreator.CreateIdentifierFromPrettyString(referencedObj.Type.Identifier);\n");
			sb.Append($"{IndentString(indent + 3)}Type myAccessorType = Type.GetType(typeString, false);\n");
			sb.Append($"{IndentString(indent + 3)}if (myAccessorType != null)\n");
			sb.Append($"{IndentString(indent + 3)}    values[i1] = Activator.CreateInstance(myAccessorType, referencedObj) as {elementTypeName};\n");
			sb.Append($"{IndentString(indent + 2)}}}\n");
			sb.Append($"{IndentString(indent + 1)}}}\n");
			sb.Append($"{IndentString(indent + 1)}return values;\n");
			sb.Append($"{IndentString(indent)}}}\n");
			return sb.ToString();
		}
		/// <summary>
		/// Creates the 'set' code for a collection property type.
		/// </summary>
		/// <param name="property">The descriptor for the property</param>
		/// <param name="propertyType">The name of the type</param>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private static string CreateContentClassPropertySetCode(ContentObjectPropertyDescriptor property, string propertyType, int indent)
		{
			// Read-only collections get no setter, so the property has only a getter.
			if (propertyType is null || (property.Access & ContentObjectPropertyAccess.RuntimeReadWrite) != ContentObjectPropertyAccess.RuntimeReadWrite)
				return string.Empty;

			if (!(property.Type is ObjectRefCollectionPropertyType))
				return string.Empty;

			var propertyName = "_property" + ScriptName(property.Identifier);
			var sb = new StringBuilder();
			sb.Append($"{IndentString(indent)}set\n");
			sb.Append($"{IndentString(indent)}{{\n");
			sb.Append($"{IndentString(indent + 1)}if (value == null)\n");
			sb.Append($"{IndentString(indent + 1)}{{\n");
			sb.Append($"{IndentString(indent + 2)}{propertyName}.Value = null;\n");
			sb.Append($"{IndentString(indent + 1)}}}\n");
			sb.Append($"{IndentString(indent + 1)}else\n");
			sb.Append($"{IndentString(indent + 1)}{{\n");
			sb.Append($"{IndentString(indent + 2)}Torverex.Content.Model.RuntimeContentObject[] target = new Torverex.Content.Model.RuntimeContentObject[value.Length];\n");
			sb.Append($"{IndentString(indent + 2)}for (int i = 0; i < target.Length; i++)\n");
			sb.Append($"{IndentString(indent + 2)}{{\n");
			// Every non-null element must implement Scripting.IRuntimeContentObject; anything else
			// gives a null from the cast and a NullReferenceException.
			sb.Append($"{IndentString(indent + 3)}target[i] = value[i] != null ? (value[i] as Scripting.IRuntimeContentObject).GetRuntimeContentObject() : null;\n");
			sb.Append($"{IndentString(indent + 2)}}}\n");
			sb.Append($"{IndentString(indent + 2)}{propertyName}.Value = target;\n");
			sb.Append($"{IndentString(indent + 2)}\n");
			sb.Append($"{IndentString(indent + 1)}}}\n");
			sb.Append($"{IndentString(indent)}}}\n");
			return sb.ToString();
		}
		/// <summary>
		/// Creates the class methods code for the scriptable methods of a content class.
		/// </summary>
		/// <param name="contentClass">The content class</param>
		/// <param name="indent">Current indent level</param>
		/// <returns>The code</returns>
		private string CreateContentClassMethodsCode(ContentClass contentClass, int indent)
		{
			var sb = new StringBuilder();
			sb.Append($"{IndentString(indent)}public Torverex.Content.Model.RuntimeContentObject GetRuntimeContentObject()\n");
			sb.Append($"{IndentString(indent)}{{\n");
			sb.Append($"{IndentString(indent)}   return _runtimeContentObject;\n");
			sb.Append($"{IndentString(indent)}}}\n\n");
			foreach (ContentObjectMethodDescriptor methodDesc in contentClass.InheritedMethods)
				if (!IsHiddenByProperty(contentClass, methodDesc))
					sb.Append(CreateInterfaceOrClassMethodCode(methodDesc, false, indent));
			return sb.ToString();
		}
		private static bool IsHiddenByProperty(ContentClass contentClass, ContentObjectMethodDescriptor method)
		{
			return contentClass.InheritedProperties.Any(p => p.IsRuntimeProperty && MakeFirstCharUpperCase(ScriptName(p.Identifier)) == method.Name);
		}
		private string CreateInterfaceOrClassMethodCode(ContentObjectMethodDescriptor method, bool asInterface, int indent)
		{
			var sb = new StringBuilder(CreateSummaryComment(method.Description, indent));
			sb.Append(CreateInterfaceOrClassMethodComment(method, indent));
			// Interface members carry no access modifier; class members are public so they can
			// implement them.
			sb.Append($"{IndentString(indent)}{(asInterface ? "" : "public ")}{(method.ReturnType == null ? "void " : GetPropertyTypeName(method.ReturnType) + " ")}{method.Name}");
			string parameterList = string.Empty;
			string argumentList = string.Empty;
			string end = string.Empty;
			string inComing = string.Empty;
			string outGoing = string.Empty;
			int argIndex = 0;
			foreach (ContentObjectMethodArgument arg in method.Arguments)
			{
				var modifier = string.Empty;
				var refName = MakeFirstCharLowerCase(arg.Name);
				//If type is a primitive type (uint, byte, short, etc.),
				//initialize pass-by-reference variables the way C# expects.
				//This does not apply to enums.
				bool isPrimitiveType = false;
				// Out parameters of primitive type start at 0 and the rest at null; a
				// non-primitive value type such as an enum or struct would not accept null here.
				Type type = arg.Type.RuntimeValueType;
				if (type != null)
					isPrimitiveType = type.IsPrimitive;
				//Append a comma?
				if (argumentList.Length > 0)
					argumentList += ", ";
				if (parameterList.Length > 0)
					parameterList += ", ";
				if (outGoing.Length > 0)
					outGoing += ", ";
				switch (arg.Direction)
				{
					case ContentObjectMethodArgumentDirection.Out:
						modifier = "out ";
						//Declare variable and initialize to default value.
						end += IndentString(indent + 1) + refName + " = " + (isPrimitiveType ? "0" : "null") + ";\n";
						//Copy data from invoke function back to parameter variable
						inComing += IndentString(indent + 1) + refName + " = (" + arg.Type.RuntimeValueType.Name + ")args[" + Convert.ToString(argIndex) + "];\n";
						// An out argument goes to Invoke as null, and its value is read back from
						// the same args slot after the call.
						argumentList += "null";
						break;
					case ContentObjectMethodArgumentDirection.InOut:
						modifier = "ref ";
						//Copy data from invoke function back to parameter variable
						inComing += IndentString(indent + 1) + refName + " = (" + arg.Type.RuntimeValueType.Name + ")args[" + Convert.ToString(argIndex) + "];\n";
						argumentList += refName;
						break;
					default:
						argumentList += refName;
						break;
				}
				// Object-reference arguments are unwrapped to their RuntimeContentObject before
				// the call; other values pass as they are.
				outGoing += refName + (arg.Type is ObjectRefPropertyType ? ".GetRuntimeContentObject()" : "");
				// Object-reference parameter types become Scripting interfaces such as
				// "Scripting.ILamp", so any accessor for that class can be passed in.
				parameterList += modifier + PreferNamespaceTypeName(GetContentObjectProertyTypeString(arg.Type), asInterface: true) + " " + refName;
				argIndex++;
			}
			sb.AppendFormat("({0}){1}\n", parameterList.Trim(), (asInterface ? ";" : ""));
			if (!asInterface)
			{
				var head = string.Empty;
				if (method.ReturnType != null)
					head = GetPropertyTypeName(method.ReturnType) + " retval = (" + GetPropertyTypeName(method.ReturnType) + ")";
				sb.Append(IndentString(indent) + "{\n");
				// Out variables have to be assigned before the args array reads them, so those
				// assignments come first.
				sb.Append(end);
				sb.Append(IndentString(indent + 1) + "object[] args = new object[]{" + outGoing + "};\n");
				// The return value is cast straight to the declared type, so a null result for a
				// value type throws at run time.
				sb.Append(IndentString(indent + 1) + head + " _method" + method.Name + ".Invoke(args);\n");
				sb.Append(inComing);
				if (head.Length > 0)
					sb.Append(IndentString(indent + 1) + "return retval;\n");
				sb.Append(IndentString(indent) + "}\n");
			}
			return sb.ToString();
		}
		private static string GetContentObjectProertyTypeString(ContentObjectPropertyType propertyType)
		{
			if (propertyType is null)
				return string.Empty;

			var objRefPropertyType = propertyType as ObjectRefPropertyType;
			if (objRefPropertyType is null)
				return propertyType.RuntimeValueType.FullName;
			return ScriptName(objRefPropertyType.ContentClass.Identifier);
		}
		/// <summary>
		/// Gives the name under which a content class or type identifier appears in the generated
		/// code ("TORVEREX.RenderEffect" gives "TORVEREXRenderEffect"). The root class of all
		/// content classes stands for every runtime content object: Scripting.IRuntimeContentObject.
		/// </summary>
		private static string ScriptName(string identifier)
		{
			if (identifier == BaseContentClass.Instance.Identifier)
				return nameof(RuntimeContentObject);
			return IdentifierCreator.CreateIdentifierFromPrettyString(identifier);
		}
		private static string IndentString(int indent)
		{
			return new string(' ', indent * 4);
		}
		private static string MakeFirstCharLowerCase(string text)
		{
			// An empty string throws in Substring; names are expected to have at least one
			// character.
			if (text.Length == 1)
				return text.ToLower();
			return text.Substring(0, 1).ToLower() + text.Substring(1, text.Length - 1);
		}
		private static string MakeFirstCharUpperCase(string text)
		{
			if (text.Length == 1)
				return text.ToUpper();
			return text.Substring(0, 1).ToUpper() + text.Substring(1, text.Length - 1);
		}
		/// <summary>
		/// Creates source code for an xml comment with the tag name as specified and the specified comment string.
		/// </summary>
		/// <param name="tagType">The name of the xml tag</param>
		/// <param name="comment">The comment string</param>
		/// <param name="indent">The indent level</param>
		/// <param name="name">Optional name attribute</param>
		/// <returns>The source code</returns>
		private static string CreateComment(string tagType, string comment, int indent, string name = "")
		{
			// A null or empty tag, or a null comment, produces no doc comment at all.
			if ((tagType is null) || (comment is null) || (tagType.Length == 0))
				return "";

			//Create tag source code
			string[] commentLines = comment.Split('\n');
			string codeLines = string.Empty;
			// Split always returns at least one element, so this check never returns.
			if (!commentLines.Any())
				return codeLines;

			// Every line of a multi-line description gets its own "///" prefix, so the doc comment
			// stays valid in the generated source.
			codeLines += $"{IndentString(indent)}/// <{tagType}{(name.Any() ? " name=\"" + name + "\"" : "")}>\n";
			foreach (var s in commentLines)
				codeLines += $"{IndentString(indent)}/// {s}\n";
			codeLines += $"{IndentString(indent)}/// </{tagType}>\n";
			return codeLines;
		}
		/// <summary>
		/// Creates source code for a <code>summary</code> tag with the specified comments
		/// </summary>
		/// <param name="comment">The comment string</param>
		/// <param name="indent">The indent level</param>
		/// <returns>The source code</returns>
		private static string CreateSummaryComment(string comment, int indent)
		{
			return CreateComment("summary", comment, indent);
		}
		/// <summary>
		/// Creates source code for a <code>param</code> tag with the specified comments
		/// </summary>
		/// <param name="paramName">The name of the parameter</param>
		/// <param name="comment">The comment string</param>
		/// <param name="indent">The indent level</param>
		/// <returns>The source code</returns>
		private static string CreateParamComment(string paramName, string comment, int indent)
		{
			return CreateComment("param", comment, indent, paramName);
		}
		/// <summary>
		/// Creates source code for a <code>returns</code> tag with the specified comments
		/// </summary>
		/// <param name="comment">The comment string</param>
		/// <param name="indent">The indent level</param>
		/// <returns>The source code</returns>
		private static string CreateReturnsComment(string comment, int indent)
		{
			return CreateComment("returns", comment, indent);
		}
		/// <summary>
		/// Creates source code for all xml doc comment tags for the specified method
		/// </summary>
		/// <param name="method">The scriptable method</param>
		/// <param name="indent">The indent level</param>
		/// <returns>The source code</returns>
		private static string CreateInterfaceOrClassMethodComment(ContentObjectMethodDescriptor method, int indent)
		{
			var methodComment = string.Empty;
			foreach (ContentObjectMethodArgument arg in method.Arguments)
			{
				var refName = MakeFirstCharLowerCase(arg.Name);
				methodComment += CreateParamComment(refName, arg.Description, indent);
			}
			if (method.ReturnType is not null)
				methodComment += CreateReturnsComment(method.ReturnType.Name, indent);
			return methodComment;
		}
		/// <summary>
		/// Returns a modified type name that uses a namespace name rather than a full name in case the type is a local script type.
		/// </summary>
		/// <param name="typename">The type name</param>
		/// <param name="asInterface">Is it an interface name?</param>
		/// <returns>The name</returns>
		private string PreferNamespaceTypeName(string typename, bool asInterface)
		{
			if (typename is null)
				return string.Empty;

			//Strip typename from full name
			string commonTypeName;
			int lastDotPos = typename.LastIndexOf('.');
			if (lastDotPos >= 0)
			{
				// For "Torverex.Content.Model.Lamp" the text after the last dot is "Lamp" and the
				// prefix kept is "Torverex.Content.Model.".
				commonTypeName = typename.Remove(0, lastDotPos + 1);
				typename = typename.Substring(0, lastDotPos + 1);
			}
			else
			{
				commonTypeName = typename;
				typename = string.Empty;
			}
			//Is it a script base type name?
			if (_baseClasses.ContainsKey(commonTypeName))
			{
				typename = "Scripting.";
				commonTypeName = (asInterface ? "I" : "") + commonTypeName;
			}
			//Is it a script common interface type name?
			else if (_baseInterfaces.ContainsKey(commonTypeName))
				typename = "Scripting.";

			return typename + commonTypeName;
		}
	}
}
