/*
 * Declares the XML shapes for a clipboard-data request: a message root holding one empty
 * getClipboardDataMessage element, plus an empty root type for a standalone request.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using System.Xml;
using System.Xml.Serialization;

namespace RPCHostDnDUtility
{
    [XmlRoot("GetClipboardDataMessage")]
    public partial class RPCCommandGetClipboardData
    {
    }


    [XmlRoot(ElementName="message")]
    public partial class RPCMessageClipboard
    {

        /// <summary>
        /// When this is left null, XmlSerializer writes no child element, so an empty instance is
        /// needed to produce the element.
        /// </summary>
        private GetClipboardDataMessage getClipboardDataMessageField;
        
        /// <remarks/>
        [XmlElement("getClipboardDataMessage", Order=0)]
        public GetClipboardDataMessage GetClipboardDataMessage {
            get {
                return this.getClipboardDataMessageField;
            }
            set {
                this.getClipboardDataMessageField = value;
            }
        }
    }

    /// <remarks/>
    [Serializable()]
    [XmlType(AnonymousType=true)]
    [XmlRoot("getClipboardDataMessage")]
    public partial class GetClipboardDataMessage {
    }
}
