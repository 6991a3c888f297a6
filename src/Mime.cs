using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing.Imaging;
using Microsoft.Office.Interop.Outlook;
using System.IO;
using System.Data;
using System.Web;
using System.Runtime.Serialization.Json;
using System.Runtime.InteropServices;

namespace DominoAddin
{
    /// <summary>
    /// Static helpers that pick MIME headers and parts out of raw text with plain string searches,
    /// so every extractor assumes CRLF line ends and the exact header spelling and spacing it
    /// searches for.
    /// </summary>
    class Mime
    {
        /* a header value or parameter ends at the next ';' or at the end of its line */
        private static readonly char[] HEADER_VALUE_END = { ';', '\r' };

        /* Extracts the content type from the given MIME text */
        private static string ExtractContentType(string text)
        {
            // If "Content-Type:" is absent, IndexOf gives -1 and the next IndexOf throws. The
            // value ends at the first ';' or at the end of its line.
            int startIndex = text.IndexOf("Content-Type:");
            int endIndex = text.IndexOfAny(HEADER_VALUE_END, startIndex);
            string c = text.Substring(startIndex, endIndex - startIndex);
            c = c.Trim();
            c = c.Replace("Content-Type: ", "");
            return c;
        }

        /* Extracts the character set from the given MIME text */
        private static string Extractcharset(string text)
        {
            int startIndex = 0, endIndex = 0;
            // The charset runs up to the next ';' or CRLF and may be quoted; without "charset="
            // the MIME default us-ascii is used.
            endIndex = text.IndexOf("charset=", startIndex);
            if (endIndex == -1) return "us-ascii";
            int crlfIndex = text.IndexOfAny(HEADER_VALUE_END, endIndex);
            String c = text.Substring(endIndex, crlfIndex-endIndex);
            c = c.Trim();
            c = c.Replace("charset=", "").Trim('"');
            return c;
        }

        private static string ExtractContentId(string text)
        {
            // The angle brackets are removed so the id matches the bare "cid:" reference used
            // inside the HTML body.
            int startIndex = text.IndexOf("Content-ID: ");
            int endIndex = text.IndexOf("\r\n", startIndex);
            string c = text.Substring(startIndex, endIndex - startIndex);
            c = c.Trim();
            c = c.Replace("Content-ID: ", "");
            c = c.Replace("<", "");
            c = c.Replace(">", "");
            return c;
        }

        private static string ExtractBoundaryString(string text)
        {
            // Adding 9 skips past "boundary=". If the header is absent, IndexOf returns -1 and the
            // start becomes 8, so the boundary is read from the wrong place.
            int startIndex = text.IndexOf("boundary=") + 9;
            int endIndex = text.IndexOfAny(HEADER_VALUE_END, startIndex);
            string boundary = text.Substring(startIndex, endIndex - startIndex).Trim('"');
            // The leading CRLF and "--" make each match a delimiter at the start of a line rather
            // than the bare token anywhere in the text.
            boundary = "\r\n--" + boundary;
            return boundary;
        }

        /* Extracts the parts of the MIME text
         * 
         * Inputs:
         *   mimeText - MIME text
         *   ct       - content type
         *   
         * Returns:
         *   List<string> - parts extracted
         */
        private static List<string> ExtractParts(string mimeText, string ct)
        {
            List<string> parts = new List<string>();

            // A single-part message is returned whole as its only part, so the caller still runs
            // its part loop once.
            if (!ct.Contains("multipart"))
            {
                parts.Add(mimeText);
                return parts;
            }

            string boundary = ExtractBoundaryString(mimeText);


            int startIndex = 0;
            int partIndex = 0;
            while (true)
            {
                partIndex = mimeText.IndexOf(boundary, startIndex);
                if (partIndex == -1)
                {
                    break;
                }

                // The first piece is the header block and preamble before the first delimiter, and
                // nothing after the last delimiter is added. With one part, the list holds the
                // header and that part.
                parts.Add(mimeText.Substring(startIndex, partIndex-startIndex));
                // The extra 2 skips the CRLF after the delimiter. On the closing delimiter it
                // skips "--" instead, and the search then finds nothing and ends the loop.
                startIndex = partIndex + boundary.Length + 2;
            }

            return parts;
        }

