/*
 * Saves a user's sign-in and host settings to RPCSettings.ini and sets one machine policy value in
 * the registry. StoreUserData writes into one of two sections, chosen by the instant-access flag.
 * It stores the passwords as Base64 text made by the private helper. It then updates the shared
 * ServiceType and ServiceStarted values under General Settings so they record which of the two
 * modes is on. SetCADPermission is independent and works only on the registry.
 */
using System;
using System.Text;
using Microsoft.Win32;

namespace ObriTo
{
    /// <summary>
    /// Class to store the registry values..
    /// </summary>
    class RPCRegitryAPIs
    {
        /// <summary>
        /// Shared by every call; StoreUserData both reads and writes General Settings through it,
        /// so the ServiceType it reads is the one left by the previous save.
        /// </summary>
        private IniFile ini = new IniFile("RPCSettings.ini");
      
        //Encode the user credentials..

        private void EncryptPasswords(string plainPwd, ref string encPwd)
        {
            byte[] credBytes;

            // Turns the text into UTF-8 bytes and then into Base64 with no line breaks, returned
            // through encPwd; e.g. "ab" gives the bytes 0x61 0x62 and the text "YWI=". A null
            // plainPwd makes GetBytes throw.
            credBytes = UTF8Encoding.UTF8.GetBytes(plainPwd);
            encPwd =  Convert.ToBase64String(credBytes, Base64FormattingOptions.None);          
        }
      
        //Store the Username, password, HostID..

        public void StoreUserData(string username, string password, string hostdesc, string hostKey, string hostID, bool rememberMe,bool isNewUser,string scriptHostDesc,bool bInstantAccess,bool disable=false, string client_signature = "")
        {
            string eKey = "";
            // Instant access keeps its own section, so both modes' values can sit side by side;
            // e.g. bInstantAccess true writes Username into RegSettings Instant.
            string section = "RegSettings";
            if (bInstantAccess)
            {
                section = "RegSettings Instant";
            }

            ini.Write("Username", username,section);

            // The signature is kept only for instant access and only when one was passed; the
            // default empty string leaves any earlier Sig unchanged.
            if (bInstantAccess && client_signature != string.Empty)
            {
                ini.Write("Sig", client_signature, section);
            }

            string e_val = "";
            EncryptPasswords(password, ref e_val);
            // Trim is called on scriptHostDesc, so it must not be null; blank or whitespace values
            // are not written and leave any earlier entry in place.
            if (scriptHostDesc.Trim() != string.Empty)
            {
                ini.Write("ScriptHostDesc", scriptHostDesc,section);
            }
            // The encoded login password is written only for instant access; a regular save stores
            // the username but no password.
            if (bInstantAccess)
            {
                ini.Write("Password", e_val,section);
            }
            ini.Write("Host Description", hostdesc,section);
               
            EncryptPasswords(hostKey, ref eKey);
            ini.Write("Access Password", eKey,section);

            if (isNewUser)
            {
                ini.Write("DynamicExchangeRequired", "true",section);
            }
            else
            {
                ini.Write("DynamicExchangeRequired", "false",section);
            }

            // Any Remember Me entry is removed on every save, and a failure here is ignored so the
            // remaining values are still written.
            try
            {
                ini.DeleteKey("Remember Me",section);
            }
            catch (Exception e)
            {
                
            }
            // For regular use, HostId goes to the section whose name is the Username value of the
            // DesktopIconClick section, not to RegSettings.
            if (bInstantAccess)
            {
                ini.Write("HostId", hostID, "RegSettings Instant");
            }
            else
            {
                ini.Write("HostId", hostID, ini.Read("Username", "DesktopIconClick"));
            }
            // ServiceType acts as a two-bit set: 1 means instant on, 2 regular on, 3 both, 0 none.
            // Enabling instant with the service started keeps regular if it was on (2 or 3 gives
            // 3, anything else gives 1); if the service is not started it becomes 1. Disabling
            // instant turns 3 into 2; any other value gives 0 and also sets ServiceStarted to 0.
            if (bInstantAccess)
            {
                if (disable == false)
                {
                    if (ini.Read("ServiceStarted", "General Settings") == "1")
                    {
                        if (ini.Read("ServiceType", "General Settings").Trim() == "2" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                        {

                            ini.Write("ServiceType", "3", "General Settings");
                        }
                        else
                        {
                            ini.Write("ServiceType", "1", "General Settings");
                        }
                    }
                    else
                    {
                        ini.Write("ServiceType", "1", "General Settings");
                    }
                }
                else
                {
                    if (ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        ini.Write("ServiceType", "2", "General Settings");
                    }
                    else
                    {
                        ini.Write("ServiceType", "0", "General Settings");
                        ini.Write("ServiceStarted", "0", "General Settings");
                    }
                }

            }
            else
            {

                // Mirror of the instant branch with the roles swapped: e.g. enabling regular while
                // ServiceStarted is 1 and ServiceType is 1 gives 3, and disabling regular from 3
                // leaves 1.
                if (disable == false)
                {
                    if (ini.Read("ServiceStarted", "General Settings") == "1")
                    {
                        if (ini.Read("ServiceType", "General Settings").Trim() == "1" || ini.Read("ServiceType", "General Settings").Trim() == "3")
                        {
                            ini.Write("ServiceType", "3", "General Settings");
                        }
                        else
                        {
                            ini.Write("ServiceType", "2", "General Settings");
                        }
                    }
                    else
                    {
                        ini.Write("ServiceType", "2", "General Settings");
                    }
                }
                else

                {
                    if (ini.Read("ServiceType", "General Settings").Trim() == "3")
                    {
                        ini.Write("ServiceType", "1", "General Settings");
                    }
                    else
                    {
                        ini.Write("ServiceType", "0", "General Settings");
                        ini.Write("ServiceStarted", "0", "General Settings");
                    }
                }
            }

        }
        /// <summary>
        /// Opens the HKLM System policies key for writing, creates a subkey named
        /// SoftwareSASGeneration and sets a value of the same name on the key to the DWORD 1. If
        /// the key is missing nothing is done. Writing under HKLM needs administrator rights;
        /// without them, or on any other exception, the error is swallowed and the caller is not
        /// told.
        /// </summary>
        public void SetCADPermission()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (key != null)
                {
                    key.CreateSubKey("SoftwareSASGeneration", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    key.SetValue("SoftwareSASGeneration", 1);
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
