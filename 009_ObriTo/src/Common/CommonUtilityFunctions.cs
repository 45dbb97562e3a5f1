using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using WebSocketSharp;
namespace ObriTo.Common
{
    public class CommonUtilityFunctions
    {
        /// <summary>
        /// Serialises AddToHostDescriptionXML and ReadHostDescriptionsXML over the host file.
        /// WriteHostDescriptionsXML takes no lock of its own and runs under it only when called
        /// from AddToHostDescriptionXML.
        /// </summary>
        public static readonly Object _lockObject = new Object();
        /// <summary>
        /// Dims the parent to 70% opacity and blocks its input while the box is up, then restores
        /// both. Always returns true, and a null parent is allowed.
        /// </summary>
        public static bool ShowMsgBox(Window parent, string displayString, int displayType = 1, string header = "")
        {
            RPCMessageBox box = new RPCMessageBox(displayString, displayType, header);
            if (parent != null)
            {
                if (parent.WindowState == WindowState.Minimized)
                {
                    parent.Opacity = 0.7;
                    parent.IsHitTestVisible = false;
                }
                else
                {
                    parent.Opacity = 0.7;
                    parent.IsHitTestVisible = false;
                }
            }
            // The parent is restored only after this call returns, so it stays dimmed for as long
            // as ShowInWindow blocks.
            RPCMessageBox.ShowInWindow(parent, box, () => box.ShowHandlerDialog(displayString, displayType, header));
            if (parent != null)
            {
                parent.Opacity = 1;
                parent.IsHitTestVisible = true;
            }
            return true;
        }

        public static bool ShowMsgBoxWithNote(Window parent, string displayString,string note, int displayType = 1, string header = "")
        {
            new RPCMessageBox(displayString, note, displayType, header);
            if (parent != null)
            {
                if (parent.WindowState == WindowState.Minimized)
                {
                    parent.Opacity = 0.7;
                    parent.IsHitTestVisible = false;
                }
                else
                {
                    parent.Opacity = 0.7;
                    parent.IsHitTestVisible = false;
                }
            }
            if (parent != null)
            {
                parent.Opacity = 1;
                parent.IsHitTestVisible = true;
            }
            return true;
        }

        public static bool UpgradeForMaxHostReached(Window parent)
        {
            new RPCMessageBox(1);
            if (parent != null)
            {
                if (parent.WindowState == WindowState.Minimized)
                {
                    parent.Opacity = 0.7;
                    parent.IsHitTestVisible = false;
                }
                else
                {
                    parent.Opacity = 0.7;
                    parent.IsHitTestVisible = false;
                }
            }
            if (parent != null)
            {
                parent.Opacity = 1;
                parent.IsHitTestVisible = true;
            }
            return true;
        }

        public static bool AboutCalvaBex(Window parent)
        {
            new RPCMessageBox(2);
            if (parent != null)
            {
                if (parent.WindowState == WindowState.Minimized)
                {
                    parent.Opacity = 0.7;
                    parent.IsHitTestVisible = false;
                }
                else
                {
                    parent.Opacity = 0.7;
                    parent.IsHitTestVisible = false;
                }
            }
            bool retVal = true;
            if (parent != null)
            {
                parent.Opacity = 1;
                parent.IsHitTestVisible = true;
            }
            return retVal;
        }

