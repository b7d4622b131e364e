// Stand-in for MahApps.Metro: only the members this project calls; not the library.
using System;
using System.Windows;

namespace MahApps.Metro
{
    /// <summary>
    /// A named accent colour set: the resource dictionary at <c>resourceAddress</c>, loaded when first used.
    /// </summary>
    public class Accent
    {
        private ResourceDictionary _resources;

        public Accent(string name, Uri resourceAddress)
        {
            Name = name;
            ResourceAddress = resourceAddress;
        }

        public string Name { get; }

        internal Uri ResourceAddress { get; }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary { Source = ResourceAddress }); }
        }

        /// <summary>True when the dictionary is this accent's: loaded from the same place.</summary>
        internal bool Owns(ResourceDictionary dictionary)
        {
            return Equals(dictionary.Source, ResourceAddress);
        }
    }
}
