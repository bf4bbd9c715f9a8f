/*
 * Creates tab view models: the factory passes ApTab.Type to its base and builds an ApTabViewModel
 * with its stored property control and media manager.
 */
using Torverex.Content.ActionPad.Controls.ContentModel;
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;
using Torverex.Scripting.Compatibility;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
	public class ApTabViewModelFactory : ApViewModelFactory
	{
		private static ApTabViewModelFactory _instance = null;

		public ApTabViewModelFactory(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : base(ApTab.Type, actionPadPropertyControl, mediaManager)
		{
		}


		/// <summary>
		/// Returns the first instance ever created; later calls ignore their arguments.
		/// </summary>
		public static ApTabViewModelFactory GetInstance(IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) 
		{
			if (_instance != null)
				return _instance;

			_instance = new ApTabViewModelFactory(actionPadPropertyControl, mediaManager);
			return _instance;
		}

		/// <summary>
		/// Each call builds a new view model.
		/// </summary>
		public override ApViewModel CreateInstance(DesignTimeContentObject designTimeContentObject)
		{
			return new ApTabViewModel(designTimeContentObject, ActionPadPropertyControl, MediaManager);
		}
	}
}
