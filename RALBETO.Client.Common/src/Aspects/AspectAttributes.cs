using System;

namespace RALBETO.Client.Common.Aspects
{
    /// <summary>Marks a method whose entry and exit are to be logged.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class MethodLogAttribute : Attribute
    {
    }

    /// <summary>Marks a method whose tracing information (arguments, result) is to be recorded.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class TracingInformationContractsAttribute : Attribute
    {
    }

    /// <summary>Names the fields or properties a method reads under a lock, for tracing.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class TracingVariablesLockContractAttribute : Attribute
    {
        public TracingVariablesLockContractAttribute(string[] variables)
        {
        }
    }
}