        /// <summary>
        /// The INI value has the form "&lt;date&gt;_&lt;days&gt;". Returns true when date plus days
        /// is today or earlier. The out value receives the days part, and only when the date
        /// parses. A value without '_' or with non-numeric days throws.
        /// </summary>
        public static bool ReadDateFromIni(out string selectedPrevoiusDate)
        {
            bool isEqual = false;
            selectedPrevoiusDate = string.Empty;
            var ini = new IniFile("RPCSettings.ini");
            var value = ini.Read("UpdateDate", "DesktopIconClick");
            if (!string.IsNullOrEmpty(value))
            {
                var dateAndTime = value.Split('_');
                DateTime iniTime;
                if (DateTime.TryParse(dateAndTime[0], out iniTime))
                {
                    var time = iniTime.AddDays(Convert.ToInt32(dateAndTime[1]));
                    var iniDate = time.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                    var currDate = DateTime.Now.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture);
                    // yyyyMMdd read as an integer orders the same way as the calendar, so this is
                    // a "due on or before today" test.
                    if (Convert.ToInt32(iniDate) == Convert.ToInt32(currDate) || Convert.ToInt32(iniDate) < Convert.ToInt32(currDate))
                    {
                        isEqual = true;
                    }
                    selectedPrevoiusDate = dateAndTime[1];
                }
            }
            return isEqual;
        }

        /// <summary>
        /// Returns the text after the last '=' in the first comma-separated item containing
        /// "versionNumber=". For example, "{name=x, versionNumber=2.1.0}" gives "2.1.0". Any
        /// failure is logged and yields an empty string.
        /// </summary>
        public static string GetRPCVersion(string url)
        {
            RPCSuiteLog.WriteLogFile("Version check start");
            string version = string.Empty;
            try
            {
                var httpRequest = (HttpWebRequest)WebRequest.Create(url);
                // 12000 ms, that is 12 seconds, for the request.
                httpRequest.Timeout = 12000;
                var httpResponse = (HttpWebResponse)httpRequest.GetResponse();
                var dataStream = httpResponse.GetResponseStream();
                var encode = System.Text.Encoding.GetEncoding("utf-8");
                var ReadStream = new StreamReader(dataStream, encode);
                var readString = ReadStream.ReadToEnd();
                RPCSuiteLog.WriteLogFile("version from web: " + readString);
                // The body is split on commas after its outer braces are trimmed, so a value that
                // itself contains a comma is cut at that comma.
                var jsonResponse = readString.Trim().TrimStart('{').TrimEnd('}').Split(',');
                var strVersion = string.Empty;
                foreach (var item in jsonResponse)
                {
                    if (item.IndexOf("versionNumber=") > -1)
                    {
                        strVersion = item;
                        break;
                    }
                }
                version = string.Empty;
                if (!string.IsNullOrEmpty(strVersion.Trim()))
                {
                    int lastIndex = strVersion.LastIndexOf("=");
                    if (lastIndex > -1)
                    {
                        version = strVersion.Substring(lastIndex + 1);
                    }
                }
                httpResponse.Close();
                ReadStream.Close();
            }
            catch (Exception e)
            {
                RPCSuiteLog.WriteLogFile("Exception in - GetRPCVersion --- " + e.Message);
            }
            return version;
        }

