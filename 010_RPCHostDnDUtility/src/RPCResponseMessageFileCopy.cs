using System;
using System.Xml.Serialization;

namespace RPCHostDnDUtility
{
    /// <remarks/>
    [XmlRoot("upload_response_message")]
    public partial class RPCResponseMessageFileCopy {

        /// <remarks/>
        [XmlElement(Order = 0)]
        public string message_id;
        
        /// <remarks/>
        [XmlElement(Order = 1)]
        public string status;
        
        /// <remarks/>
        [XmlElement(Order = 2)]
        public string totalFolderSize;

        /// <remarks/>
        [XmlElement(Order=3)]
        public string totalFolderSizeCompressed;
        
        /// <remarks/>
        [XmlElement("file_info", Order = 4)]
        public RPCResponseMessageFileCopy_file_info[] file_infos;

        /// <remarks/>
        [SerializableAttribute()]
        [XmlType(AnonymousType = true)]
        [XmlRoot(ElementName = "file_info", IsNullable=false)]
        public partial class RPCResponseMessageFileCopy_file_info {
            
            /// <remarks/>
            [XmlElement(Order = 0)]
            public long szCompressed;
            
            /// <remarks/>
            [XmlElement(Order = 1)]
            public string FileName;
            
            /// <remarks/>
            [XmlElement(Order = 2)]
            public long szUncompressed;
        }
    }
}
