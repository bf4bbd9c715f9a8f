/*
 * Keeps the list of RDM controllers, with a read-only view for callers, a reference to the model
 * manager and an alive flag that starts true. Nothing here is locked.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torverex.Devices.Rdm.Model;

namespace A
{
	internal sealed class RdmManager : IDisposable
	{
		// Creating private reference attributes
		private readonly List<RdmController> controllers;
		private bool isRdmAlive;
		private readonly RdmModelManager rdmModelManager;
		private readonly ReadOnlyCollection<RdmController> readOnlyControllers;

		// Creating constructors
		public RdmManager(RdmModelManager rdmModelManager)
		{
			controllers = new List<RdmController>();
			// The read-only view wraps the live list, so later adds and removes show through it.
			readOnlyControllers = controllers.AsReadOnly();
			this.rdmModelManager = rdmModelManager;
			IsRdmAlive = true;
		}

		public void Dispose()
		{
			DisposeControllers();
		}

		// Implementing properties
		public bool IsRdmAlive
		{
			get { return isRdmAlive; }
			set { isRdmAlive = value; }
		}

		public RdmModelManager RdmModelManager => rdmModelManager;

		public ReadOnlyCollection<RdmController> Controller => readOnlyControllers;

		// Implementing public methods
		public void AddController(RdmController controller)
		{
			if (controller != null)
				controllers.Add(controller);
		}
		public void RemoveController(RdmController controller)
		{
			if (controller == null) return;
			// The controller is disposed even when it is not in the list, and duplicates added
			// earlier lose only their first entry.
			controller.Dispose();
			controllers.Remove(controller);
		}

		public void DisposeControllers()
		{
			// Controllers are disposed but stay in the list, so Controller still returns them
			// afterwards.
			for (var index = 0; index < controllers.Count; index++)
				controllers[index].Dispose();
		}
	}
}
