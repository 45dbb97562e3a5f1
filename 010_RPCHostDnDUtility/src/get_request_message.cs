using System;
using System.Xml.Serialization;

namespace RPCHostDnDUtility
{
    /// <remarks/>
    [XmlRoot("get_request_message")]
    public partial class get_request_message {
    
        /// <remarks/>
        [XmlElement("file_info", Order = 0)]
        public get_request_message_file_info[] file_infos;

        /// <remarks/>
        [System.SerializableAttribute()]
        [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
        public partial class get_request_message_file_info {
            
            /// <remarks/>
            [XmlElement(Order = 0)]
            public string uid;
            
            /// <remarks/>
            [XmlElement(Order = 1)]
            public string metadata;

            /// <remarks/>
            [XmlElement(Order = 2)]
            public ulong szCompressed;

            /// <remarks/>
            [XmlElement(Order = 3)]
            public string FileName;

            /// <remarks/>
            [XmlElement(Order = 4)]
            public ulong szUncompressed;
        }
    }
}
