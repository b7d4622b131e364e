/*
 * Downloads a notification XML document by trying three hosts in turn, falls back to a local
 * DefaultNotification.xml, and returns the text of the message that matches the given language and
 * location. GetCurrentNotification drives the flow: GetNotificationDocument supplies the document
 * and ReadMessage picks the message. Every failure along the way ends as an empty string or the
 * default document rather than an exception.
 */
using RALBETO.Client.Common;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace RALBETO.Client.ObviVan.BusinessLogic.Notifications
{
  public static class NotificationMessages
  {
    /// <summary>
    /// These hold the same addresses as Uris and are only exposed through the properties below; the
    /// download loop reads Uris, not these fields.
    /// </summary>
    private static readonly string _buildServerUri = "http://build.practice-notices.example/ObviVanNotifications/NotificationSource/ObviVanNotifications.xml";
    private static readonly string _liveServerUri = "http://www.practice-notices.example/ObviVanNotifications/NotificationSource/ObviVanNotifications.xml";
    private static readonly string _mirrorServerUri = "http://mirror.practice-notices.example/ObviVanNotifications/NotificationSource/ObviVanNotifications.xml";

    // www, mirror, build
    private static readonly string[] Uris = new[]
      {
        "http://www.practice-notices.example/ObviVanNotifications/NotificationSource/ObviVanNotifications.xml",
        "http://mirror.practice-notices.example/ObviVanNotifications/NotificationSource/ObviVanNotifications.xml",
        "http://build.practice-notices.example/ObviVanNotifications/NotificationSource/ObviVanNotifications.xml"
      };

    public static string BuildServerUri
    {
      get { return _buildServerUri; }
    }

    public static string LiveServerUri
    {
      get { return _liveServerUri; }
    }

    public static string MirrorServerUri
    {
      get { return _mirrorServerUri; }
    }

    /// <summary>
    /// A null proxy means a direct connection. Any exception from fetching or reading is swallowed
    /// and returns an empty string.
    /// </summary>
    public static async Task<string> GetCurrentNotification(string lang, string location, WebProxy proxy = null)
    {
      try
      {
        var allMessages = await GetNotificationDocument(lang, location, proxy);
        return ReadMessage(ref allMessages, lang, location);
      }
      catch (Exception)
      {
        return String.Empty;
      }
    }

    /// <summary>
    /// The language and location parameters play no part in the download. If no host returns
    /// content, the local default file from the application base directory is served. Server text
    /// that is not valid XML makes Parse throw, and the outer catch then also serves the default
    /// file.
    /// </summary>
    private static async Task<XElement> GetNotificationDocument(string lang = "", string location = "", WebProxy proxy = null)
    {
      try
      {
        var client = proxy == null ? new HttpClient() : new HttpClient(new HttpClientHandler { Proxy = proxy, UseProxy = true });
        var index = 0;
        var found = false;
        var webResult = "";
        // Loop through until we find a result
        // Live -> Mirror -> Build
        while (!found && index < Uris.Length)
        {
          try
          {
            // Hosts are tried in array order. The loop stops at the first response whose body is
            // not blank.
            var response = await client.GetAsync(Uris[index]);
            if (response.IsSuccessStatusCode)
            {
              // A non-success status leaves webResult as it was, so the loop moves on to the next
              // host.
              webResult = await response.Content.ReadAsStringAsync();
            }
            if (!webResult.IsBlank())
            {
              found = true;
            }
          }
          catch (WebException webEx)
          {
            // Both catch blocks leave found false, so the next index is tried.
            if (((HttpWebResponse)webEx.Response).StatusCode == HttpStatusCode.NotFound)
            {
              found = false;
            }
          }
          catch (Exception)
          {
            found = false;
          }
          index++;
        }
        // If not found: Serve the default notification document
        return !found
          ? XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DefaultNotification.xml"))
          // else serve a response message was found
          : XElement.Parse(webResult);
      }
      catch (Exception)
      {
        // Serve the default notification document
        return XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DefaultNotification.xml"));
      }
    }

    /// <summary>
    /// Returns empty for a null element, for a document with no message children, or on any
    /// exception. It returns "visible=false" when messages exist but none passes every test.
    /// </summary>
    private static string ReadMessage(ref XElement elem, string lang, string location)
    {
      var result = String.Empty;
      if (elem == null)
        return result;
      try
      {
        if (elem.Elements("message").Any())
        {
          // A message matches when active is 1, visible is true, and lang and loc equal the
          // arguments, ignoring case under the current culture. For example, lang "EN" and
          // location "uk" match lang="en" loc="UK".
          var msg = elem.Elements("message").FirstOrDefault(e =>
            e.Attribute("active").GetValue<int>() == 1 &&
            String.Equals(e.Attribute("lang").GetValue(), lang, StringComparison.CurrentCultureIgnoreCase) &&
            String.Equals(e.Attribute("loc").GetValue(), location, StringComparison.CurrentCultureIgnoreCase) &&
            e.Attribute("visible").GetValue<bool>());

          result = msg != null
                     ? msg.Value
                     : "visible=false";
        }
      }
      catch (Exception)
      {
        result = String.Empty;
      }
      return result;
    }
  }
}
