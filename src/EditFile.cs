/*
 * Writes and reads whole UTF-8 text files. Any exception is logged through Log.ErrorLog instead of
 * being thrown, so callers get no error signal apart from the log.
 */
using System;
using System.Text;
using System.IO;

namespace PlayInternetAudiobook
{
    public class EditFile
    {
        /// <summary>
        /// 保存文本文件
        /// </summary>
        /// <param name="context"></param>
        /// <param name="filePath"></param>
        /// <param name="isAppend"></param>
        public static void SaveTextFile(string context, string filePath, bool isAppend)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                FileInfo info = new FileInfo(filePath);
                // FileStream does not create missing folders, so the parent directory is made
                // first; Create also makes every missing level of a nested path.
                if (!info.Directory.Exists)
                {
                    info.Directory.Create();
                }
                // Append adds to the end of an existing file or creates a new one, while Create
                // cuts an existing file to zero length.
                fs = new FileStream(filePath, isAppend ? FileMode.Append : FileMode.Create);

                sw = new StreamWriter(fs, Encoding.UTF8);
                // WriteLine adds a line terminator, so each appended call puts its text on a new
                // line.
                sw.WriteLine(context);
            }
            catch (Exception ex)
            {
                Log.ErrorLog(ex.Message);
            }
            finally
            {
                // The writer is closed before the stream so its buffered text reaches the file;
                // either can still be null if opening failed.
                if (sw != null)
                    sw.Close();
                if (fs != null)
                    fs.Close();
            }
        }
        public static string LoadTextFile(string filePath)
        {
            FileStream fs = null;
            StreamReader sr = null;
            string _str = "";
            try
            {
                // Read access that shares writing, so a read-only file or one another process
                // holds open for writing can still be read.
                fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                sr = new StreamReader(fs, Encoding.UTF8);
                _str = sr.ReadToEnd();
            }
            catch (Exception ex)
            {
                Log.ErrorLog(ex.Message);
            }
            finally
            {
                if (sr != null)
                    sr.Close();
                if (fs != null)
                    fs.Close();
            }
            // Returns an empty string on any failure, so a missing or unreadable file looks the
            // same as an empty one.
            return _str;
        }
    }
}