        /// <summary>
        /// Rebuilds the current user's host list and rewrites the file. Other hosts are kept as
        /// stored. A host with the same trimmed name gets the new password, or is dropped when
        /// Password is empty. A new host is appended only with a non-empty password. Each entry is
        /// "hostname|base64(UTF-8 password)".
        /// </summary>
        public static void AddToHostDescriptionXML(string HostDes, string Password)
        {
            lock (_lockObject)
            {
                var ini = new IniFile("RPCSettings.ini");
                var mList = new List<string>();
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, DTDs and external entities are not fetched while loading.
                    doc.XmlResolver = null;
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        doc.Load(App.dataPath + "HostDescriptions.xml");
                        var nodeList = doc.SelectNodes("/CalvaBex");

                        var sNode = nodeList[0];

                        var un = ini.Read("Username", "DesktopIconClick");
                        // The user's element name is the base64 of the UTF-8 username passed
                        // through XmlConvert.EncodeName. Base64 may contain '+', '/' and '=',
                        // which are not legal in names; for example, '+' becomes "_x002B_".
                        var bs64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(un));
                        bs64 = System.Xml.XmlConvert.EncodeName(bs64);
                        var uNode = sNode.SelectSingleNode(bs64);
                        var isSame = false;
                        if ((uNode != null) && (uNode.HasChildNodes))
                        {
                            foreach (XmlNode childNodes in uNode.ChildNodes)
                            {
                                // Only entries carrying exactly Hostname and Hostkey count. The
                                // attribute-less NoHosts placeholder is skipped here.
                                if (childNodes.Attributes.Count == 2)
                                {
                                    var data = string.Empty;
                                    // Ordinal, case-sensitive match on trimmed names.
                                    if (HostDes.Trim() == childNodes.Attributes.GetNamedItem("Hostname").Value.Trim())
                                    {
                                        // With an empty password, isSame is still set and data
                                        // stays empty, so the host is removed and not re-added
                                        // below.
                                        if (!string.IsNullOrEmpty(Password))
                                        {
                                            var base64String = Convert.ToBase64String(System.Text.Encoding.

                                            UTF8.GetBytes(Password), Base64FormattingOptions.None);
                                            data = HostDes.Trim() + "|" + base64String;
                                        }
                                        isSame = true;
                                    }
                                    else
                                    {
                                        // Other hosts' keys are copied as already-encoded base64,
                                        // not encoded again.
                                        if (!string.IsNullOrEmpty(childNodes.Attributes.GetNamedItem("Hostkey").Value.Trim()))
                                        {
                                            data = childNodes.Attributes.GetNamedItem("Hostname").Value.Trim() + "|" + childNodes.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(data))
                                    {
                                        mList.Add(data);
                                    }
                                }
                            }
                        }
                        if (!isSame)
                        {
                            if (!string.IsNullOrEmpty(Password))
                            {
                                var base64String = Convert.ToBase64String(System.Text.Encoding.

                                        UTF8.GetBytes(Password), Base64FormattingOptions.None);
                                mList.Add(HostDes.Trim() + "|" + base64String);
                            }
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Password))
                        {
                            var base64String = Convert.ToBase64String(System.Text.Encoding.

                                        UTF8.GetBytes(Password), Base64FormattingOptions.None);
                            mList.Add(HostDes.Trim() + "|" + base64String);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any read failure leaves the file untouched, because the write below is never
                    // reached.
                    return;
                }
                try
                {
                    WriteHostDescriptionsXML(mList);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Each list entry must be "hostname|key". The part before the first '|' becomes Hostname
        /// and the part after it becomes Hostkey.
        /// </summary>
        public static void WriteHostDescriptionsXML(List<string> hDList)
        {
            var xmlPath = App.dataPath + "\\HostDescriptions.xml";
            var ini = new IniFile("RPCSettings.ini");
            var userName = ini.Read("Username", "DesktopIconClick");
            var bs64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(userName));
            bs64 = System.Xml.XmlConvert.EncodeName(bs64);
            // Keep the other users' nodes; a file that can't be read is left as it is.
            var oldDoc = new XmlDocument();
            oldDoc.XmlResolver = null;
            if (File.Exists(xmlPath))
            {
                oldDoc.Load(xmlPath);
            }
            // The delete comes after oldDoc is loaded, so the other users' nodes survive in memory
            // and are written back below.
            try
            {

                if (File.Exists(xmlPath))
                {
                    File.Delete(xmlPath);
                }
            }
            catch (Exception)
            {
            }
            try
            {
                XmlTextWriter xmlWriter = new XmlTextWriter(xmlPath, System.Text.Encoding.UTF8);
                xmlWriter.Formatting = Formatting.Indented;
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("CalvaBex");
                foreach (XmlNode otherUser in oldDoc.SelectNodes("/CalvaBex/*"))
                {
                    // Only the current user's old node is dropped, to be replaced by the one built
                    // from hDList. Every other user's node is copied verbatim.
                    if (otherUser.Name != bs64)
                    {
                        otherUser.WriteTo(xmlWriter);
                    }
                }
                xmlWriter.WriteStartElement(bs64);

                foreach (var item in hDList)
                {
                    var arrData = item.Split('|');
                    xmlWriter.WriteStartElement("HostDesc");
                    xmlWriter.WriteAttributeString("Hostname", arrData[0]);
                    xmlWriter.WriteAttributeString("Hostkey", arrData[1]);
                    xmlWriter.WriteEndElement();
                }
                // An empty list still produces a child element, and it has no attributes so
                // readers skip it.
                if (hDList.Count == 0)
                {
                    xmlWriter.WriteStartElement("NoHosts");
                    xmlWriter.WriteEndElement();
                }
                // The first call closes the user element and the second closes the root.
                xmlWriter.WriteEndElement();                
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                xmlWriter.Flush();
                xmlWriter.Close();
            }
            catch (Exception)
            {
            }
                        
        }

        /// <summary>
        /// Fills hostname to decoded password for the current user. The dictionary is empty when
        /// the file is missing. A duplicate hostname or invalid base64 throws inside the try, which
        /// leaves only the entries read before it.
        /// </summary>
        public static void ReadHostDescriptionsXML(out Dictionary<string, string> HostDic)
        {
            lock (_lockObject)
            {
                HostDic = new Dictionary<string, string>();
                var ini = new IniFile("RPCSettings.ini");

                var userName = ini.Read("Username", "DesktopIconClick");
                var bs64 = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(userName));
                bs64 = System.Xml.XmlConvert.EncodeName(bs64);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    if (File.Exists(App.dataPath + "HostDescriptions.xml"))
                    {
                        doc.Load(App.dataPath + "HostDescriptions.xml");
                        var nodeList = doc.SelectNodes("/CalvaBex");
                        var hostNameXML = string.Empty;
                        var hostKeyXML = string.Empty;

                        var sNode = nodeList[0];

                        var uNode = sNode.SelectSingleNode(bs64);

                        if ((uNode != null) && (uNode.HasChildNodes))
                        {
                            foreach (XmlNode childNodes in uNode.ChildNodes)
                            {
                                if (childNodes.Attributes.Count == 2)
                                {
                                    hostNameXML = childNodes.Attributes.GetNamedItem("Hostname").Value.Trim();
                                    hostKeyXML = childNodes.Attributes.GetNamedItem("Hostkey").Value.Trim();
                                    if (!string.IsNullOrEmpty(hostKeyXML))
                                    {
                                        byte[] base64EncodedBytes = Convert.FromBase64String(hostKeyXML);
                                        HostDic.Add(hostNameXML, System.Text.Encoding.UTF8.GetString(base64EncodedBytes));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }

    /// <summary>
    /// Drops the last ':' and everything after it, so "PC01:3389" becomes "PC01". Non-string values
    /// pass through unchanged, and the converter is one-way.
    /// </summary>
    [ValueConversion(typeof(string), typeof(string))]
    class MachineNameConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = value as string;

            if (str != null)
            {
                int i = str.LastIndexOf(":");
                if (i != -1)
                    str = str.Substring(0, i);
                return str;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Visible becomes Hidden, so the element keeps its layout space. Hidden or Collapsed becomes
    /// Visible. Other target types get the value back unchanged.
    /// </summary>
    [ValueConversion(typeof(Visibility), typeof(Visibility))]
    class InverseVisiblityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(Visibility))
            {
                var val = (Visibility)value;
                if (val == Visibility.Collapsed || val == Visibility.Hidden)
                {
                    val = Visibility.Visible;
                }
                else
                {
                    val = Visibility.Hidden;
                }
                return val;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Same as InverseVisiblityConverter, except Visible becomes Collapsed, so the element gives up
    /// its layout space.
    /// </summary>
    [ValueConversion(typeof(Visibility), typeof(Visibility))]
    class InverseVisiblityConverter2 : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType == typeof(Visibility))
            {
                var val = (Visibility)value;
                if (val == Visibility.Collapsed || val == Visibility.Hidden)
                {
                    val = Visibility.Visible;
                }
                else
                {
                    val = Visibility.Collapsed;
                }
                return val;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }    
}