        /* Extracts the file name from the MIME text */
        private static string ExtractFileName(string text)
        {
            int startIndex = text.IndexOf("filename=");
            int endIndex = text.IndexOf("\r\n", startIndex);
            string file = text.Substring(startIndex, endIndex - startIndex);
            file = file.Trim();
            file = file.Replace(@"""", "");
            file = file.Replace("filename=", "");
            // An RFC 2047 base64 UTF-8 name such as =?UTF-8?B?...?= is decoded; the quotes were
            // already stripped above, so only the encoded word is left.
            if (file.Contains("?UTF-8?B?"))
            {
                file = file.Replace("=?UTF-8?B?", "");
                file = file.Replace("?=", "");
                byte[] bytes = Convert.FromBase64String(file);
                System.Text.Encoding enc = System.Text.Encoding.GetEncoding("UTF-8");
                file = enc.GetString(bytes);
            }
            return file;

        }

        /* Extracts the content transfer encoding from the MIME text */
        private static string ExtractCTE(string text)
        {
            int startIndex = text.IndexOf("Content-Transfer-Encoding: ");
            if (startIndex == -1) return "7bit";
            int endIndex = text.IndexOf("\r\n", startIndex);
            string c = text.Substring(startIndex, endIndex - startIndex);
            c = c.Trim();
            c = c.Replace("Content-Transfer-Encoding: ", "");
            return c;
        }

        /* Extracts the content disposition from the MIME text */
        private static string ExtractCD(string text)
        {
            int startIndex = text.IndexOf("Content-Disposition: ");
            int endIndex = text.IndexOfAny(HEADER_VALUE_END, startIndex);
            string c = text.Substring(startIndex, endIndex - startIndex);
            c = c.Trim();
            c = c.Replace("Content-Disposition: ", "");
            return c;
        }

        /* Extracts the attachment data from the MIME text */
        private static string ExtractAttachmentData(string text)
        {
            // The data starts after the first blank line, which ends the part's headers. Adding 4
            // skips that blank line.
            int startIndex = text.IndexOf("\r\n\r\n") + 4;
            int endIndex = text.Length;
            string data = text.Substring(startIndex, endIndex - startIndex);
            return data;
        }

        /* Extracts the attachments from the MIME text
         * 
         * Returns:
         *   string - path to file
         */
        private static string ExtractAttachment(string mimeText)
        {
            string path = System.IO.Path.GetTempPath();

            // GetFileName drops any directory parts from the sender's name, and the check below
            // rejects anything that still resolves outside the temp folder.
            string file = Path.GetFileName(ExtractFileName(mimeText));
            file = Path.Combine(path, file);
            // The trailing separator is appended so that a sibling folder whose name begins with
            // the temp folder's name does not pass the prefix test.
            string fullBase = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(file).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException("Attachment file name is not valid, " + file);
            }

            string cte = ExtractCTE(mimeText);

            string data = ExtractAttachmentData(mimeText);

            // Only base64 is written to disk. Any other encoding gives an empty path, which the
            // caller still passes to Attachments.Add.
            if (cte.Equals("base64"))
            {
                var bytes = Convert.FromBase64String(data);
                File.WriteAllBytes(file, bytes);
            }
            else
            {
                TraceMsg.Error("Attachment not base64 encoded, " + cte);
                file = "";
            }
            return file;
        }
        /* Extracts the body from the given MIME text */
        private static string ExtractBody(string text, bool bHTML, string cte, string charset)
        {
            int startIndex = 0;
            int endIndex = 0;
            string body = "";

 
            /* if body is HTML, extract everything inside <html></html> */
            if (bHTML)
            {
                startIndex = text.IndexOf("<html");
                if (startIndex != -1)
                {
                    // Adding 7 covers the length of "</html>". If the closing tag is missing,
                    // IndexOf returns -1 and the end becomes 6, so Substring throws.
                    endIndex = text.IndexOf("</html>", startIndex) + 7;
                    return text.Substring(startIndex, endIndex - startIndex);
                }
            }

            startIndex = 0;
            startIndex = text.IndexOf("\r\n\r\n", startIndex);

            if (startIndex == -1) return text;
            startIndex += 4;
            endIndex = text.Length;
            String content = text.Substring(startIndex, endIndex - startIndex);


            switch (cte)
            {
                case "base64":
                    body = ThisAddIn.Decode64(content, charset);
                    break;
                default:
                    body = content;
                    break;
            }

            // HTML without an <html> tag is wrapped; plain text is kept as is for the plain Body.
            text = bHTML ? "<html>" + body + "</html>" : body;

            return text;
        }

        /* Extracts headers from the MIME text used by the IBM Lotus C++ SMTP service */
        private static void ExtractXIBMHeaders(string text, Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            string debugString = null;

            // These flags build only a trace string; the mail item is not changed.
            if (text.Contains("X-IBM-SIGNED"))
                debugString = "X-IBM-SIGNED";

            if (text.Contains("X-IBM-ENCRYPT"))
                debugString += "; X-IBM-ENCRYPT";

            if (text.Contains("X-IBM-ENCRYPT-ERROR"))
                debugString += "; X-IBM-ENCRYPT-ERROR";

            // An encryption error clears the cached Notes ID password, so that it is asked for
            // again.
            if (debugString != null && debugString.Contains("X-IBM-ENCRYPT-ERROR"))
            {
                // clear the password so it is tried again
                UserAccount.notesIdPassword = null;
            }

            return;
        }

        /* Adds the given MIME text to the given doc as an attachment */
        private static void AddmhtToDoc(string mimeText, Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            string path = System.IO.Path.GetTempPath();
            // The name is fixed, so two conversions at the same time would overwrite each other's
            // file.
            string file = "message.mht";
            file = Path.Combine(path, file);

            File.WriteAllText(file, mimeText);
            mailItem.Attachments.Add(file, Type.Missing, Type.Missing, Type.Missing);
            File.Delete(file);
        }

        public static string messageExtractMIME(string text)
        {
            string mimeText = null;
            // The offsets 15 and 3 skip fixed-width wrapper text on each side of the Data element;
            // any change in the server's framing shifts them.
            int index = text.IndexOf("<Data>") + 15;
            int index2 = text.IndexOf("</Data>") - 3;
            mimeText = text.Substring(index, index2 - index);
            return mimeText;
        }

        /* Converts the given MIME text to an Outlook MailItem
         * 
         * Inputs:
         *   mimeText - MIME text to convert
         */
        public static void convertMimeToMailItem(string mimeText, Microsoft.Office.Interop.Outlook.MailItem mailItem)
        {
            try
            {
                TraceMsg.Verbose("convertMimeToMailItem");

                ExtractXIBMHeaders(mimeText, mailItem);

                /* extract general information */
                string ct = ExtractContentType(mimeText);

                /* extract parts and looks for known content types */
                List<String> parts = ExtractParts(mimeText, ct);

                int i = 0;
                // For multipart, part 0 is the outer header block, so it is skipped.
                if (ct.Contains("multipart")) i = 1;

                for (; i < parts.Count; i++)
                {
                    ct = ExtractContentType(parts[i]);
                    // Each part has its own transfer encoding and charset.
                    string cte = ExtractCTE(parts[i]);
                    string charset = Extractcharset(parts[i]);
                    switch (ct)
                    {
                        case "text/plain":
                            // plain text goes into the plain body.
                            var textbody = ExtractBody(parts[i], false, cte, charset);
                            if (cte.Equals("quoted-printable"))
                            {
                                // handle UTF-8
                                try
                                {
                                    byte[] bytes = DecodeQP(textbody, false, charset);
                                    textbody = Decode(bytes, charset);
                                }
                                catch(System.Exception E)
                                {
                                    TraceMsg.Error(E);
                                }
                            }

                            // Each text part overwrites the body, so the last text part in the
                            // list wins.
                            mailItem.Body = textbody;
                            break;
                        case "text/html":
                            var body = ExtractBody(parts[i], true, cte, charset);
                            if (cte.Equals("quoted-printable"))
                            {
                                // handle UTF-8
                                try
                                {
                                    byte[] bytes = DecodeQP(body, false, charset);
                                    body = Decode(bytes, charset);
                                }
                                catch(System.Exception E)
                                {
                                    TraceMsg.Error(E);
                                }
                            }

                            mailItem.HTMLBody = body;
                            break;

                        case "multipart/mixed":
                        case "multipart/alternative":
                        case "multipart/related":
                            // A nested multipart part is converted recursively into the same mail
                            // item.
                            convertMimeToMailItem(parts[i], mailItem);
                            continue;               
            
                        case "image/tiff":
                        case "image/gif":
                        case "image/png":
                        case "image/jpeg":
                        case "application/octet-stream":
                            string file = ExtractAttachment(parts[i]);
                            var cd = ExtractCD(parts[i]);
                            if (cd.Equals("attachment"))
                            {
                                mailItem.Attachments.Add(file, Type.Missing, Type.Missing, Type.Missing);
                            }
                            else if (cd.Equals("inline"))
                            {
                                var attachment = mailItem.Attachments.Add(file, Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, Type.Missing, Type.Missing);
                                var cid = ExtractContentId(parts[i]);
                                // 0x3712001E is the MAPI attach content-id property; it lets
                                // "cid:" references in the HTML resolve to this attachment.
                                attachment.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E", cid);
                            }
                            else
                            {
                                TraceMsg.Error("unsupported content disposition type, " + cd);
                            }
                            // The file is deleted once Outlook has taken its copy of the
                            // attachment.
                            File.Delete(file);
                            break;                     
                        default:
                            if (i == 0 && ct.Equals("multipart/mixed")) break;
                            TraceMsg.Verbose("unhandled MIME part, " + ct);
                            break;
                    }
                }
            }
            catch (System.Exception E)
            {
                TraceMsg.Error("Error converting mime message to an Outlook MailItem.");
                TraceMsg.Error(E);
                // On any failure the raw MIME is attached as an .mht file so that the content is
                // kept.
                AddmhtToDoc(mimeText, mailItem);
            }
        }

        /* Decodes a string in quoted printable form
         *    text              -  text to decode
         *    convertUnderScores -  true, if underscores are to be converted
         */

        public static byte[] DecodeQP(string text, bool convertUnderScores, String charSet)
        {
            /* convert underscores if required*/

            int sourceIndex = 0;        /* current index in sourceString                         */
            // Each input char gives at most one output byte, so the buffer length is an upper
            // bound.
            int destIndex = 0;          /* current index in resultarray                          */

            // Underscores become spaces as in RFC 2047 Q-encoding; bodies pass false, as there a
            // '_' is literal.
            if (convertUnderScores)
                text = text.Replace('_', ' ');

            /* chomp out trailing = sign */
            text = text.Replace("=\r\n", "");

            int sourceLength = text.Length;    /* length of source qp string */

            byte[] resultArray = new byte[text.Length];  /* Allocate the maximum possible   */

            /* Loop through the sourceString */

            while (sourceIndex < sourceLength)
            {

                /* See if current character is '=' */
                if (text[sourceIndex] != '=')
                {

                    /*
                       Its not = sign so copy it as is after casting it from
                       a 16 bit character to 8 bit. This cast is safe since
                       all characters will be only in the ascii range (since
                       i even removed the new line characters at the start of
                       decode.
                    */

                    resultArray[destIndex] = (byte)text[sourceIndex];

                    /* increment destination buffer index */
                    destIndex++;

                    /* go to the next character */
                    sourceIndex++;

                }
                else
                {

                    /* Get the =ddd value */
                    /* Decode hex value */

                    byte currentByte = 0;        /* Holds current byte isolated */

                    int i;
                    // If '=' is within two chars of the end, the text index here goes out of
                    // range.
                    for (i = 0; i < 2; i++)
                    {

                        /* isolate valid byte */

                        byte isolatedByte = (byte)text[sourceIndex + i + 1];

                        /* accumulate */
                        currentByte <<= 4;  /* Multiply by 16 by shifting */

                        /* breakup hex byte */
                        if (isolatedByte >= 0x41 && isolatedByte <= 0x46)
                            currentByte += (byte)(isolatedByte - 'A' + 10);
                        else if (isolatedByte >= 0x61 && isolatedByte <= 0x66)
                            currentByte += (byte)(isolatedByte - 'a' + 10);
                        else if (isolatedByte >= 0x30 && isolatedByte <= 0x39)
                            currentByte += (byte)(isolatedByte - '0');
                        else
                            break;
                    }

                    /* If valid hex decode found, go ahead and store it */

                    if (i == 2)
                    {
                        /* store */
                        resultArray[destIndex] = currentByte;

                        /* increment destination buffer index */
                        destIndex++;

                        /* skip 1+2(hex) so next character */
                        sourceIndex += 3;

                    }
                    else
                    {

                        /* skip onlt 1 character */
                        sourceIndex++;

                    }

                }
            }

            Array.Resize(ref resultArray, destIndex);
            return resultArray;

        }
        private static string Decode(byte[] array, string charSet)
        {
            string retVal = null;
            // With no charset, ASCII is used and bytes above 0x7F come out as '?'.
            if (string.IsNullOrEmpty(charSet))
                retVal = System.Text.Encoding.ASCII.GetString(array);
            else
                retVal = System.Text.Encoding.GetEncoding(charSet).GetString(array);

            return retVal;
        }
    }
}
