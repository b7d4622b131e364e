using System;

namespace RALBETO.Client.Common.Annotations
{
    /// <summary>
    /// Code annotation: marks the method that raises PropertyChanged, optionally naming the
    /// parameter that carries the property name.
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

        public string ParameterName { get; private set; }
    }
}
