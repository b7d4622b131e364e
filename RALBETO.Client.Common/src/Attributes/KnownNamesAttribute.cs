/*
 * Declares an attribute that holds either one name or a list of names, chosen by which constructor
 * is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALBETO.Client.Common.Attributes
{
    [AttributeUsage(AttributeTargets.All)]
    class KnownNamesAttribute : Attribute
    {
        public KnownNamesAttribute() { }

        public KnownNamesAttribute(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// A single string argument binds to the string constructor, so Names stays null and only
        /// Name is set.
        /// </summary>
        public KnownNamesAttribute(params string[] names)
        {
            this.Names = new List<string>(names);
        }

        public string Name { get; set; }

        public List<string> Names { get; set; }
    }


}
