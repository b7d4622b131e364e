using System.Linq;
using System.Windows;

namespace RALBETO.Client.ObviVan.Presentation
{
    public static class ApplicationExtensions
    {
        /// <summary>
        /// Finds an open window of the application by its type and its x:Name (for example the
        /// runner, "QuestionTestRunnerWindow"). Null when no such window is open.
        /// </summary>
        public static T GetWindow<T>(this Application app, string windowName) where T : Window
        {
            return app.Windows.OfType<T>().FirstOrDefault(w => w.Name == windowName);
        }
    }
}
