using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Drawing.Imaging;
using Microsoft.Office.Interop.Outlook;
using System.IO;
using System.Data;
using System.Runtime.Serialization.Json;


namespace DominoAddin
{
    //This class calls the Recent Contacts function on the IBM Domino server and returns a list
    //of contacts found for the current user.
    //It then encodes these in an NK2 file format so the the recent contacts can be predefined by the
    //add in
   
    public class NK2Writer
    {
        // define constants indicating what bits are set in the PR_OBJECT_TYPE.
        // all contacts in the contacts list are MAPI_MAILUSERs (6) except for distribution lists (8)
        // the ulFlags bit is only set if the message is a distribution list type.
        public const UInt64 MAPI_MAILUSER = 6;
        /// <summary>
        /// The distribution-list object type is 8, two above the mail-user type of 6.
        /// </summary>
        public const UInt64 MAPI_DISTLIST = MAPI_MAILUSER + 2;

        // PR_DISPLAY_TYPE (0x39000003) is DT_MAILUSER (0x00000000) or DT_DISTLIST (0x00000001)
        public const UInt64 DT_MAILUSER = 0x00000000;
        public const UInt64 DT_DISTLIST = 0x00000001;

        private List<System.Collections.Generic.Dictionary<string, string>> nk2data;
        private List<RecentContacts.PersonRecord> personRecords;
        bool invalid = false;

        /// <summary>
        /// The header is followed by a 32-bit entry count. Each entry is a property count and then
        /// properties written by WritePropertyToStream.
        /// </summary>
        private byte[] HEADER_META = new byte[] //File Header
        {
    0x0D, 0xF0, 0xAD, 0xBA, // Signature
    0x0A, 0x00, 0x00, 0x00,
    0x01, 0x00, 0x00, 0x00, // Has to be 1
      // Entry format:
              //   Marker    - MAPI data type or property type tag value (in byte stream: 2 bytes for Value, 2 bytes for Type)
              //   Padding   - Has to be 0
              //   Value     - Value of item
              
              //   if Marker & 1 == 1
              //      Padding 2   - Check TNEF_LV_DWORD_ALIGN
              //      Length      - Length of item
        };
        private byte[] FOOTER_META = new byte[] // File Footer
        {
    0x00, 0x00, 0x00, 0x00,
    0x50, 0x4D, 0xF4, 0x7D,     // Random Time Stamp - could be anything but this is what Outlook sets
    0x72, 0xB6, 0xCA, 0x01 // Another Random Time Stamp
        };

        private byte[] Irrelevant_Union = new byte[] {0x13, 0x37, 0x13, 0x37, 0xDE, 0xAD, 0xBE, 0xEF };

        private byte[] Entry_ID_Header = new byte[]
        {0x00, 0x00, 0x00, 0x00, // Padding
            0x81, 0x2B, 0x1F, 0xA4, 0xBE, 0xA3, 0x10, 0x19, // Its valid to be wrong with OL2K / Not sure of what this is
            0x9D, 0x6E, 0x00, 0xDD, 0x01, 0x0F, 0x54, 0x02, // Either 'Not relevant' or 92DFA7C78F50CF11 B8360080092F6A56
            0x00, 0x00,  // Padding/types?
            0x01, 0x90} ; // ID Length
        
        /* These property values seem to signify certain things however they will not
         * effect the result we seek.
         * 
         * If you want to know more, MS exchange and Outlook keeps a cache file called NK2
         * where it stores the individual parts of how the user has populated the recipient info.
         * they want to be able to map a property tag to these quickly.  That is why we need
         * to write these tags.
         */

        private Dictionary<string, UInt32> Property_Tag = new Dictionary<string, uint>() {
			{"PR_NICK_NAME_W", 0x6001001F},
			{"PR_ENTRYID", 0x0FFF0102},
			{"PR_DISPLAY_NAME_W", 0x3001001F},
			{"PR_EMAIL_ADDRESS_W", 0x3003001F},
			{"PR_ADDRTYPE_W", 0x3002001F},
			{"PR_SEARCH_KEY", 0x300B0102},
			{"PR_OBJECT_TYPE", 0x0FFE0003},
			{"PR_DISPLAY_TYPE", 0x39000003},
			{"PR_NEW_NICK_NAME", 0x6002000B},
			{"PR_DROPDOWN_DISPLAY_NAME_W", 0x6003001F},
			{"PR_NICK_NAME_WEIGHT", 0x60040003},
			{"RECIPIENT_ENTRY_ID", 0x5FF70102}
		};

