/*
 * Declares an assembly-level attribute, usable more than once, that carries one namespace name
 * string.
 */
using System;

namespace RALBETO.Client.Common.Annotations
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class RazorImportNamespaceAttribute : Attribute
    {
        public RazorImportNamespaceAttribute(string name)
        {
            Name = name;
        }
        public string Name { get; private set; }
    }
}
