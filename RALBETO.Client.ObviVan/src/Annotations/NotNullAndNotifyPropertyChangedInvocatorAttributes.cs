namespace RALBETO.Client.ObviVan.Annotations {
    using System;

    /// <summary>
    /// Marks a value that is never null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Delegate | AttributeTargets.Field)]
    public sealed class NotNullAttribute : Attribute {
    }

    /// <summary>
    /// Marks a method that raises PropertyChanged for the property named by its argument (or by
    /// the caller's name).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NotifyPropertyChangedInvocatorAttribute : Attribute {
    }
}
