/*
 * Gathers a user's problem description, stages a text report and recent log files in a temp
 * folder, zips that folder and uploads the zip to the server by HTTP POST with Basic
 * authentication. buttonSend_Click drives the whole path. It clears any old staging folder with
 * dirDelete, has createTPRFile write the report (registry values come from getRegSettings), and
 * has copyLogFiles and CopyDirectory copy log trees filtered by creation age. It then zips,
 * deletes the staging folder and uploads through DiagPostRequest, which builds on CreateRequest.
 * Credentials, server, device id and registry key names all come from static UserAccount fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Net;
using System.IO;
using System.IO.Compression;

namespace DominoAddin
{
    public partial class ReportProblemForm : Form
    {
        public ReportProblemForm()
        {
            InitializeComponent();
            ThisAddIn.setupDialogBox(this);
        }

        /// <summary>
        /// Returns a request that carries an Authorization header and a 60-second timeout but has
        /// no method set, so the caller chooses it. The header is "Basic " plus the Base64 of the
        /// UTF-8 bytes of name, colon and password; for name a and password b, that is the bytes of
        /// "a:b". If the login was cancelled, it throws and the created request is dropped.
        /// </summary>
        public static HttpWebRequest CreateRequest(string requestURL)
        {
            TraceMsg.REST("CreateRestRequest GET url=" + requestURL);
            // Create GET request   
            HttpWebRequest request = WebRequest.Create(requestURL) as HttpWebRequest;
            if (UserAccount.loginCancelledByUser == true)
            {
               throw new Exception("Invalid password");
            }
            string authInfo = UserAccount.userName + ":" + UserAccount.password;
            byte[] authInfoBytes = Encoding.UTF8.GetBytes(authInfo.ToCharArray());
            string authString = "Basic " + Convert.ToBase64String(authInfoBytes);
            request.Headers["Authorization"] = authString;
            // The value is in milliseconds and bounds both GetRequestStream and GetResponse.
            request.Timeout = 60000;    // 60 seconds
            return request;
        }

        /// <summary>
        /// Sends the whole file as the POST body, waits for the status and returns the request. A
        /// creation failure is logged and replaced by a generic Exception. A missing file is only
        /// logged, and the code still goes on to GetResponse. Error statuses become
        /// ArgumentExceptions after a message box is shown, except 401, which shows no box.
        /// </summary>
        public static HttpWebRequest DiagPostRequest(String requestURL, string fileName)
        {
            TraceMsg.REST("CreateRestPutRequest PUT url=" + requestURL);

            HttpWebRequest rq;

            try
            {
                // Create POST request
                rq = CreateRequest(requestURL);
                rq.Method = "POST";
            }
            catch (Exception e)
            {
                TraceMsg.Error(e);
                throw new Exception("Error Creating Diagnostics Request");
            }

            try
            {
                // add file data ....
                using (FileStream fsForRead = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    // The whole file is held in memory so that ContentLength can be known before
                    // the body is written.
                    byte[] buffer = new byte[fsForRead.Length];

                    int length = (int)fsForRead.Length;  // get file length
                    int size = 0;               // keep track of bytes read
                    int count;                  // current bytes read

                    // read until Read method returns 0 (end of the stream has been reached)
                    while (length > 0)
                    {
                        // Read may return fewer bytes than asked, so size moves the offset forward
                        // and length shrinks; a 10000-byte file read as 4096 then 5904 ends with
                        // size 10000 and length 0.
                        count = fsForRead.Read(buffer, size, length);
                        // Zero means the stream ended early; the rest of the buffer then stays
                        // zero-filled and is still sent.
                        if (count == 0)
                            break;
                        size += count;

                        length -= count;  // decrement by bytes read
                    }

                    length = buffer.Length;
                    rq.ContentType = "application/octet-stream";
                    rq.KeepAlive = true;

                    // ContentLength must be set before GetRequestStream and must equal the number
                    // of bytes written.
                    rq.ContentLength = buffer.Length;

                    // Disposing the stream finishes the body before GetResponse is called.
                    using (Stream requestStream = rq.GetRequestStream())
                    {
                        requestStream.Write(buffer, 0, buffer.Length);
                    }
                }
            }

            catch (FileNotFoundException e)
            {
                TraceMsg.Error(e);
               
            }

            try
            {
                // The response body is not read; only the status matters, since non-success codes
                // arrive as WebException. The using block releases the connection.
                using (HttpWebResponse response = rq.GetResponse() as HttpWebResponse)
                {

                }
            }
            catch (WebException e)
            {
                TraceMsg.Error(e);
                // ProtocolError means the server answered with an error status, so e.Response
                // holds that HttpWebResponse.
                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    if (((HttpWebResponse)e.Response).StatusCode.Equals(HttpStatusCode.Unauthorized))
                    {
                        // The stored password is cleared before the exception reaches the caller.
                        UserAccount.ClearPassword();
                        throw new System.ArgumentException("Invalid Password", "password get");
                    }
                    else
                    {
                        string s = e.Message;
                        ThisAddIn.MessageBoxError(s);
                        throw new System.ArgumentException("error", "GetResponse");
                    }
                }
                else if (e.Status.Equals(WebExceptionStatus.Timeout))
                {
                    // The translated TimeoutPrompt text takes the status name as its {0} argument.
                    string summary = String.Format(ThisAddIn.tr("TimeoutPrompt"), e.Status.ToString());
                    ThisAddIn.MessageBoxError(summary);
                    throw new System.ArgumentException("Timeout", "GetResponse");
                }
                else
                {
                    string s = e.Status.ToString();
                    ThisAddIn.MessageBoxError(s);
                    throw new System.ArgumentException("error", "GetResponse");
                }
            }
            catch (Exception e)
            {
                // Other failures from GetResponse are logged and passed on to the caller, as are
                // the ArgumentExceptions thrown by the WebException handler above.
                TraceMsg.Error(e);
                throw;
            }

            return rq;
        }
        
        /// <summary>
        /// Builds "name: value" lines from the per-user key (baseKey plus the session user name
        /// plus a backslash), then a "Config Settings:" header, then the config key's values. Any
        /// failure inside the try is swallowed, and the text gathered so far is returned.
        /// </summary>
        private string getRegSettings()
        {

            StringBuilder str = new StringBuilder();
            // This line sits outside the try, so an exception here passes through createTPRFile to
            // buttonSend_Click's catch.
            string user = Globals.ThisAddIn.Application.ActiveExplorer().Session.CurrentUser.Name;
            string keyName = UserAccount.baseKey + user + @"\";
            // Registry.CurrentUser.OpenSubKey expects a relative path, so the hive prefix is
            // removed; "HKEY_CURRENT_USER\A\B\" becomes "A\B\".
            keyName = keyName.Replace(@"HKEY_CURRENT_USER\", "");
            try
            {
                // OpenSubKey returns null for a missing key; its values are then left out and the
                // config settings still follow.
                RegistryKey key = Registry.CurrentUser.OpenSubKey(keyName);
                if (key != null)
                {
                    foreach (string valueName in key.GetValueNames())
                    {
                        str.AppendLine(valueName + ": " + key.GetValue(valueName));
                    }
                    key.Close();
                }
                str.AppendLine();
                str.AppendLine("Config Settings:");
                str.AppendLine();
                // get config registry settings
                string keyName2 = UserAccount.configSettingsKey;
                keyName2 = keyName2.Replace(@"HKEY_CURRENT_USER\", "");
                key = Registry.CurrentUser.OpenSubKey(keyName2);
                // If the config key is missing, key is null here and the resulting exception is
                // swallowed, so the text ends after the header.
                foreach (string valueName in key.GetValueNames())
                {
                    str.AppendLine(valueName + ": " + key.GetValue(valueName));
                }
                key.Close();
            }
            catch { }

            return str.ToString();
        }
        
        /// <summary>
        /// Creates the folder if needed and writes tpr.txt into it, returning the file's full path.
        /// If the file already exists, it writes nothing and returns null. buttonSend_Click ignores
        /// the return value.
        /// </summary>
        private string createTPRFile(string path, string problem)
        {
            string fileName = "tpr.txt";
            Directory.CreateDirectory(path);
            string fullPath = Path.Combine(path, fileName);

            TraceMsg.Verbose("Creating TPR file " + fullPath);
            if (!System.IO.File.Exists(fullPath))
            {
                using (StreamWriter writer = new StreamWriter(fullPath))
                {
                    writer.WriteLine("IBM mail add-in Problem Report");
                    writer.WriteLine();
                    writer.WriteLine("Device ID: " + UserAccount.deviceID);
                    writer.WriteLine();
                    writer.WriteLine("Add-in Version: " + UserAccount.addinVersion);
                    writer.WriteLine();
                    writer.WriteLine("Server: " + UserAccount.dominoServer);
                    writer.WriteLine();
                    writer.WriteLine("Customer Description: " + problem);
                    writer.WriteLine();
                    writer.WriteLine();
                    string regSettings = getRegSettings();
                    writer.WriteLine("Registry Settings: ");
                    writer.WriteLine();
                    writer.WriteLine(regSettings);
                }
            }
            else
            {
                TraceMsg.Verbose("File " + fileName + " already exists.");
                return null;
            }
            return fullPath;
        }
       
        /// <summary>
        /// Copies the files and subdirectories of source whose creation time is no older than
        /// daysOld days before now. An old directory is skipped whole, even if it holds new files.
        /// The destination is created only when source has files or subdirectories. CopyTo does not
        /// overwrite, so an existing target file throws. Exceptions reach copyLogFiles, which stops
        /// that tree.
        /// </summary>
        private static void CopyDirectory(DirectoryInfo source, DirectoryInfo destination, int daysOld)
        {
            // Copy each file into it's new directory.
            FileInfo[] files = source.GetFiles();
            // GetFiles throws for a missing source directory, and copyLogFiles then just logs the
            // error.
            if (files.Length > 0 && !destination.Exists)
            {
                destination.Create();
            }
            foreach (FileInfo fi in files)
            {
                DateTime createTime = fi.CreationTime;
                DateTime now = DateTime.Now;
                // The file is copied when its creation time is at or after the cutoff. With
                // daysOld 1, a file created 10 hours ago is copied and one created 30 hours ago is
                // skipped. With 0, the cutoff is the current moment.
                if (createTime.CompareTo(now.AddDays(-daysOld)) >= 0)  // copy files that are newer than 'days old'
                {
                    fi.CopyTo(Path.Combine(destination.FullName, fi.Name));
                }
                else
                {
                    TraceMsg.Verbose("Skipping file (" +  fi.Name + ") because its older than " + daysOld + " days old.");

                }

            }
            // Copy each subdirectory using recursion.
            DirectoryInfo[] dirs = source.GetDirectories();
            if (dirs.Length > 0 && !destination.Exists)
            {
                destination.Create();
            }
            foreach (DirectoryInfo diSourceSubDir in dirs)
            {
                DateTime createTime = diSourceSubDir.CreationTime;
               
                if (createTime.CompareTo(DateTime.Now.AddDays(-daysOld)) >= 0)  // copy directories that are newer than 'days old'
                {
                    // Contains matches ".bin" anywhere in the name, so "x.bin.old" is skipped too.
                    if (diSourceSubDir.Name.Contains(".bin") == false) // skip .bin directories
                    {
                        string destpath = Path.Combine(destination.FullName, diSourceSubDir.Name);
                        DirectoryInfo nextTargetSubDir = new DirectoryInfo(destpath);
                        CopyDirectory(diSourceSubDir, nextTargetSubDir, daysOld);
                    }
                }
                else
                {
                    TraceMsg.Verbose("Skipping directory (" + diSourceSubDir.Name +  ") because its older than " + daysOld + " days old.");

                }
            }
        }
        
        /// <summary>
        /// Copies one log tree using the TPR_Days age limit. Any failure, such as a missing source
        /// or a registry value that is not an int, is logged and ends that copy without affecting
        /// the caller.
        /// </summary>
        private void copyLogFiles(string srcPath, string destPath)
        {
            try
            {
                DirectoryInfo sourceDir = new DirectoryInfo(srcPath);
                DirectoryInfo destDir = new DirectoryInfo(destPath);
                string keyName = UserAccount.configSettingsKey;
                // Registry.GetValue returns the default 1 when the key exists without TPR_Days,
                // and null when the key is missing, which also gives 1.
                int daysoldFiles = (int)(Registry.GetValue(keyName, "TPR_Days", 1) ?? 1);
                CopyDirectory(sourceDir, destDir, daysoldFiles);

            }
            catch (Exception ex)
            {
                TraceMsg.Error("Error copying log files: " + ex.ToString());

            }
        }

        /// <summary>
        /// Recursive call to remove files & folders of given directory
        /// </summary>
        /// <param name="dir"></param>
        public static void dirDelete(string dir)
        {
            try
            {
                DirectoryInfo d = new DirectoryInfo(dir);
                // Top-level files are deleted first, then each subdirectory recursively, then the
                // directory itself. The first failure, such as a locked file or a missing
                // directory, is logged and leaves the remaining content in place.
                foreach (var fi in d.GetFiles())
                {
                    fi.Delete();                   
                }

                foreach (var di in d.GetDirectories())
                {
                    di.Delete(true);
                }

                d.Delete(true);
            }
            catch (Exception ex)
            {
                TraceMsg.Error("Error cleaning up TPR files: " + ex.ToString());
            }
        }

        /// <summary>
        /// Runs the full report: stage, zip, delete the staging folder, upload, then report the
        /// result. Any exception in these steps marks failure. The zip is named from the current
        /// time; the HH part uses a 24-hour clock, so 2:05:09 PM gives _140509.
        /// </summary>
        private void buttonSend_Click(object sender, EventArgs e)
        {
            
            string tempPath = "";
            string fullPath = "";
            string localFolderName = "IBM_temp";
            string zipFileName = "report";
            bool successFlag = true;
            string zipPath = "";

            try
            {
                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

                tempPath = Path.GetTempPath();
                fullPath = Path.Combine(tempPath, localFolderName);
                zipFileName += DateTime.Now.ToString("_yyyyMMdd_HHmmss");
                string zipFolderName = Path.Combine(fullPath, zipFileName);
                string prob = richTextBox1.Text;


                ///////////////////  Assemble the TPR report  ///////////////////////

                // a staging folder left by an interrupted report would keep its old report
                if (Directory.Exists(fullPath))
                    dirDelete(fullPath);
                // The return value is ignored; after the cleanup above, the file is normally
                // written fresh.
                createTPRFile(fullPath, prob);

                //get log file base path
                string logFilePath = Path.GetDirectoryName(TraceMsg.LogFilePath);
                //copy log files to the temp folder
                string tempLogfolder = Path.Combine(fullPath, "BrimeRix-in");
                // Each of the three sources is copied into its own subfolder; a source that does
                // not exist is only logged by copyLogFiles.
                copyLogFiles(logFilePath, tempLogfolder);

                //copy the older, formerly used, log file from EAS plugin
                string oldLogFilePath = Path.Combine(tempPath, "EASLogFiles");
                tempLogfolder = Path.Combine(fullPath, "EASLogFiles");
                copyLogFiles(oldLogFilePath, tempLogfolder);

                //copy outlook logging, if exists
                string outlookLogFilePath = Path.Combine(tempPath, "outlook logging");
                tempLogfolder = Path.Combine(fullPath, "outlook logging");
                copyLogFiles(outlookLogFilePath, tempLogfolder);

                //zip up the temp folder
                zipFileName += ".zip";
                zipPath = Path.Combine(tempPath, zipFileName);
                // The zip goes into the temp directory, outside the folder being zipped.
                // CreateFromDirectory throws if zipPath exists, which happens only when two
                // reports are sent within the same second.
                ZipFile.CreateFromDirectory(fullPath, zipPath);

                //delete tempfolder files & folders (recursively)
                dirDelete(fullPath);

                //////////////////////////  Send the TPR to the server  ///////////////////

                //HTTP POST the ZIP file to the server
                string uri = GlobalClass.HTTP_PROTOCOL
                  + UserAccount.dominoServer
                  + "/traveler/?action=upload&deviceId="
                    + UserAccount.deviceID
                    + "&filename=" + zipFileName;

                // The returned request is not used; only a thrown exception affects the outcome.
                DiagPostRequest(uri, zipPath);
               
            }
            catch (Exception ex)
            {
                TraceMsg.Error("Error sending problem report data to server: " + ex.ToString());
                // On failure the zip is kept, and its path goes into the failure message; zipPath
                // is still empty if the failure came before the zip path was set.
                successFlag = false;
            }
           
            System.Windows.Forms.Cursor.Current = Cursors.Default;

            //let the person know what happened
            if (successFlag == true)
            {
                //delete the zip file
                System.IO.FileInfo fileInf1 = new System.IO.FileInfo(zipPath);
                // The zip is deleted only after a successful upload.
                fileInf1.Delete();

                ThisAddIn.MessageBoxInfo(ThisAddIn.tr("ProbReport"), ThisAddIn.tr("Success"));
            }
            else
            {
                string message = String.Format(ThisAddIn.tr("ProbReportFailed"), zipPath);
                ThisAddIn.MessageBoxExclamation(message, ThisAddIn.tr("Failed"));
            }
            this.Close();
        }
       
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
