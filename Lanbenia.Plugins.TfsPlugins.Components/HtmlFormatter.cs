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
        private static readonly Logger Logger = new Logger(typeof (HtmlFormatter));

        /// <summary>
        /// Static method to convert the <paramref name="instance"/> and associated <paramref name="fields"/> to an HTML string
        /// </summary>
        public static string Format(object instance, IDictionary<string, string> fields)
        {
            var formattedString = new StringBuilder();
            if (instance != null && fields != null)
            {
                try
                {
                    formattedString.Append("<html>");
                    formattedString.Append("<head>");
                    formattedString.Append("<style>");
                    formattedString.Append("pre { font-family: Segoe UI,Tahoma,Arial,Verdana;color: #000;font-size: 12px;}");
                    formattedString.Append("span {display:inline;text-align:center;padding:2px;background-color:#4A6785;color:#FFFFFF;white-space:pre;}");
                    formattedString.Append("</style>");
                    formattedString.Append("</head>");
                    formattedString.Append("<body>");
                    string cweString;
                    string cweName;
                    System.Reflection.PropertyInfo cwePJobId;
                    string sline;
                    System.Reflection.PropertyInfo srcLine;
                    string sSrcLine;
                    string sstring;
                    string date;

                    foreach (KeyValuePair<string, string> keyValuePair in fields)
                    {
                        formattedString.Append("<p>");
                        var propertyInfo = instance.GetType().GetProperty(keyValuePair.Key);
                        if (propertyInfo != null)
                        {
                            var propStr = string.Empty;
                            if (propertyInfo.GetValue(instance) != null)
                            {
                                propStr = propertyInfo.GetValue(instance).ToString();
                            }
                            if (!string.IsNullOrEmpty(keyValuePair.Value))
                            {
                                formattedString.Append("<pre>");
                                if(keyValuePair.Value.Equals("CWE ID"))
                                {
                                    cweString = string.Empty;
                                    if (instance != null && instance.GetType() != null)
                                    {
                                        cwePJobId = instance.GetType().GetProperty("CategoryName");
                                        if (cwePJobId != null)
                                        {
                                            cweString = cwePJobId.GetValue(instance).ToString();
                                        }
                                    }
                                    cweName = "<span>" + HttpUtility.HtmlEncode(propStr) + "</span>&nbsp;&nbsp;" + HttpUtility.HtmlEncode(cweString);
                                    formattedString.AppendLine("<b>" + keyValuePair.Value + ": </b>" + cweName);
                                    formattedString.Append("<br/>");
                                }
                                else if (keyValuePair.Value.Equals("Severity"))
                                {
                                    formattedString.AppendLine("<b>" + keyValuePair.Value + ": </b>" + "<span>" + HttpUtility.HtmlEncode(propStr) + "</span>");
                                    formattedString.Append("<br/>");
                                }
                                else if (keyValuePair.Value.Equals("Source"))
                                {

                                    sline = string.Empty;
                                    if (instance != null && instance.GetType() != null)
                                    {
                                        srcLine = instance.GetType().GetProperty("LineNumber");
                                        if (srcLine != null)
                                        {
                                            sline = srcLine.GetValue(instance).ToString();
                                        }
                                    }
                                    sSrcLine = propStr + ":" + sline;
                                    formattedString.AppendLine("<b>" + keyValuePair.Value + ": </b>" + HttpUtility.HtmlEncode(sSrcLine));
                                    formattedString.Append("<br/>");
                                }
                                else if (keyValuePair.Value.Equals("Description"))
                                {
                                    formattedString.AppendLine("<b>" + keyValuePair.Value + ": </b>" + propStr);
                                }
                                else if (keyValuePair.Value.Equals("Url") | keyValuePair.Value.Equals("Exploitablity") | keyValuePair.Value.Equals("Remediation") | keyValuePair.Value.Equals("Attack Vector"))
                                {
                                    formattedString.AppendLine("<b>" + keyValuePair.Value + ": </b>" + HttpUtility.HtmlEncode(propStr));
                                    formattedString.Append("<br/>");
                                }
                                formattedString.Append("</pre>");
                                if (keyValuePair.Value.Equals("Reviewer") || keyValuePair.Value.Equals("Action"))
                                {
                                    formattedString.AppendLine("<b>" + keyValuePair.Value + ": </b>" + HttpUtility.HtmlEncode(propStr));
                                    formattedString.Append("<br/>");
                                }
                                else if (keyValuePair.Value.Equals("Date"))
                                {
                                    sstring = propStr.Substring(0,19).TrimEnd(new char[] {});
                                    date = DateTime.Parse(sstring, CultureInfo.InvariantCulture).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);                                    
                                    formattedString.AppendLine("<b>" + keyValuePair.Value + ": </b>" + HttpUtility.HtmlEncode(date));
                                    formattedString.Append("<br/>");
                                }
                                else if (keyValuePair.Value.Equals("Comment"))
                                {
                                    formattedString.AppendLine("<b>" + keyValuePair.Value + ": </b>" + HttpUtility.HtmlEncode(propStr));
                                    formattedString.AppendLine("<hr color='#e6e6e6' size='1'>");
                                }                           
                            }
                            else
                            {
                                formattedString.AppendLine(HttpUtility.HtmlEncode(propStr));
                            }
                        }
                        formattedString.Append("</p>");
                    }
                    formattedString.Append("</body>");
                    formattedString.Append("</html>");
                }
                catch (ArgumentOutOfRangeException exception)
                {
                    Logger.Error(exception.Message);
                    Logger.Error(exception.StackTrace);
                }
            }
            return formattedString.ToString();
        }
    }
}
