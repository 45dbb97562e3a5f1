/*
 * Declares the XML shape of a drag-and-drop response: a message root whose repeated
 * responseDragAndDropMessage children each carry an action, a name, a location, two sizes and a
 * directory flag, in that element order.
 */
using System;
using System.Xml.Serialization;

namespace RPCHostDnDUtility
{
    /// <remarks/>
    [Serializable()]
    [XmlType(AnonymousType=true)]
    [XmlRoot(ElementName="message")]
    public partial class RPCCommandResponseDragAndDrop {

        /// <summary>
        /// Each array item is written as its own responseDragAndDropMessage element directly under
        /// message, with no element wrapping the list.
        /// </summary>
        private ResponseDragAndDropMessage[] itemsField;
        
        /// <remarks/>
        [XmlElement("responseDragAndDropMessage", Order=0)]
        public ResponseDragAndDropMessage[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }

    /// <remarks/>
    [Serializable()]
    [XmlType(AnonymousType=true)]
    [XmlRoot("responseDragAndDropMessage")]
    public partial class ResponseDragAndDropMessage {
        
        /// <summary>
        /// Because Order is set on these members, XmlSerializer requires Order on every element
        /// member of the class, so any new member needs its own Order value.
        /// </summary>
        private long actionField;
        
        private string nameField;
        
        private string locationField;
        
        private long filesizeInBytesField;

        private long compressedSizeField;

        /// <summary>
        /// isDir is a long, not a bool, so the XML text must be an integer; text such as true fails
        /// to deserialize.
        /// </summary>
        private long isDirField;

        /// <remarks/>
        [XmlElement(Order=0)]
        public long action {
            get {
                return this.actionField;
            }
            set {
                this.actionField = value;
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=1)]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=2)]
        public string location {
            get {
                return this.locationField;
            }
            set {
                this.locationField = value;
            }
        }
        
        /// <remarks/>
        [XmlElement(Order=3)]
        public long filesizeInBytes {
            get {
                return this.filesizeInBytesField;
            }
            set {
                this.filesizeInBytesField = value;
            }
        }

        /// <remarks/>
        [XmlElement(Order = 4)]
        public long compressedSize
        {
            get
            {
                return this.compressedSizeField;
            }
            set
            {
                this.compressedSizeField = value;
            }
        }

        /// <remarks/>
        [XmlElement(Order = 5)]
        public long isDir
        {
            get
            {
                return this.isDirField;
            }
            set
            {
                this.isDirField = value;
            }
        }
    }
}
