// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]
