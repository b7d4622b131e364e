/*
 * Plain data holders for the validation tool's lists: categories, products, tests, languages and
 * questions. The first five types take their values through a constructor that copies the
 * arguments into settable properties. QuestionEntity has no constructor and is filled property by
 * property. It keeps sample docs and points as text, where Question holds them as XElement, and it
 * carries six keyword colours where QuestionItem has three arrays.
 */
using System.Collections.Generic;

namespace RALBETO.Client.Models.Entities
{
    /// <summary>Category of the validation tool; Version is its Office year.</summary>
    public class CategoryItem
    {
        public CategoryItem(int id, string name, int version)
        {
            Id = id;
            Name = name;
            Version = version;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public int Version { get; set; }
    }

    public class ProductItem
    {
        public ProductItem(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; set; }
        public string Name { get; set; }
    }

    public class TestItem
    {
        public TestItem(int id, string name, string templateFolder)
        {
            Id = id;
            Name = name;
            TemplateFolder = templateFolder;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string TemplateFolder { get; set; }
    }

    public class LanguageItem
    {
        public LanguageItem(int id, string name, string prefix)
        {
            Id = id;
            Name = name;
            Prefix = prefix;
        }

        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>Culture name, e.g. "en-US".</summary>
        public string Prefix { get; set; }
    }

    /// <summary>A question row of the validation tool.</summary>
    public class QuestionItem
    {
        /// <summary>
        /// The arrays are stored as passed, not copied, so a caller that later changes its array
        /// changes this item too; null arguments stay null.
        /// </summary>
        public QuestionItem(int id, string name, string script, string[] templates, string[] orangeWords, string[] blueWords, int version)
        {
            Id = id;
            Name = name;
            Script = script;
            Templates = templates;
            OrangeWords = orangeWords;
            BlueWords = blueWords;
            Version = version;
        }

        public int Id { get; set; }
        public string Name { get; set; }
        public string Script { get; set; }
        public int Version { get; set; }
        public string[] Templates { get; set; }
        public string[] OrangeWords { get; set; }
        public string[] BlueWords { get; set; }
        /// <summary>
        /// No constructor argument sets RedWords, so it stays null until it is assigned directly.
        /// </summary>
        public string[] RedWords { get; set; }
    }

    /// <summary>A question as the validation-tool service returns it (sample docs and points as XML text).</summary>
    public class QuestionEntity
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string App { get; set; }
        public int Version { get; set; }
        public string SampleDocsFolder { get; set; }
        public string XSampleDocs { get; set; }
        public string XPoints { get; set; }
        /// <summary>
        /// Each keyword list starts empty, so a newly created entity can be enumerated without a
        /// null check; the setters still allow null to be assigned.
        /// </summary>
        public List<string> RedWords { get; set; } = new List<string>();
        public List<string> GreenWords { get; set; } = new List<string>();
        public List<string> PurpleWords { get; set; } = new List<string>();
        public List<string> OrangeWords { get; set; } = new List<string>();
        public List<string> BlueWords { get; set; } = new List<string>();
        public List<string> BlackWords { get; set; } = new List<string>();
    }
}