        /* These are Reserved Values for certain properties we are going to write
         * to the file.  
         * 
         * They are argued to be associated for Internal Tagging by Microsoft that
         * can be ignored or set to these values.  So we are skipping tagging them.
         * 
         * These are also in this order since we need to construct them in order.
         * 
         */

        private Dictionary<string, UInt32> Reserved_Values = new Dictionary<string, uint>() {
			{"PR_NICK_NAME_W", 0x0013FD90},
			{"PR_ENTRYID", 0x0000000000000576},
			{"PR_DISPLAY_NAME_W", 0x00000000},
			{"PR_EMAIL_ADDRESS_W", 0x3260AE2A},
			{"PR_ADDRTYPE_W", 0x3002001F},
			{"PR_SEARCH_KEY", 0x00AC313C},
			{"PR_OBJECT_TYPE", 0x035FFC94},
			{"PR_DISPLAY_TYPE", 0x00000000},
			{"PR_NEW_NICK_NAME", 0x0013FD90},
			{"PR_DROPDOWN_DISPLAY_NAME_W", 0x07339FD0},
			{"PR_NICK_NAME_WEIGHT", 0x301044C7},
			{"RECIPIENT_ENTRY_ID", 0xC7180AAA}
		};
        /// <summary>
        /// The record list is stored as given. A null list is only detected when buildNK2 runs.
        /// </summary>
        public NK2Writer(List<RecentContacts.PersonRecord> _personRecords)
        {
            personRecords = _personRecords;
        }

