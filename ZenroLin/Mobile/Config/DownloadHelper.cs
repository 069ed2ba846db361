/*
 * Copies the response body of a URL into a local file in 1 KB blocks, reporting progress from 1 to
 * 100 to an optional callback. If anything fails, a part-written file is deleted.
 */
using System;
using System.Net;
using System.IO;

namespace ZenroLin.Mobile.Config
{
    public class DownloadHelper
    {
        public static void Download(string url, string localFile)
        {
            Download(url, localFile, null);
        }

        public static void Download(string url, string localFile, Action<int> progressHandler)
        {
            WebResponse Response = null;
            FileStream Writer = null;
            try
            {
            WebRequest WebRequest = WebRequest.Create(url);
            Response = WebRequest.GetResponse();
            Stream Stream = Response.GetResponseStream();

            long FileSize = Response.ContentLength;
            BinaryReader Reader = new BinaryReader(Stream);
            FileInfo Info = new FileInfo(localFile);

            // Check to see if a directory is there to download the file to
            if (!Info.Directory.Exists)
            {
                Info.Directory.Create();
            }
            else if (Info.Exists)
            {
                // An existing file is deleted before writing; a freshly created directory cannot
                // hold one, so that branch skips the check.
                Info.Delete();
            }

            Writer = Info.Create();
            
            if(progressHandler != null) progressHandler(1);

            byte[] Buffer = new byte[1024];
            int Bytes = 0;
            while ((Bytes = Reader.Read(Buffer, 0, Buffer.Length)) > 0)
            {
                Writer.Write(Buffer, 0, Bytes);
                // Progress is 1 + pos/size*98. With a ContentLength of 2048, the first 1024-byte
                // block reports 50 and the second 99, and 100 follows the loop. With an unknown
                // length (-1) or 0, only 1 and 100 are reported.
                if(progressHandler != null && FileSize > 0) progressHandler(1+Convert.ToInt32(Convert.ToDouble(Writer.Position) / Convert.ToDouble(FileSize) * 98));
            }
            if(progressHandler != null) progressHandler(100);
            Writer.Close();
            Reader.Close();
            Response.Close();
            }
            catch (Exception ex)
            {
                // A part-written file would later be taken for a whole one
                if (Response != null) Response.Close();
                if (Writer != null)
                {
                    try
                    {
                        Writer.Close();
                    }
                    finally
                    {
                        File.Delete(localFile);
                    }
                }
                // The caught error becomes the inner exception, and the url and path go into the
                // message.
                throw new Exception("Error in DownloadHelper.Download( '" + url + "', '" + localFile + "'", ex);
            }
        }
    }
}
