/*
 * Provides small static extension helpers: typed reading of LINQ to XML attribute and element
 * values, conversion between XmlElement and XElement, null-tolerant log4net level wrappers,
 * blank-string tests, and null-guarded callbacks. The typed readers log conversion failures
 * through LoggingService and LogE and return default values instead of throwing.
 */
using System;

using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using log4net;



namespace RALBETO.Client.Common
{
    public static class LinqExtentions
    {
        /// <summary>
        /// Returns default(T) for a null attribute, an enum name Enum.TryParse rejects, or a value
        /// Convert.ChangeType cannot convert, so callers cannot tell a stored 0 from a bad value.
        /// Enum parsing is case-sensitive and also accepts numeric strings. For bool, only "1" or
        /// "true" in any case give true; "yes" gives false. Example: "abc" read as int logs an
        /// error and returns 0.
        /// </summary>
        public static T GetValue<T>(this XAttribute attribute) where T : struct
        {
            if (attribute == null)
                return default(T);

            if (typeof (T).IsEnum)
            {
                T r;
                if (!Enum.TryParse(attribute.Value, out r))
                    return default(T);
                return r;
            }

            if (typeof (T) == typeof (bool))
            {
                if (attribute.Value == "1" || attribute.Value.ToLower() == "true")
                    return (T) System.Convert.ChangeType(true, typeof (T));
                return (T) System.Convert.ChangeType(false, typeof (T));
            }

            try
            {
                return (T) System.Convert.ChangeType(attribute.Value, typeof (T));
            }
            catch (Exception e)
            {
                // The logger is fetched only on failure; LogE itself does nothing and returns
                // false when the logger is null or the error level is off.
                var logger = LoggingService.Instance.GetLogger(typeof(LinqExtentions));
                string s = string.Format("Failed to convert a 'XAttribute' with name of '{1}' from  string value of '{2}' to type '{0}'!",
                    typeof(T).FullName, attribute.Name, attribute.Value);

                logger?.LogE(s, e);
            }

            return default(T);
        }

        /// <summary>
        /// Applies the same rules as the attribute overload to the element's Value, which
        /// concatenates the text of all its descendant text nodes.
        /// </summary>
        public static T GetValue<T>(this XElement element) where T : struct
        {
            if (element == null)
                return default(T);

            if (typeof (T).IsEnum)
            {
                T r;
                if (!Enum.TryParse(element.Value, out r))
                    return default(T);
                return r;
            }

            if (typeof (T) == typeof (bool))
            {
                if (element.Value == "1" || element.Value.ToLower() == "true")
                    return (T) System.Convert.ChangeType(true, typeof (T));
                return (T) System.Convert.ChangeType(false, typeof (T));
            }

            try
            {
                return (T) System.Convert.ChangeType(element.Value, typeof (T));
            }
            catch (Exception e)
            {
                var logger = LoggingService.Instance.GetLogger(typeof(LinqExtentions));
                string s = string.Format("Failed to convert a 'XAttribute' with name of '{1}' from  string value of '{2}' to type '{0}'!",
                    typeof(T).FullName, element.Name, element.Value);
                logger?.LogE(s, e);
            }

            return default(T);
        }

        /// <summary>
        /// Uses null propagation, so a missing attribute gives null instead of throwing.
        /// </summary>
        public static string GetValue(this XAttribute attribute)
        {
            return attribute?.Value;
        }

        /// <summary>
        /// Reparses the element's outer XML, so the result is a new tree detached from the source
        /// document.
        /// </summary>
        public static XElement ToXElement(this XmlElement el)
        {
            return XElement.Parse(el.OuterXml);
        }

        /// <summary>
        /// Returns the root of a new XmlDocument, so the node must be imported before it is added
        /// to another XmlDocument.
        /// </summary>
        public static XmlElement ToXmlElement(this XElement el)
        {
            var xDoc = new XmlDocument();
            xDoc.Load(el.CreateReader());
            return xDoc.DocumentElement;
        }
    }

    /// <summary>
    /// Each wrapper returns true only when it handed the message to log4net. A null logger or a
    /// disabled level returns false without throwing.
    /// </summary>
    public static class LoggingExtentions
    {
        public static bool LogD(this ILog logger, object message)
        {
            if (logger == null || !logger.IsDebugEnabled) return false;
            logger.Debug(message);

            return true;
        }

        public static bool LogD(this ILog logger, object message, Exception exception)
        {
            if ((logger == null) || (!logger.IsDebugEnabled)) return false;
            logger.Debug(message, exception);
            return true;
        }

        public static bool LogE(this ILog logger, object message)
        {
            if (logger == null || !logger.IsErrorEnabled) return false;
            logger.Error(message);

            return true;
        }

        public static bool LogE(this ILog logger, object message, Exception exception)
        {
            if (logger == null || !logger.IsErrorEnabled) return false;
            logger.Error(message, exception);

            return true;
        }

        public static bool LogF(this ILog logger, object message)
        {
            if (logger == null || !logger.IsFatalEnabled) return false;
            logger.Fatal(message);

            return true;
        }

        public static bool LogF(this ILog logger, object message, Exception exception)
        {
            if (logger == null || !logger.IsFatalEnabled) return false;
            logger.Fatal(message, exception);

            return true;
        }

        public static bool LogI(this ILog logger, object message)
        {
            if (logger == null || !logger.IsInfoEnabled) return false;
            logger.Info(message);

            return true;
        }

        public static bool LogI(this ILog logger, object message, Exception exception)
        {
            if ((logger == null) || (!logger.IsInfoEnabled)) return false;
            logger.Info(message, exception);
            return true;
        }

        public static bool LogW(this ILog logger, object message)
        {
            if (logger == null || !logger.IsWarnEnabled) return false;
            logger.Warn(message);

            return true;
        }

        public static bool LogW(this ILog logger, object message, Exception exception)
        {
            if (logger == null || !logger.IsWarnEnabled) return false;
            logger.Warn(message, exception);
            return true;
        }
    }

    public static class StringExtentions
    {
        /// <summary>
        /// True for null, empty or whitespace-only text; for example "  \t" gives true and " a "
        /// gives false.
        /// </summary>
        public static bool IsBlank(this string str)
        {
            return (str == null || string.IsNullOrWhiteSpace(str.Trim()));
        }

        /// <summary>
        /// Builds the whole string before testing, so the cost grows with the builder's length.
        /// </summary>
        public static bool IsBlank(this StringBuilder str)
        {
            return (str == null || string.IsNullOrWhiteSpace(str.ToString().Trim()));
        }
    }

    public static class Extentions
    {
        /// <summary>
        /// Throws ArgumentNullException for a null action even when obj is null. Otherwise a null
        /// obj returns default(TResult) without calling action. For a non-nullable value type, obj
        /// is never null, so action always runs.
        /// </summary>
        public static TResult IfNotNull<TObject, TResult>(this TObject obj,
            Func<TObject, TResult> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            return (obj == null) ? default(TResult) : action(obj);
        }

        /// <summary>
        /// Uses the same guard order as the function overload: the null action check comes first,
        /// then a null obj skips the call.
        /// </summary>
        public static void IfNotNull<TObject>(this TObject obj, Action<TObject> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException("action");
            }
            if (obj == null) return;
            action(obj);
        }
    }
}
