using System;

namespace Torverex.Dali.Annotations
{
    /// <summary>
    /// Code analysis marker for a method that raises <c>INotifyPropertyChanged.PropertyChanged</c>;
    /// it has no runtime effect.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
        public NotifyPropertyChangedInvocatorAttribute()
        {
        }

        public NotifyPropertyChangedInvocatorAttribute(string parameterName)
        {
            ParameterName = parameterName;
        }

        public string ParameterName { get; }
    }
}
