/*
 * Declares the XML shape of a file-list response: a list_response_message root holding one
 * list_summary element and any number of list_detail_entry elements. Every leaf value stays a
 * string, including sizes, dates and the directory flag. The serializer therefore checks no
 * format, and callers convert the values themselves. Summary and entry children carry no explicit
 * names, so their element names are the property names.
 */
using System;
using System.Xml.Serialization;


namespace RPCHostDnDUtility
{
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.Xml.Serialization.XmlRootAttribute(ElementName = "list_response_message", IsNullable = false)]
    public partial class rpc_file_list_response_message
    {
        /// <summary>
        /// Filled from the single list_summary element; if that element is absent from the XML,
        /// this stays null.
        /// </summary>
        private rpc_file_list_summary summaryField;

        /// <summary>
        /// Each list_detail_entry element becomes one array item; the property name source does not
        /// appear in the XML.
        /// </summary>
        private rpc_file_list_detail_entry[] sourceField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("list_summary", Order = 0)]
        public rpc_file_list_summary summary
        {
            get
            {
                return this.summaryField;
            }
            set
            {
                this.summaryField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("list_detail_entry", Order = 1)]
        public rpc_file_list_detail_entry[] source
        {
            get
            {
                return this.sourceField;
            }
            set
            {
                this.sourceField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class rpc_file_list_summary
    {
        /// <summary>
        /// Backing fields are named differently from their properties. Only property names such as
        /// namesList reach the XML, so renaming a property changes the element it reads and writes.
        /// </summary>
        private string namesField;

        private string sizesField;

        private string dateTimesField;

        private string sourceIdField;

        /// <remarks/>
        public string namesList
        {
            get
            {
                return this.namesField;
            }
            set
            {
                this.namesField = value;
            }
        }

        /// <remarks/>
        public string sizesList
        {
            get
            {
                return this.sizesField;
            }
            set
            {
                this.sizesField = value;
            }
        }

        /// <remarks/>
        public string dateTimesList
        {
            get
            {
                return this.dateTimesField;
            }
            set
            {
                this.dateTimesField = value;
            }
        }

        /// <remarks/>
        public string sourceId
        {
            get
            {
                return this.sourceIdField;
            }
            set
            {
                this.sourceIdField = value;
            }
        }
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public partial class rpc_file_list_detail_entry
    {
        private string nameField;

        /// <summary>
        /// isDir, dateTime and size are strings, unlike the long fields of the drag-and-drop
        /// response, so a value that is not a number deserializes without error.
        /// </summary>
        private string isDirField;

        private string dateTimeField;

        private string sizeField;

        /// <remarks/>
        public string name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        public string isDir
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

        /// <remarks/>
        public string dateTime
        {
            get
            {
                return this.dateTimeField;
            }
            set
            {
                this.dateTimeField = value;
            }
        }

        /// <remarks/>
        public string size
        {
            get
            {
                return this.sizeField;
            }
            set
            {
                this.sizeField = value;
            }
        }
    }
}
