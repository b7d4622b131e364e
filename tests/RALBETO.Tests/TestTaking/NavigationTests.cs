/*
 * Walks a three-item test with Navigation. Start makes the first item current, each Next moves to
 * the following item, and past the last item GetCurrent gives null.
 */
using System.Xml.Linq;
using RALBETO.Client.ObviVan.BusinessLogic.Models;
using Xunit;

namespace RALBETO.Tests.TestTaking
{
    /// <summary>
    /// Navigation through a test's items (&lt;item id current answered correct&gt;&lt;point isCorrect/&gt;…).
    /// </summary>
    public class NavigationTests
    {
        /// <summary>
        /// Every item starts with all its flags at "0" and one unanswered point.
        /// </summary>
        private static XElement Item(int id)
        {
            return new XElement("item",
                new XAttribute("id", id), new XAttribute("current", "0"), new XAttribute("answered", "0"),
                new XAttribute("correct", "0"), new XElement("point", new XAttribute("isCorrect", "0")));
        }

        [Fact]
        public void NextMovesToTheFollowingItemUntilTheLast()
        {
            var test = new XElement("test", Item(1), Item(2), Item(3));
            Navigation.Start(ref test);
            Assert.Equal(1, (int)Navigation.GetCurrent(ref test).Attribute("id"));

            Navigation.Next(ref test);

            Assert.Equal(2, (int)Navigation.GetCurrent(ref test).Attribute("id"));
            // From item 2, the first Next reaches item 3 and the second goes past the end.
            Navigation.Next(ref test);
            Navigation.Next(ref test);
            Assert.Null(Navigation.GetCurrent(ref test));
        }
    }
}