        /// <summary>
        /// The invalid flag is an instance field set by DomainMapper, so this method is not
        /// reentrant.
        /// </summary>
        public bool IsValidEmail(string strIn)
        {
            invalid = false;

            // Return true if strIn is in valid email format.
            if (String.IsNullOrEmpty(strIn))
                return false;

            // Use IdnMapping class to convert Unicode domain names.
            try
            {
                // The domain after '@' is converted to punycode before the pattern check, because
                // the pattern allows ASCII only.
                strIn = Regex.Replace(strIn, @"(@)(.+)$", this.DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }

            if (invalid)
                return false;

            // Return true if strIn is in valid email format.
            try
            {
                return Regex.IsMatch(strIn,
                      @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))" +
                      @"(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$",
                      RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
        }

        private string DomainMapper(Match match)
        {
            // IdnMapping class with default property values.
            IdnMapping idn = new IdnMapping();

            string domainName = match.Groups[2].Value;
            try
            {
                domainName = idn.GetAscii(domainName);
            }
            catch (ArgumentException)
            {
                invalid = true;
            }
            return match.Groups[1].Value + domainName;
        }

        /* Builds the bytes of the NK2 file */
        public byte[] buildNK2()
        {   
            /* The byte array to return at the end */
            MemoryStream nk2Stream = new MemoryStream();
            BinaryWriter outputData = new BinaryWriter(nk2Stream);

            try
            {
                processPersonRecords();
            }
            catch(System.Exception)
            {
                TraceMsg.Verbose("No person records found in buildNK2");
                // An empty buffer is returned here, and the caller's length check then skips
                // saving.
                return nk2Stream.GetBuffer();
               
            }
            UInt32 numEntries = (UInt32)this.nk2data.Count();

            outputData.Write(HEADER_META);
            outputData.Write(numEntries);

            // we need to insert a first entry into the nk2 file that uses the PR_NICK_NAME tag. So
            // each time we go through the loop we add the PR_NICK_NAME_W tag first.
            foreach (Dictionary<string, string> single_entry in this.nk2data)
            {
                // The count is taken before the nick-name key is removed, so it includes that
                // property, which is written first.
                UInt32 numProperties = (UInt32)single_entry.Keys.Count();

                outputData.Write(numProperties);
                this.WritePropertyToStream(new KeyValuePair<string, string>("PR_NICK_NAME_W", single_entry["PR_NICK_NAME_W"]), outputData);
                // The key is removed so the loop below does not write it a second time; this
                // changes the stored dictionary.
                single_entry.Remove("PR_NICK_NAME_W");
                foreach (KeyValuePair<string, string> entry in single_entry)
                {
                    this.WritePropertyToStream(entry, outputData);    
                }                
            }
            outputData.Write(FOOTER_META);
            nk2Stream.Flush();

            return nk2Stream.ToArray();
        }

        /* Another helper method to aid in building the NK2 file.  This method takes the key value
         * pair found in our nk2data array of dictionaries, and writes the proper values to the stream,
         * which we keep as a member variable.
         */
        private void WritePropertyToStream(KeyValuePair<string,string> entry, BinaryWriter outputData)
        {
            UInt32 marker = this.Property_Tag[entry.Key];
            outputData.Write(marker);
            // The reserved value fills the 4 bytes after the tag for every property.
            outputData.Write(Reserved_Values[entry.Key]);

            if (entry.Key == "PR_ENTRYID")
            {
                outputData.Write(this.Irrelevant_Union);
                byte[] temp_bytes = Encoding.Unicode.GetBytes(entry.Value);
                // The length field covers the entry-id header plus the UTF-16 name, type and
                // address.
                outputData.Write((UInt32)(temp_bytes.Length + this.Entry_ID_Header.Length));
                for (int i = 0; i < this.Entry_ID_Header.Length; i++)
                {
                    outputData.Write(this.Entry_ID_Header[i]);
                }
                outputData.Write(temp_bytes);
                return;
            }

            // The low 16 bits of the tag give the property type, for example 0x3001001F gives
            // 0x001F, a Unicode string.
            switch (marker & 0xFFFF)
            {
                case 0x001F: //String so marker type is 0x1F00
                    byte[] temp_unicode_bytes = Encoding.Unicode.GetBytes(entry.Value + '\0');
                    outputData.Write(this.Irrelevant_Union);
                    outputData.Write((UInt32)temp_unicode_bytes.Length);
                    outputData.Write(temp_unicode_bytes);
                    break;
                case 0x0102: //not sure it its null terminated yet I don't think so...
                    byte[] temp_ascii_bytes = Encoding.ASCII.GetBytes(entry.Value);
                    outputData.Write(this.Irrelevant_Union);
                    outputData.Write((UInt32)temp_ascii_bytes.Length);
                    outputData.Write(temp_ascii_bytes);
                    break;
                case 0x0003:
                    // Integer and boolean values are written as 8 bytes with no length field.
                    outputData.Write(Convert.ToUInt64(entry.Value));
                    break;
                case 0x000B:
                    outputData.Write(Convert.ToBoolean(entry.Value) ? (long)1 : (long)0);
                    break;

            }
        }

        private void processPersonRecords()
        {
            if (this.personRecords == null)
                throw new System.Exception("No person records!");
            List<System.Collections.Generic.Dictionary<string, string>> nk2_data_list = new List<Dictionary<string, string>>();
            // Weights count down from 32000, so earlier contacts rank higher; contacts that are
            // skipped do not use up a weight.
            UInt64 weight = 32000;
            foreach (RecentContacts.PersonRecord person in this.personRecords)
            {
                System.Collections.Generic.Dictionary<string,string> temp_dict = new Dictionary<string,string>();
                if (!IsValidEmail(person.email))
                {
                    TraceMsg.Verbose("processPersonRecords skipping email address: " + person.email);
                    continue;
                }

                string name = person.displayName;
                string email = person.email;
                temp_dict["PR_NICK_NAME_W"] = email;
                // The entry id is built from the display name, address type and address, each
                // ending in NUL.
                temp_dict["PR_ENTRYID"] = name + '\0' + "SMTP" + '\0' + email + '\0';
                temp_dict["PR_DISPLAY_NAME_W"] = name;
                temp_dict["PR_EMAIL_ADDRESS_W"] = email;
                temp_dict["PR_ADDRTYPE_W"] = "SMTP";
                temp_dict["PR_SEARCH_KEY"] = "SMTP:" + email + '\0';
                temp_dict["PR_OBJECT_TYPE"] = Convert.ToString(MAPI_MAILUSER);
                temp_dict["PR_DISPLAY_TYPE"] = Convert.ToString(DT_MAILUSER);
                temp_dict["PR_NEW_NICK_NAME"] = Convert.ToString(true);
                temp_dict["PR_DROPDOWN_DISPLAY_NAME_W"] = name + " <" + email + ">";
                temp_dict["PR_NICK_NAME_WEIGHT"] = Convert.ToString(weight--);

                nk2_data_list.Add(temp_dict);
            }
            this.nk2data = nk2_data_list;
        }
    }
    public static class RecentContactsClass
    {
        /* This method calls into the Domino Rest API Module to return the Recent Contacts for the user
         * as a Json object.  This method returns a list of Person Records.  Each Person Record contains
         * a name, and email address.
         */
        private static List<RecentContacts.PersonRecord> getRecentContacts(bool getInbox, int count)
        {
            string url = UserAccount.recentContactsURL;

            /* Do not query for Recent contacts if the recent contacts URL is disabled.
             */
            if (url == "disabled")
                return null;
            
            // The scan and count are fixed in the URL; the getInbox and count arguments are not
            // used.
            RecentContacts recentContacts = DominoRestServices.getRestData<RecentContacts>(
                url + "?scan=1000&count=1000");
            if (recentContacts != null)
                return recentContacts.recentContacts;
            else
                return null;
        }

