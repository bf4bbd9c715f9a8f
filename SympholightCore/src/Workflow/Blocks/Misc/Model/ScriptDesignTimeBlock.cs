/*
 * A design-time workflow block that binds to one public static function of a class in the compiled
 * scripts assembly, and rebuilds its parameter ports and properties from that function's signature
 * through reflection. The constructor fills the class list and subscribes to assembly reloads. It
 * then resolves the class from the persisted value or from the target id. A class change runs
 * UpdateClassProperty, which collects the class's uniquely named functions and passes on to
 * UpdateFunctionProperty. That method either picks a default function or refreshes the display
 * name and calls EnsureParameterPortsAndProperties, which maps parameter types to descriptors and
 * merges them with the previous ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SympholightCore.Scripting.Model;
using SympholightCore.Workflow.Model;
using SympholightCore.Workflow.Model.DataTypes;
using SympholightCore.Workflow.Model.Descriptors;

namespace SympholightCore.Workflow.Blocks.Misc.Model
{
	/// <summary>
	/// Implements a <see cref="ScriptBlock"/> on the design time side of the workflow model.
	/// </summary>
	internal sealed class ScriptDesignTimeBlock : EventTriggeredDesignTimeBlock
	{
		#region Fields

		/// <summary>
		/// Supplies the executable class list, the scripts assembly and the reload event; the
		/// subscription made in the constructor is released in OnDestroy.
		/// </summary>
		private readonly ScriptModel _scriptModel;
		/// <summary>
		/// Parallel with _parameterDataPortDescriptors, so index i of both lists describes the same
		/// parameter entry; null marks an entry that has only a port or only a property.
		/// </summary>
		private readonly List<BlockPropertyDescriptor> _parameterBlockPropertyDescriptors = new List<BlockPropertyDescriptor>();
		/// <summary>
		/// Port half of the parallel descriptor lists; both lists keep the last applied signature
		/// so the next rebuild can reuse matching descriptors.
		/// </summary>
		private readonly List<DataPortDescriptor> _parameterDataPortDescriptors = new List<DataPortDescriptor>();
		/// <summary>
		/// Last class name applied, stored even when invalid, so UpdateClassProperty can tell a
		/// re-validation of the same name from a new selection.
		/// </summary>
		private string _currentClassName;
		/// <summary>
		/// Last function name applied; compared with the incoming name in UpdateFunctionProperty
		/// and used when building the parameter ports.
		/// </summary>
		private string _currentFunctionName;
		/// <summary>
		/// Executable class names from the script model; replaced on every assembly change.
		/// </summary>
		private IReadOnlyCollection<string> _availableClasses;
		/// <summary>
		/// Uniquely named public static functions of the current class; it starts empty, so no
		/// function name counts as valid before a class is resolved.
		/// </summary>
		private IReadOnlyCollection<string> _availableFunctions = new List<string>();

		#endregion

		#region Construction

		/// <summary>
		/// Instantiates the <see cref="ScriptDesignTimeBlock"/> of type <see cref="ScriptBlock"/>.
		/// </summary>
		public ScriptDesignTimeBlock(
			IDesignTimeWorkflowModel owner,
			string targetId,
			double posX,
			double posY,
			Guid tabView,
			Guid blockId,
			ScriptModel scriptModel,
			WorkflowScheduleModes scheduleMode,
			Guid scheduleInstance)
			: base(owner, ScriptBlock.Type, posX, posY, tabView, blockId, scheduleMode, scheduleInstance, "Run Script")
		{
			// Stored first, because the class list lookup and every Update call below read the
			// script model.
			_scriptModel = scriptModel;
			SetPropertyValue(EventTriggeredBlock.IsEventBased, true);

			// Init available values for class, function selection
			_availableClasses = _scriptModel.GetExecutableScriptClasses();
			if (GetProperty(ScriptBlock.PropertyClass) is StringDesignTimeBlockProperty classProperty)
			{
				// A copy is handed to the property, so later replacement of _availableClasses does
				// not alter the list it holds.
				classProperty.SetAvailableValues(new List<string>(_availableClasses));
			}

			if (GetProperty(ScriptBlock.PropertyFunction) is StringDesignTimeBlockProperty functionProperty)
			{
				// The function list stays empty until a valid class has been resolved.
				functionProperty.SetAvailableValues(new List<string>());
			}

			// Check for newly loaded scripts
			_scriptModel.ShowScriptsAssemblyChanged += HandleShowScriptsAssemblyChanged;

			// Initialize class and function properties, update ports and properties
			string persistedClassName = GetPropertyValue(ScriptBlock.PropertyClass);
			// The persisted function is taken over first, so the class update keeps it when valid.
			_currentFunctionName = GetPropertyValue(ScriptBlock.PropertyFunction);
			// With no persisted class, the class is derived from the target id, which may be a
			// script GUID or an executable class name; null results when it is neither.
			if (string.IsNullOrEmpty(persistedClassName))
			{
				SetPropertyValue(ScriptBlock.PropertyClass, GetClassNameByTargetId(targetId));
			}
			else
			{
				// A persisted class is validated against the current assembly, and its function
				// list is computed.
				UpdateClassProperty(persistedClassName);
			}
			// Final pass with auto-selection on: a missing or invalid function is replaced by
			// "Run" or by the first available function, and otherwise the display name and
			// parameter ports are refreshed.
			UpdateFunctionProperty(GetPropertyValue(ScriptBlock.PropertyFunction), true);
		}

		/// <summary>
		/// Detaches from the reload event so the script model no longer calls back into a destroyed
		/// block.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			_scriptModel.ShowScriptsAssemblyChanged -= HandleShowScriptsAssemblyChanged;
		}

		#endregion

		#region Workflow Model

		/// <summary>
		/// Routes property changes by descriptor identifier; a null value becomes an empty string,
		/// so the Update methods see an unset name.
		/// </summary>
		protected override void OnPropertyChanged(IDesignTimeBlockProperty property)
		{
			base.OnPropertyChanged(property);

			if (property.Descriptor.Identifier == ScriptBlock.PropertyClass.Identifier)
			{
				UpdateClassProperty(property.Value == null ? string.Empty : (string)property.Value);
			}
			else if (property.Descriptor.Identifier == ScriptBlock.PropertyFunction.Identifier)
			{
				// A user-picked function is applied with auto-selection off, so an invalid choice
				// is reported instead of being silently replaced.
				UpdateFunctionProperty(property.Value == null ? string.Empty : (string)property.Value, false);
			}
			else if (property.Descriptor.Identifier == TargetBasedBlock.TargetId.Identifier)
			{
				// A changed target supplies the class name through the Name of its value pair.
				UpdateClassProperty(property.Value == null ? string.Empty : ((Torverex.Base.Data.ValueDescriptionPair)property.Value).Name);
			}
		}

		/// <summary>
		/// Resolves a class name from a target id. A parsable GUID naming a known script gives that
		/// script's first executable class, or null if it has none. Otherwise the id is accepted as
		/// a class name only if some script exposes it, e.g. "Lights" gives "Lights" when a script
		/// defines that executable class.
		/// </summary>
		private string GetClassNameByTargetId(string targetId)
		{
			// Check, if delivered a runnable scripts ID
			Script script = null;
			if (Guid.TryParse(targetId, out var scriptId))
			{
				script = _scriptModel.GetScriptById(scriptId);
			}

			if (script != null)
			{
				// A runnable scripts ID was delivered, take first executable class from it.
				return script.ExecutableClassNames.FirstOrDefault();
			}

			// Check, if a runnable scripts class name was delivered
			script = _scriptModel.GetScriptByExecutableClassName(targetId);
			if (script == null)
			{
				// Neither the runnable scripts ID, nor its class name was delivered, nothing to initialize.
				return null;
			}

			// A runnable scripts class name was delivered, take it as the new class name.
			return targetId;
		}

		/// <summary>
		/// Applies a class name: it validates the name, recomputes the selectable functions and
		/// then re-applies the current function against the new list.
		/// </summary>
		private void UpdateClassProperty(string newClassName)
		{
			// Valid only when the name is not blank and is one of the executable classes currently
			// known.
			var isValidNewClassName = !string.IsNullOrWhiteSpace(newClassName) && _availableClasses.Contains(newClassName);

			var previousClassName = _currentClassName;
			_currentClassName = newClassName;

			// No error is reported while a new show is loading or when the class is cleared to
			// blank; the message differs between a re-check of the same name, e.g. after a reload,
			// and a newly chosen name.
			if (!isValidNewClassName && !Owner.NewShowIsLoading && !string.IsNullOrWhiteSpace(_currentClassName))
			{
				_notifier.Error(previousClassName == _currentClassName
					? $"Workflow Script block '{DisplayName}' has stopped working, since the previous script class '{previousClassName}' is no longer available or valid.\n" +
						$"Please ensure, that a public static class {previousClassName} with at least one public static function exists in one of the scripts " +
						"or select a different Class and a Function to be invoked from this block."
					: $"Workflow Script block '{DisplayName}' has stopped working, because the selected script class '{_currentClassName}' is not valid.\n" +
						$"Please ensure, that a public static class {_currentClassName} with at least one public static function exists in one of the scripts " +
						"or select a different Class and a Function to be invoked from this block.");
			}

			// Init available functions
			_availableFunctions = new List<string>();
			// Each path below leaves _availableFunctions empty and the function list empty, except
			// a valid class that resolves to a public type.
			if (GetProperty(ScriptBlock.PropertyFunction) is StringDesignTimeBlockProperty functionProperty)
			{
				if (isValidNewClassName)
				{
					var type = _scriptModel.ShowScriptsAssembly.GetType(_currentClassName);
					if (type != null && type.IsPublic)
					{
						// Overloaded names are excluded. For methods A, B, A: A and B are added,
						// the second A fails Add, so A moves to the overloaded set and is removed,
						// leaving {B}; any further A only hits the Contains check.
						var availableFunctions = new HashSet<string>();
						var overloadedFunctions = new HashSet<string>();
						foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
						{
							if (overloadedFunctions.Contains(method.Name) || !availableFunctions.Add(method.Name))
							{
								//add new function names to overloaded, remove previous occurrences from available ones
								overloadedFunctions.Add(method.Name);
								availableFunctions.Remove(method.Name);
							}
						}

						// The overload notice appears only when switching from one named class to
						// a different one, not on a reload of the same class or on the first
						// selection.
						if (overloadedFunctions.Count > 0 && !string.IsNullOrWhiteSpace(previousClassName) && previousClassName != _currentClassName)
						{
							//notify about missing overloads
							_notifier.Info($"Not all functions of script class '{_currentClassName}' are available for Workflow Script blocks, since they don't have unique names. " +
								$"Overloading functions is not supported for scripting.");
						}

						// The set itself becomes the lookup list, so the later First() follows the
						// set's enumeration order, not declaration order.
						_availableFunctions = availableFunctions;
						functionProperty.SetAvailableValues(new List<string>(availableFunctions));
					}
					else
					{
						functionProperty.SetAvailableValues(new List<string>());
					}
				}
				else
				{
					functionProperty.SetAvailableValues(new List<string>());
				}
			}

			// Auto-selection applies only when a non-blank class has actually changed; otherwise
			// the current function is simply re-checked against the new list.
			UpdateFunctionProperty(_currentFunctionName, !string.IsNullOrWhiteSpace(_currentClassName) && previousClassName != _currentClassName);
		}

		/// <summary>
		/// Applies a function name. It reports an invalid explicit choice, or substitutes a default
		/// when selectFirstFunctionIfNeeded is set; otherwise it updates the display name and
		/// rebuilds the parameter ports and properties.
		/// </summary>
		private void UpdateFunctionProperty(string newFunctionName, bool selectFirstFunctionIfNeeded)
		{
			// A name is valid only if it is non-blank and belongs to the unique function names of
			// the current class.
			var isValidNewFunctionName = !string.IsNullOrWhiteSpace(newFunctionName) && _availableFunctions.Contains(newFunctionName);

			var previousFunctionName = _currentFunctionName;
			_currentFunctionName = newFunctionName;

			// Errors are reported only for explicit choices: never in auto-select mode, never
			// while a show loads, and never for a blank name.
			if (!isValidNewFunctionName && !selectFirstFunctionIfNeeded && !Owner.NewShowIsLoading && !string.IsNullOrWhiteSpace(_currentFunctionName))
			{
				_notifier.Error((previousFunctionName == _currentFunctionName)
					? $"Workflow Script block '{DisplayName}' has stopped working, since the previous script function '{previousFunctionName}' is no longer available or valid.\n" +
						$"Please ensure, that the public static class {_currentClassName} contains a unique public static function '{previousFunctionName}' " +
						"or select a different Function to be invoked from this block."
					: $"Workflow Script block '{DisplayName}' has stopped working, because the selected script function '{_currentFunctionName}' is not valid.\n" +
						$"Please ensure, that a public static class {_currentClassName} contains a unique public static function '{_currentFunctionName}' " +
						"or select a different Function to be invoked from this block.");
			}

			// Only when an invalid name meets auto-select mode and at least one function exists;
			// this branch sets the property value and does not rebuild the ports itself.
			if (!isValidNewFunctionName && selectFirstFunctionIfNeeded && _availableFunctions.Count > 0)
			{
				//select "Run" function by default, otherwise take the first one
				SetPropertyValue(ScriptBlock.PropertyFunction, _availableFunctions.Contains("Run") ? "Run" : _availableFunctions.First());
			}
			else
			{
				//update block target display name to relevant class.function
				TargetDisplayName = string.IsNullOrWhiteSpace(_currentClassName)
					? "<no target script set>"
					: string.IsNullOrWhiteSpace(_currentFunctionName)
						? $"<no script function for '{_currentClassName}' set>"
						: $"{_currentClassName}.{_currentFunctionName}()";

				// Runs on every non-substituting pass, so the ports always follow the function
				// just applied, even when it is invalid or blank.
				EnsureParameterPortsAndProperties();
			}
		}

		/// <summary>
		/// Reacts to a reloaded scripts assembly by refreshing the class list, and re-validates the
		/// class only when the event arguments are exactly EventArgs.Empty.
		/// </summary>
		private void HandleShowScriptsAssemblyChanged(object sender, EventArgs e)
		{
			_availableClasses = _scriptModel.GetExecutableScriptClasses();

			//update available class value list
			if (GetProperty(ScriptBlock.PropertyClass) is StringDesignTimeBlockProperty classProperty)
			{
				// The class dropdown is refreshed for every event, whatever its arguments.
				classProperty.SetAvailableValues(new List<string>(_availableClasses));
			}

			//update available functions, if this method notifies about only script changes
			if (e == EventArgs.Empty)
			{
				// Re-applying the same class name re-reads its functions from the new assembly and
				// re-checks the selected function.
				UpdateClassProperty(_currentClassName);
			}
		}

		/// <summary>
		/// Two phases: reflection builds fresh, index-aligned descriptor lists for the current
		/// function, then these are merged with the existing ports, properties and inputs, reusing
		/// matching ones.
		/// </summary>
		private void EnsureParameterPortsAndProperties()
		{
			var revisedParameterBlockPropertyDescriptors = new List<BlockPropertyDescriptor>();
			var revisedParameterDataPortDescriptors = new List<DataPortDescriptor>();

			// get block property and data port descriptors for the parameters
			try
			{
				// Class name, function name and a loaded assembly are all needed; without any of
				// them the lists stay empty and only the run event port remains.
				if (!string.IsNullOrWhiteSpace(_currentClassName) &&
					!string.IsNullOrWhiteSpace(_currentFunctionName) &&
					_scriptModel.ShowScriptsAssembly != null)
				{
					var type = _scriptModel.ShowScriptsAssembly.GetType(_currentClassName);
					if (type != null && type.IsPublic)
					{
						MethodInfo method = null;
						var isAmbiguousMatchException = false;
						try
						{
							// GetMethod throws AmbiguousMatchException when several public static
							// methods share the name; that is recorded and reported below.
							method = type.GetMethod(_currentFunctionName, BindingFlags.Public | BindingFlags.Static);
						}
						catch (AmbiguousMatchException)
						{
							//not supported
							method = null;
							isAmbiguousMatchException = true;
						}

						if (method != null)
						{
							foreach (var parameter in method.GetParameters())
							{
								PortDirection portDirection;
								var sourceType = parameter.ParameterType;
								// Direction mapping: [In][Out] gives In|Out, [In] alone gives In,
								// out (IsOut without IsIn) gives Out, a plain ref gives In|Out,
								// and anything else gives In.
								if (parameter.IsIn && parameter.IsOut)
								{
									portDirection = PortDirection.In | PortDirection.Out;
								}
								else if (parameter.IsIn && !parameter.IsOut)
								{
									portDirection = PortDirection.In;
								}
								else if (!parameter.IsIn && parameter.IsOut)
								{
									portDirection = PortDirection.Out;
									// For out and ref parameters ParameterType is the by-reference
									// type (e.g. Int32&), so the element type is used for the
									// descriptor lookup.
									sourceType = sourceType.GetElementType();
								}
								else if (parameter.ParameterType.IsByRef)
								{
									portDirection = PortDirection.In | PortDirection.Out;
									sourceType = sourceType.GetElementType();
								}
								else
								{
									portDirection = PortDirection.In;
								}

								// The first unsupported parameter clears both lists and stops the
								// loop, so no partial parameter set is built.
								if (!CreateInterchangeableDescriptors(revisedParameterBlockPropertyDescriptors,
									revisedParameterDataPortDescriptors, sourceType, parameter.Name, parameter.HasDefaultValue,
									parameter.HasDefaultValue ? parameter.RawDefaultValue : null, portDirection))
								{
									_notifier.Error($"Parameter {parameter.Name} of script {_currentClassName} at workflow block '{DisplayName}' is not supported in the workflow designer.");

									revisedParameterBlockPropertyDescriptors.Clear();
									revisedParameterDataPortDescriptors.Clear();
									break;
								}
							}

							//add return value port descriptor, if the method has a return type
							var returnType = method.ReturnType;
							// A return value gets an extra Out port with a null property entry,
							// keeping the two lists aligned.
							if (returnType != typeof(void))
							{
								var returnValuePortDescriptor = CreateWorkflowPortDescriptor("ReturnValue",
									"Return Value", returnType, PortDirection.Out, AllowedPortModes.Active, "Return Value");

								if (returnValuePortDescriptor == null)
								{
									_notifier.Error($"Return type of script {_currentClassName} at workflow block '{DisplayName}' is not supported in the workflow designer.");

									revisedParameterBlockPropertyDescriptors.Clear();
									revisedParameterDataPortDescriptors.Clear();
								}

								revisedParameterBlockPropertyDescriptors.Add(null); //no block property descriptor
								revisedParameterDataPortDescriptors.Add(returnValuePortDescriptor);
							}
						}
						else if (isAmbiguousMatchException)
						{
							//notify AmbiguousMatchException
							_notifier.Error($"Unable to bind script {_currentClassName} to workflow block '{DisplayName}': " +
								$"It has more than one public static '{_currentFunctionName}' method. Overloading functions is not allowed for scripting.");
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any reflection failure is reported together with its exception; the merge below
				// still runs with whatever the lists hold.
				_notifier.Error($"Unable to bind script {_currentClassName} to workflow block '{DisplayName}': {ex.Message}", ex);
			}

			// merge block properties, interchangeable inputs and ports with the current ones where possible
			var revisedProperties = new List<IDesignTimeBlockProperty>(Properties);
			var revisedInterchangeableInputs = new List<IDesignTimeInterchangeableInput>();
			var revisedPorts = new List<IDesignTimePort>();

			//always add the run event port
			var runEventPort = GetPort(EventTriggeredBlock.RunEvent);
			// The run event port is kept first in the port list whatever the function signature.
			if (runEventPort != null)
			{
				revisedPorts.Add(runEventPort);
			}

			// The merge requires aligned lists; each pair is handed to EnsurePortAndProperty,
			// which records the reused or new descriptors.
			if (revisedParameterDataPortDescriptors.Count == revisedParameterBlockPropertyDescriptors.Count)
			{
				var newParameterBlockPropertyDescriptors = new List<BlockPropertyDescriptor>();
				var newParameterDataPortDescriptors = new List<DataPortDescriptor>();

				for (var i = 0; i < revisedParameterBlockPropertyDescriptors.Count; i++)
				{
					EnsurePortAndProperty(revisedParameterBlockPropertyDescriptors[i], revisedParameterDataPortDescriptors[i],
						newParameterBlockPropertyDescriptors, newParameterDataPortDescriptors, revisedProperties, revisedPorts, revisedInterchangeableInputs);
				}

				// The merged descriptors become the "previous" ones that the next rebuild compares
				// against.
				_parameterBlockPropertyDescriptors.Clear();
				_parameterBlockPropertyDescriptors.AddRange(newParameterBlockPropertyDescriptors);

				_parameterDataPortDescriptors.Clear();
				_parameterDataPortDescriptors.AddRange(newParameterDataPortDescriptors);
			}

			// Inputs, ports and properties are applied together after the merge, replacing the
			// block's current sets.
			SetInterchangeableInputs(revisedInterchangeableInputs);
			SetPorts(revisedPorts);
			SetProperties(revisedProperties);
		}

		/// <summary>
		/// Appends aligned property/port descriptor entries for one parameter by direction. It
		/// returns false only when nothing for that parameter is supported or the direction has no
		/// case.
		/// </summary>
		private static bool CreateInterchangeableDescriptors(List<BlockPropertyDescriptor> propertyDescriptors,
			List<DataPortDescriptor> portDescriptors, Type sourceType, string sourceName, bool hasDefaultValue, object defaultValue,
			PortDirection direction)
		{
			switch (direction)
			{
				// One pair; either half may be null, e.g. an object parameter has a port but no
				// property, so false results only when both are null.
				case PortDirection.In:
					{
						var propertyDescriptor = CreateWorkflowBlockPropertyDescriptor(sourceName, sourceName, sourceType, hasDefaultValue, defaultValue, string.Empty, "Parameter " + sourceName);
						var portDescriptor = CreateWorkflowPortDescriptor(sourceName, sourceName, sourceType, PortDirection.In, AllowedPortModes.Both, "Parameter " + sourceName);
						if ((propertyDescriptor == null) && (portDescriptor == null))
							return false;

						propertyDescriptors.Add(propertyDescriptor);
						portDescriptors.Add(portDescriptor);
						return true;
					}
				// Output-only port whose identifier carries an "Out" suffix, so it cannot clash
				// with an input port of the same parameter.
				case PortDirection.Out:
					{
						var portDescriptor = CreateWorkflowPortDescriptor(sourceName + "Out", sourceName, sourceType, PortDirection.Out, AllowedPortModes.Active, "Parameter " + sourceName);
						if (portDescriptor == null)
							return false;

						propertyDescriptors.Add(null);
						portDescriptors.Add(portDescriptor);
						return true;
					}

				// Two entries: property plus input port under the parameter name, then a null
				// property plus output port "nameOut"; e.g. ref int level gives "level" and
				// "levelOut".
				case PortDirection.In | PortDirection.Out:
					{
						var propertyDescriptor = CreateWorkflowBlockPropertyDescriptor(sourceName, sourceName + " In", sourceType, hasDefaultValue, defaultValue, string.Empty, "In Parameter " + sourceName);
						var inPortDescriptor = CreateWorkflowPortDescriptor(sourceName, sourceName + " In", sourceType, PortDirection.In, AllowedPortModes.Both, "In Parameter " + sourceName);
						var outPortDescriptor = CreateWorkflowPortDescriptor(sourceName + "Out", sourceName + " Out", sourceType, PortDirection.Out, AllowedPortModes.Active, "Out Parameter " + sourceName);
						if ((propertyDescriptor == null) && (inPortDescriptor == null) && (outPortDescriptor == null))
							return false;

						propertyDescriptors.Add(propertyDescriptor);
						portDescriptors.Add(inPortDescriptor);

						propertyDescriptors.Add(null);
						portDescriptors.Add(outPortDescriptor);
						return true;
					}
				default:
					return false;
			}
		}

		/// <summary>
		/// Maps a parameter type to an editable property descriptor. Byte, char, int and long share
		/// Int64 and float uses Double. Missing defaults fall back to false, 0, a space, the
		/// current time or black; unsupported types return null.
		/// </summary>
		private static BlockPropertyDescriptor CreateWorkflowBlockPropertyDescriptor(string identifier, string displayName, Type sourceType, bool hasDefaultValue, object defaultValue, string description, string category)
		{
			if (sourceType == typeof(bool))
			{
				return new BoolBlockPropertyDescriptor(identifier, displayName, (hasDefaultValue ? (bool)defaultValue : false), WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
			}
			if (sourceType == typeof(byte))
			{
				return new Int64BlockPropertyDescriptor(identifier, displayName, (hasDefaultValue ? (byte)defaultValue : 0), WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
			}
			if (sourceType == typeof(char))
			{
				return new Int64BlockPropertyDescriptor(identifier, displayName, (hasDefaultValue ? (char)defaultValue : ' '), WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
			}
			if (sourceType == typeof(DateTime))
			{
				return new DateTimeBlockPropertyDescriptor(identifier, displayName, (hasDefaultValue ? (DateTime)defaultValue : DateTime.Now), WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
			}
			if (sourceType == typeof(double))
			{
				return new DoubleBlockPropertyDescriptor(identifier, displayName, (hasDefaultValue ? (double)defaultValue : 0.0), WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
			}
			if (sourceType == typeof(float))
			{
				return new DoubleBlockPropertyDescriptor(identifier, displayName, (hasDefaultValue ? (float)defaultValue : 0f), WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
			}
			if (sourceType == typeof(Torverex.Scripting.Compatibility.HdrIntensity))
			{
				return new HdrIntensityBlockPropertyDescriptor(identifier, displayName, (hasDefaultValue ? (Torverex.Scripting.Compatibility.HdrIntensity)defaultValue : Torverex.Scripting.Compatibility.HdrIntensity.None), WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
			}
			if (sourceType == typeof(long))
			{
				return new Int64BlockPropertyDescriptor(identifier, displayName, (hasDefaultValue ? (long)defaultValue : 0), WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
			}
			if (sourceType == typeof(int))
			{
				return new Int64BlockPropertyDescriptor(identifier, displayName, (hasDefaultValue ? (int)defaultValue : 0), WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
			}
			if (sourceType == typeof(Torverex.Scripting.Compatibility.ProPhotoColor))
			{
				return new ProPhotoColorBlockPropertyDescriptor(identifier, displayName, (hasDefaultValue ? (Torverex.Scripting.Compatibility.ProPhotoColor)defaultValue : Torverex.Scripting.Compatibility.ProPhotoColors.Black), WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
			}
			if (sourceType == typeof(string))
			{
				return new StringBlockPropertyDescriptor(identifier, displayName, (hasDefaultValue ? (string)defaultValue : null), WorkflowPropertyAccess.DesignTimeRuntimeReadable, description, category);
			}
			return null;
		}

		/// <summary>
		/// Maps a type to a port descriptor. Integer-like types share Int64 ports, float shares
		/// Double, and DateTime, HdrIntensity, ProPhotoColor, object and any IRdmCommand
		/// implementation use an object port; anything else returns null.
		/// </summary>
		private static DataPortDescriptor CreateWorkflowPortDescriptor(string identifier, string displayName, Type sourceType, PortDirection direction, AllowedPortModes allowedPortModes, string category)
		{
			if (sourceType == typeof(bool))
			{
				return new BoolPortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}
			if (sourceType == typeof(byte))
			{
				return new Int64PortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}
			if (sourceType == typeof(char))
			{
				return new Int64PortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}
			if (sourceType == typeof(DateTime))
			{
				return new ObjectPortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}
			if (sourceType == typeof(double))
			{
				return new DoublePortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}
			if (sourceType == typeof(float))
			{
				return new DoublePortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}
			if (sourceType == typeof(Torverex.Scripting.Compatibility.HdrIntensity))
			{
				return new ObjectPortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}
			if (sourceType == typeof(long))
			{
				return new Int64PortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}
			if (sourceType == typeof(int))
			{
				return new Int64PortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}
			if (sourceType == typeof(Torverex.Scripting.Compatibility.ProPhotoColor))
			{
				return new ObjectPortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}
			if (sourceType == typeof(string))
			{
				return new StringPortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}
			if (sourceType == typeof(object))
			{
				return new ObjectPortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}
			if (typeof(Torverex.Contracts.Rdm.IRdmCommand).IsAssignableFrom(sourceType))
			{
				return new ObjectPortDescriptor(identifier, displayName, direction, allowedPortModes, category);
			}

			return null;
		}

		/// <summary>
		/// Merges one aligned entry into the new block state. A previous descriptor with the same
		/// identifier and type is reused together with its existing design-time object; otherwise a
		/// new one is created.
		/// </summary>
		private void EnsurePortAndProperty(BlockPropertyDescriptor newPropertyDescriptor, DataPortDescriptor newPortDescriptor, List<BlockPropertyDescriptor> revisedParameterBlockPropertyDescriptors, List<DataPortDescriptor> revisedParameterDataPortDescriptors, List<IDesignTimeBlockProperty> newProperties, List<IDesignTimePort> newPorts, List<IDesignTimeInterchangeableInput> newInterchangeableInputs)
		{
			// Property and port together form an interchangeable input, and reuse needs both
			// halves to match.
			if (newPropertyDescriptor != null && newPortDescriptor != null)
			{
				BlockPropertyDescriptor previousPropertyDescriptor = null;
				for (var i = 0; i < _parameterBlockPropertyDescriptors.Count; ++i)
				{
					var potentialPreviousPropertyDescriptor = _parameterBlockPropertyDescriptors[i];
					if (potentialPreviousPropertyDescriptor != null && potentialPreviousPropertyDescriptor.Type == newPropertyDescriptor.Type && potentialPreviousPropertyDescriptor.Identifier == newPropertyDescriptor.Identifier)
					{
						previousPropertyDescriptor = potentialPreviousPropertyDescriptor;
						break;
					}
				}

				DataPortDescriptor previousPortDescriptor = null;
				for (var i = 0; i < _parameterDataPortDescriptors.Count; ++i)
				{
					var potentialPreviousPortDescriptor = _parameterDataPortDescriptors[i];
					if (potentialPreviousPortDescriptor != null && potentialPreviousPortDescriptor.DataType == newPortDescriptor.DataType && potentialPreviousPortDescriptor.Identifier == newPortDescriptor.Identifier)
					{
						previousPortDescriptor = potentialPreviousPortDescriptor;
						break;
					}
				}

				if (previousPropertyDescriptor != null && previousPortDescriptor != null)
				{
					revisedParameterBlockPropertyDescriptors.Add(previousPropertyDescriptor);
					revisedParameterDataPortDescriptors.Add(previousPortDescriptor);
					// The existing input is looked up by the property identifier it was created
					// with.
					newInterchangeableInputs.Add(GetInput(previousPropertyDescriptor.Identifier));
				}
				else
				{
					revisedParameterBlockPropertyDescriptors.Add(newPropertyDescriptor);
					revisedParameterDataPortDescriptors.Add(newPortDescriptor);
					// A new input is built from the pair with the property as its initial input
					// type.
					newInterchangeableInputs.AddRange(CreateDesignTimeInterchangableInputs(new InterchangeableInputDescriptor(newPortDescriptor, newPropertyDescriptor, InterchangeableInputType.Property)));
				}
			}
			else if (newPortDescriptor != null)
			{
				DataPortDescriptor previousPortDescriptor = null;
				for (var i = 0; i < _parameterDataPortDescriptors.Count; ++i)
				{
					var potentialPreviousPortDescriptor = _parameterDataPortDescriptors[i];
					if (potentialPreviousPortDescriptor != null)
					{
						// A previous port that already serves as the port half of an input is
						// skipped, so a former input port is never reused as a standalone port.
						var portIsConnectedInPreviousScript = InterchangeableInputs.Any(input => input.InputDescriptor.PortDescriptor == potentialPreviousPortDescriptor);
						if (potentialPreviousPortDescriptor.DataType == newPortDescriptor.DataType && potentialPreviousPortDescriptor.Identifier == newPortDescriptor.Identifier && !portIsConnectedInPreviousScript)
						{
							previousPortDescriptor = potentialPreviousPortDescriptor;
							break;
						}
					}
				}

				// Null keeps the property list aligned with this port-only entry.
				revisedParameterBlockPropertyDescriptors.Add(null);
				if (previousPortDescriptor != null)
				{
					revisedParameterDataPortDescriptors.Add(previousPortDescriptor);
					newPorts.Add(GetPort(previousPortDescriptor));
				}
				else
				{
					revisedParameterDataPortDescriptors.Add(newPortDescriptor);
					newPorts.AddRange(CreateDesignTimePorts(new[] { newPortDescriptor }));
				}
			}
			else if (newPropertyDescriptor != null)
			{
				BlockPropertyDescriptor previousPropertyDescriptor = null;
				for (var i = 0; i < _parameterBlockPropertyDescriptors.Count; ++i)
				{
					var potentialPreviousPropertyDescriptor = _parameterBlockPropertyDescriptors[i];
					if (potentialPreviousPropertyDescriptor != null && potentialPreviousPropertyDescriptor.Type == newPropertyDescriptor.Type && potentialPreviousPropertyDescriptor.Identifier == newPropertyDescriptor.Identifier)
					{
						previousPropertyDescriptor = potentialPreviousPropertyDescriptor;
						break;
					}
				}

				// Null keeps the port list aligned with this property-only entry.
				revisedParameterDataPortDescriptors.Add(null);
				if (previousPropertyDescriptor != null)
				{
					revisedParameterBlockPropertyDescriptors.Add(previousPropertyDescriptor);
					// The matching existing property object is carried over instead of a new one
					// being created.
					newProperties.Add(GetProperty(previousPropertyDescriptor));
				}
				else
				{
					revisedParameterBlockPropertyDescriptors.Add(newPropertyDescriptor);
					newProperties.AddRange(CreateDesignTimeProperties(new[] { newPropertyDescriptor }));
				}
			}
		}

		#endregion
	}
}
