/*
 * Generic view model that keeps its state in a typed object of T and replaces the base string
 * storage of Json: reading Json serializes that object and setting Json deserializes into a new
 * one.
 */
using Torverex.Content.ActionPad.Controls.Data;
using Torverex.Content.MediaLibrary;
using Torverex.Content.Model;

namespace Torverex.Content.ActionPad.Controls.ViewModel
{
    public class ApBaseViewModel<T> : ApViewModel
    {
        private T _data;

        public ApBaseViewModel(DesignTimeContentObject designTimeContentObject, IActionPadPropertyControl actionPadPropertyControl, MediaManager mediaManager) : base(designTimeContentObject, actionPadPropertyControl, mediaManager)
        {
            // T needs a parameterless constructor, or Activator throws and the view model cannot
            // be built.
            _data = (T)System.Activator.CreateInstance(typeof(T));
        }

        public override string Json
        {
            get => JsonHelper.Serialize(_data);
            set => _data = JsonHelper.Deserialize<T>(value);
        }

        protected T Data
        {
            get => _data;
            set => _data = value;
        }
    }
}
