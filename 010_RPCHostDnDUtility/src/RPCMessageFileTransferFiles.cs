using System;
using System.Xml.Serialization;

namespace RPCHostDnDUtility
{
    /// <remarks/>
    [XmlRoot("message")]
    public partial class RPCMessageFileTransferFiles {
        
        /// <remarks/>
        [XmlElement("outgoingTransfer", Order = 0)]
        public RPCMessageFileTransferFilesOutgoingTransfer outgoingTransfer;

        /// <remarks/>
        [SerializableAttribute()]
        [XmlType(AnonymousType = true)]
        [XmlRoot("outgoingTransfer")]
        public partial class RPCMessageFileTransferFilesOutgoingTransfer {
            
            /// <remarks/>
            [XmlElement(Order = 0)]
            public string message_id;
            
            /// <remarks/>
            [XmlElement(Order = 1)]
            public string location;
            
            /// <remarks/>
            [XmlElement("file", Order = 2)]
            public RPCMessageFileTransferFilesOutgoingTransferFile[] files;

            /// <remarks/>
            [SerializableAttribute()]
            [XmlType(AnonymousType = true)]
            [XmlRoot("file")]
            public partial class RPCMessageFileTransferFilesOutgoingTransferFile {

                /// <remarks/>
                [XmlElement("no", Order = 0)]
                public uint no;
                
                /// <remarks/>
                [XmlElement(Order = 1)]
                public string name;
                    
                /// <remarks/>
                [XmlElement(Order = 2)]
                public uint size;
            }
        }
    }
}
