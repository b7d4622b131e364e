using System;

namespace RALBETO.Client.Common.Annotations
{
    /// <summary>Code annotation: marks the method that raises PropertyChanged.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute
    {
    }
}
