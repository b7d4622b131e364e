/*
 * Defines three sealed annotation attributes that only hold what their constructors receive,
 * through properties with private setters. One carries a contract string and a flag for methods
 * and may be applied several times to one method. The other two carry a name and target
 * properties, fields and parameters.
 */
namespace RALBETO.Client.ObviVan.Annotations {
    using System;
    // ReSharper disable All

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public sealed class ContractAnnotationAttribute : System.Attribute {
        /// <summary>
        /// Chains to the two-argument constructor with forceFullStates set to false.
        /// </summary>
        public ContractAnnotationAttribute([NotNull] String contract)
            : this(contract, false) {
        }

        public ContractAnnotationAttribute([NotNull] String contract, bool forceFullStates) {
            Contract = contract;
            ForceFullStates = forceFullStates;
        }

        public String Contract { get; private set; }

        public bool ForceFullStates { get; private set; }
    }

    // ASP.NET MVC attributes: http://www.asp.net/mvc

    /// <summary>
    /// This annotation allows specification of a named HTML attribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, Inherited = true)]
    public sealed class HtmlElementAttributesAttribute : System.Attribute {
        /// <summary>
        /// Leaves Name at its default value, null for a string, since nothing assigns it.
        /// </summary>
        public HtmlElementAttributesAttribute() { }

        public HtmlElementAttributesAttribute([NotNull] String name) {
            Name = name;
        }

        [NotNull]
        public String Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, Inherited = true)]
    public sealed class HtmlAttributeValueAttribute : System.Attribute {
        public HtmlAttributeValueAttribute([NotNull] String name) {
            Name = name;
        }

        [NotNull]
        public String Name { get; private set; }
    }
}
