/*
 * Builds VToolAssembly objects, either from explicit project settings and script lists or from the
 * fields of an IQuestion, through one shared Factory instance. The word-colour lists are set after
 * the constructor runs. CodeTuple pairs a numeric Id with script code and derives a method name
 * from that Id.
 */
namespace RALBETO.VC.Engine
{
    using System;
    using Client.Common.Global;
    using Client.Models.Enum;
    using Client.Models.Interfaces;
    using Dynamic.Code;
    using System.Collections.Generic;

    public class Factory
    {
        /// <summary>
        /// Lazy creates the Factory on the first read of Instance, and its default mode lets only
        /// one thread run the factory delegate.
        /// </summary>
        private static readonly Lazy<Factory> Singleton = new Lazy<Factory>(() => new Factory());

        /// <summary>
        /// The constructor is private, so the Lazy field is the only place that can create a
        /// Factory.
        /// </summary>
        private Factory()
        {
        }

        #region Public Properties

        public static Factory Instance
        {
            get { return Singleton.Value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The arguments go to the constructor in a different order from this signature. The word
        /// lists are assigned by the object initializer after construction, so they replace any
        /// values the constructor set. Leaving yellowWords out stores null.
        /// </summary>
        public VToolAssembly CreateProjectAssembly(string lang, EOfficeApp officeApp, int version,
                                                   List<string> sampleDocsFiles,
                                                   string sampleDocsFolder, List<CodeTuple> scripts,
                                                   List<string> orangeWords, List<string> blueWords,
                                                   List<string> redWords, List<string> greenWords,
                                                   List<string> purpleWords, List<string> yellowWords = null)
        {
            return
                new VToolAssembly(officeApp, version, sampleDocsFiles, lang, sampleDocsFolder, scripts)
                {
                    OrangeWords = orangeWords,
                    BlueWords = blueWords,
                    RedWords = redWords,
                    GreenWords = greenWords,
                    PurpleWords = purpleWords,
                    YellowWords = yellowWords
                };
        }

        /// <summary>
        /// The language comes from the current client settings rather than from the question. The
        /// script is passed through a separate constructor overload that takes question.Script
        /// first.
        /// </summary>
        public VToolAssembly CreateQuestionAssembly(ref IQuestion question)
        {
            return new VToolAssembly
                (question.Script, question.OfficeApp, question.Version, question.SampleDocs,
                 ClientSettings.Instance.CurrentLanguagePrefix, question.SampleDocsFolder)
                       {
                           OrangeWords = question.OrangeWords,
                           BlueWords = question.BlueWords,
                           RedWords = question.RedWords,
                           GreenWords = question.GreenWords,
                           PurpleWords = question.PurpleWords,
                           YellowWords = question.YellowWords
                       };
        }

        /// <summary>
        /// Builds the same assembly as CreateProjectAssembly, but yellowWords must be passed
        /// explicitly.
        /// </summary>
        public VToolAssembly ProjectVToolAssemblyFactory(string lang, EOfficeApp officeApp, int version,
                                                         List<string> sampleDocsFiles, string sampleDocsFolder,
                                                         List<CodeTuple> scripts, List<string> orangeWords,
                                                         List<string> blueWords, List<string> redWords,
                                                         List<string> greenWords, List<string> purpleWords,
                                                         List<string> yellowWords)
        {
            return
                new VToolAssembly(officeApp, version, sampleDocsFiles, lang, sampleDocsFolder, scripts)
                {
                    OrangeWords = orangeWords,
                    BlueWords = blueWords,
                    RedWords = redWords,
                    GreenWords = greenWords,
                    PurpleWords = purpleWords,
                    YellowWords = yellowWords
                };
        }

        #endregion
    }

    public class CodeTuple
    {
        #region Constructors and Destructors

        /// <summary>
        /// Leaves Code null and Id 0, so MethodName reads "Validate0" until Id is set.
        /// </summary>
        public CodeTuple()
        {
        }

        public CodeTuple(long id, string code)
        {
            Id = id;
            Code = code;
        }

        #endregion

        #region Public Properties

        public string Code { get; set; }

        public long Id { get; set; }

        /// <summary>
        /// The name is recomputed from Id on every read, so Id 42 gives "Validate42", and changing
        /// Id changes the name.
        /// </summary>
        public string MethodName
        {
            get { return string.Format("Validate{0}", Id); }
        }

        #endregion
    }
}