        /* This method uses the current logged in Outlook Profile to create a nk2 file name
         * and returns an absolute path to the file named at "%APPDATA%\Microsoft\Outlook\{PROFILE}.nk2"
         * where {PROFILE} is the name of current Outlook Profile
         */
        private static string GetNK2FilePath()
        {
            string localStorageDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string nk2Filename = UserAccount.getCurrentProfileName() + ".nk2";
            string nk2File = System.IO.Path.Combine(localStorageDir, @"Microsoft\Outlook\", nk2Filename);
            return nk2File;
        }

        /* This method saves the nk2 file to the profile directory, after checking to see if it can
         * locate it into "%APPDATA%\Microsoft\Outlook\{PROFILE}.nk2"
         */
        private static void SaveNK2(byte[] nk2File)
        {
            string nk2Filename = GetNK2FilePath();
            TraceMsg.Verbose("Writing Recent Contacts to " + nk2Filename);
            System.IO.File.WriteAllBytes(nk2Filename, nk2File);
        }

        /* This is the master method for creating the recent contact file for an authenticated
         * user.  
         * 
         * It first checks if the NK2 file exists.  If it does it uses the existing file as
         * there is an appended aggregation system built in that outlook maintains.  If it doesn't
         * it will first query the Domino server for the user's recent contacts.
         * 
         * Once it has that data it then generates the calls the nk2 builder and save its.
         */

        public static void CreateRecentContactsFile()
        {
            string nk2Filename = GetNK2FilePath();
            // The replace matches only the lowercase ".nk2" added by GetNK2FilePath.
            string nk2FileNameOld = nk2Filename.Replace(".nk2", ".NK2.old");
            // An existing cache, or its renamed .old copy, is never overwritten.
            if (System.IO.File.Exists(nk2Filename) || System.IO.File.Exists(nk2FileNameOld))
            {
                TraceMsg.Verbose("Found exising nk2 or nk2.old contacts file.  Skipping import " + nk2Filename);
                return;
            }
            List<RecentContacts.PersonRecord> contacts = getRecentContacts(true, 100);
            if (contacts != null)
            {
                NK2Writer nk2 = new NK2Writer(contacts);
                byte[] bytes = nk2.buildNK2();

                if (bytes.Length > 0)
                {
                    SaveNK2(bytes);
                }
            }  
        }
    }
}
