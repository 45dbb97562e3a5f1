/*
 * Declares the XML shape of a version request: a message root with no namespace holding any number
 * of empty getVersionMessage elements. Several classes in this program map the same message root,
 * so the serializer type chosen by the caller, not the root name, decides which shape is read.
 */
using System;
using System.Windows;
using System.Xml.Serialization;

namespace RPCHostDnDUtility
{

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute("message", Namespace = "", IsNullable = false)]
    public partial class message
    {
        /// <summary>
        /// Each array item is written as one empty getVersionMessage element; a null or empty array
        /// writes a message with no children.
        /// </summary>
        private GetVersionMessage[] itemsField;
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("getVersionMessage", Order = 0)]
        public GetVersionMessage[] Items
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute("getVersionMessage", Namespace = "", IsNullable = false)]
    public partial class GetVersionMessage
    {
    }
}
