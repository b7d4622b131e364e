// Stand-in for MahApps.Metro: only the members this project calls; not the library.
using System;
using System.Windows;

namespace MahApps.Metro
{
    /// <summary>
    /// A named base theme (light or dark): the resource dictionary at <c>resourceAddress</c>, loaded when first used.
    /// </summary>
    public class AppTheme
    {
        private ResourceDictionary _resources;

        public AppTheme(string name, Uri resourceAddress)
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

        internal bool Owns(ResourceDictionary dictionary)
        {
            return Equals(dictionary.Source, ResourceAddress);
        }
    }
}
