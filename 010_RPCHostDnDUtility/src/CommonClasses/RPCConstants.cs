/*
 * Holds command codes exchanged with the viewer as 4-byte integers, and the list of extensions
 * sent without compression.
 */
using System.Windows;

namespace RPCHostDnDUtility.CommonClasses
{
    public class RPCConstants
    {
        public const long ZERO = 0;

        public const int RPC_FT_CMD_CREATE_NEW_FOLDER = 1;
        public const int RPC_FT_CMD_GET_SUB_ITEMS = 6;
        public const int RPC_FT_FILEPATHEXISTS_CHECK = 56;
        public const int RPC_DD_CMD_DROP = 60;
        public const int RPC_DD_CMD_DROP_FOLDER = 62;
        public const int RPC_FT_CMD_PROTOCOL = 223;
        public const int RPC_FT_CMD_OSTYPE = 224;


        public const int RPC_FT_CMD_CREATE_NEW_FOLDER_SUCCESS = 11;
        public const int RPC_FT_CMD_CREATE_NEW_FOLDER_FAILED = 12;

        #region host_viewer_file_or_folder_download_related_constants
        public const int RPC_FT_CMD_BACKUP = 16;
        public const int RPC_FT_CMD_FULL_BACKUP = 17;
        /// <summary>
        /// Download acknowledgements; CFTSubSet matches on the upload values 23 and 24 below, not
        /// on these.
        /// </summary>
        public const int RPC_FT_CMD_UPLOAD_ACK_ALREADY_EXISTS = 18;
        public const int RPC_FT_CMD_UPLOAD_ACK_END = 19;

        public const int RPC_FT_CMD_LOOP_COMPLETE = 53;
        public const int RPC_FT_CMD_FULL_BACKUP_COMPLETE = 41;

        public const int RPC_FT_CMD_CLOSE = 37;
        #endregion
        #region host_viewer_file_or_folder_upload_related_constants
        public const int RPC_HFT_CMD_BACKUP = 21;
        public const int RPC_HFT_CMD_FULL_BACKUP = 22;
        public const int RPC_HFT_CMD_H2VBACKUP = 42;
        public const int RPC_HFT_CMD_H2VSKIP_DELETED = 46;
        public const int RPC_HFT_CMD_FT_END = 52;
        public const int RPC_HFT_CMD_UPLOAD_ACK_ALREADY_EXISTS = 23;
        public const int RPC_HFT_CMD_UPLOAD_ACK_END = 24;
        /// <summary>
        /// get_upload_list_ack treats this like UPLOAD_ACK_END and stops reading acknowledgements.
        /// </summary>
        public const int RPC_HFT_CMD_STOPTRANSFER = 39;
        #endregion

        #region EXCLUDING_EXTNSIONS
        /// <summary>
        /// Each entry ends with "|", and lookups search for the extension plus "|" as a
        /// case-sensitive substring. That is why both cases are listed for some extensions, and why
        /// an extension missing here, such as .png, is compressed. An empty extension matches too,
        /// since the string contains "|".
        /// </summary>
        public static string EXCLUDE_EXTN = ".zip|.ZIP|.rar|.RAR|.jpeg|.exe|.JPEG|.jpg|.EXE|.JPG|" +
                ".apk|.001|.asec|.z01|.zab|.002|.isz|.jar|.iwa|.ipa|.pak|.xap|.b1|.webarchive|.cso|" +
                ".003|.7z.001|.dlc|.cbr|.part1.rar|.egg|.arc|.tgz|.air|.edz|.xsn|.7z|.ace|.ex_|.004|" +
                ".djprojects|.ndf|.hqx|.wmz|.7z.002|.as4a|.pkg|.z02|.tar-z|.ppt|.r70|.xxl|.7z.010|.pdf|.PDF|";

        #endregion
    }
}
