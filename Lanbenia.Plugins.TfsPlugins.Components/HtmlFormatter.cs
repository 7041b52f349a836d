/*
 * Renders one object as a small HTML document by reading its public properties through reflection.
 * The caller passes a dictionary whose keys name properties of the object and whose values are
 * display labels, and each entry is written as one paragraph in the dictionary's enumeration
 * order. The label chooses how the value is laid out. A few labels also pull a second property, a
 * category name or a line number, from the same object. Nothing is kept between calls apart from
 * the shared logger.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Web;
using Lanbenia.Plugins.TfsPlugins.Common;

namespace Lanbenia.Plugins.TfsPlugins.Components
{
    /// <summary>
    /// Static class to provide the Html conversion of a data structure
    /// </summary>
    public static class HtmlFormatter
    {
        /// <summary>
        /// Shared by all calls; it receives the message and stack trace when a value is too short
        /// to cut during formatting.
        /// </summary>
        private static readonly Logger Logger = new Logger(typeof (HtmlFormatter));

        /// <summary>
        /// Static method to convert the <paramref name="instance"/> and associated <paramref name="fields"/> to an HTML string
        /// </summary>
        public static string Format(object instance, IDictionary<string, string> fields)
        {
            // Stays empty when instance or fields is null, so an empty string is returned in that
            // case.
            var formattedString = new StringBuilder();
            if (instance != null && fields != null)
            {
                try
                {
                    // Head and style parts are written once before any field; the body and closing
                    // tags are appended only after the loop finishes normally.
                    formattedString.Append(Constants.HtmlStartTag);
                    formattedString.Append(Constants.HtmlHeadStartTag);
                    formattedString.Append(Constants.HtmlStyleStartTag);
                    formattedString.Append(Constants.HtmlPreStyle);
                    formattedString.Append(Constants.HtmlSpanStyle);
                    formattedString.Append(Constants.HtmlStyleEndTag);
                    formattedString.Append(Constants.HtmlHeadEndTag);
                    formattedString.Append(Constants.HtmlBodyStartTag);
                    string cweString;
                    string cweName;
                    System.Reflection.PropertyInfo categoryNameProperty;
                    string sline;
                    System.Reflection.PropertyInfo srcLine;
                    string sSrcLine;
                    string dateText;
                    string date;

                    // The key is a property name on instance and the value is the label; the
                    // label, not the key, selects which branch below writes the entry.
                    foreach (KeyValuePair<string, string> keyValuePair in fields)
                    {
                        formattedString.Append(Constants.HtmlParagraphStartTag);
                        // Looks up a public property by exact name; a key with no such property
                        // leaves just an empty paragraph.
                        var propertyInfo = instance.GetType().GetProperty(keyValuePair.Key);
                        if (propertyInfo != null)
                        {
                            // A null property value becomes an empty string, so later
                            // concatenation never sees null.
                            var propStr = string.Empty;
                            if (propertyInfo.GetValue(instance) != null)
                            {
                                propStr = propertyInfo.GetValue(instance).ToString();
                            }
                            // An entry with a null or empty label is written as the encoded bare
                            // value, with no pre block and no label.
                            if (!string.IsNullOrEmpty(keyValuePair.Value))
                            {
                                formattedString.Append(Constants.HtmlPrestartTag);
                                // Labels in this first chain are written inside the pre block; a
                                // label that matches none of them and none of the second chain
                                // leaves an empty pre block.
                                if(keyValuePair.Value.Equals(Constants.CommonWeaknessEnumerationId))
                                {
                                    cweString = string.Empty;
                                    if (instance != null && instance.GetType() != null)
                                    {
                                        categoryNameProperty = instance.GetType().GetProperty(Constants.FlawCategoryName);
                                        if (categoryNameProperty != null)
                                        {
                                            cweString = categoryNameProperty.GetValue(instance).ToString();
                                        }
                                    }
                                    // The id is wrapped in a span and followed by the category
                                    // name; both values are HTML-encoded, while the tags around
                                    // them are not.
                                    cweName = Constants.HtmlSpanStartTag + HttpUtility.HtmlEncode(propStr) + Constants.HtmlSpanEndTag + Constants.HtmlSpace + HttpUtility.HtmlEncode(cweString);
                                    formattedString.AppendLine(Constants.HtmlBoldStartTag + keyValuePair.Value + Constants.HtmlColonWithSpace + Constants.HtmlBoldEndTag + cweName);
                                    formattedString.Append(Constants.HtmlBreakTag);
                                }
                                else if (keyValuePair.Value.Equals(Constants.Severity))
                                {
                                    formattedString.AppendLine(Constants.HtmlBoldStartTag + keyValuePair.Value + Constants.HtmlColonWithSpace + Constants.HtmlBoldEndTag + Constants.HtmlSpanStartTag + HttpUtility.HtmlEncode(propStr) + Constants.HtmlSpanEndTag);
                                    formattedString.Append(Constants.HtmlBreakTag);
                                }
                                else if (keyValuePair.Value.Equals(Constants.FlawSource))
                                {

                                    sline = string.Empty;
                                    if (instance != null && instance.GetType() != null)
                                    {
                                        srcLine = instance.GetType().GetProperty(Constants.FlawLineNumber);
                                        if (srcLine != null)
                                        {
                                            sline = srcLine.GetValue(instance).ToString();
                                        }
                                    }
                                    sSrcLine = propStr + Constants.HtmlColonWithoutSpace + sline;
                                    formattedString.AppendLine(Constants.HtmlBoldStartTag + keyValuePair.Value + Constants.HtmlColonWithSpace + Constants.HtmlBoldEndTag + HttpUtility.HtmlEncode(sSrcLine));
                                    formattedString.Append(Constants.HtmlBreakTag);
                                }
                                else if (keyValuePair.Value.Equals(Constants.Description))
                                {
                                    // The description text goes in as it is, without HtmlEncode,
                                    // and no break tag follows it.
                                    formattedString.AppendLine(Constants.HtmlBoldStartTag + keyValuePair.Value + Constants.HtmlColonWithSpace + Constants.HtmlBoldEndTag + propStr);
                                }
                                else if (keyValuePair.Value.Equals(Constants.FlawUrl) | keyValuePair.Value.Equals(Constants.Exploitable) | keyValuePair.Value.Equals(Constants.Remediation) | keyValuePair.Value.Equals(Constants.FlawType))
                                {
                                    formattedString.AppendLine(Constants.HtmlBoldStartTag + keyValuePair.Value + Constants.HtmlColonWithSpace + Constants.HtmlBoldEndTag + HttpUtility.HtmlEncode(propStr));
                                    formattedString.Append(Constants.HtmlBreakTag);
                                }
                                formattedString.Append(Constants.HtmlPreEndTag);
                                // This second chain runs after the pre block is closed, so
                                // reviewer, action, date and comment labels appear outside it and
                                // leave that pre block empty.
                                if (keyValuePair.Value.Equals(Constants.Reviewer) || keyValuePair.Value.Equals(Constants.Action))
                                {
                                    formattedString.AppendLine(Constants.HtmlBoldStartTag + keyValuePair.Value + Constants.HtmlColonWithSpace + Constants.HtmlBoldEndTag + HttpUtility.HtmlEncode(propStr));
                                    formattedString.Append(Constants.HtmlBreakTag);
                                }
                                else if (keyValuePair.Value.Equals(Constants.Date))
                                {
                                    // Keeps the first 19 characters and trims trailing white
                                    // space, which an empty char array selects; a value shorter
                                    // than 19 characters, say 12, throws
                                    // ArgumentOutOfRangeException, which is handled below.
                                    dateText = propStr.Substring(0,19).TrimEnd(new char[] {});
                                    // Parsed with the invariant culture and rewritten in the
                                    // mitigation status format, so the output does not depend on
                                    // the server locale.
                                    date = DateTime.Parse(dateText, CultureInfo.InvariantCulture).ToString(Constants.MitigationStatusDateFormat, CultureInfo.InvariantCulture);                                    
                                    formattedString.AppendLine(Constants.HtmlBoldStartTag + keyValuePair.Value + Constants.HtmlColonWithSpace + Constants.HtmlBoldEndTag + HttpUtility.HtmlEncode(date));
                                    formattedString.Append(Constants.HtmlBreakTag);
                                }
                                else if (keyValuePair.Value.Equals(Constants.Comment))
                                {
                                    formattedString.AppendLine(Constants.HtmlBoldStartTag + keyValuePair.Value + Constants.HtmlColonWithSpace + Constants.HtmlBoldEndTag + HttpUtility.HtmlEncode(propStr));
                                    // A horizontal rule follows each comment and separates
                                    // consecutive entries.
                                    formattedString.AppendLine(Constants.HtmlHorizontalLineTag);
                                }                           
                            }
                            else
                            {
                                formattedString.AppendLine(HttpUtility.HtmlEncode(propStr));
                            }
                        }
                        formattedString.Append(Constants.HtmlParagraphEndTag);
                    }
                    formattedString.Append(Constants.HtmlBodyEndTag);
                    formattedString.Append(Constants.HtmlEndTag);
                }
                catch (ArgumentOutOfRangeException exception)
                {
                    // Only out-of-range errors are caught here; the text built so far is still
                    // returned, without the closing body and html tags.
                    Logger.Error(exception.Message);
                    Logger.Error(exception.StackTrace);
                }
            }
            return formattedString.ToString();
        }
    }
}
