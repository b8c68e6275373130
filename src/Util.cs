/*
 * Static helpers for a localhost WebSocket service: logging to a per-day file under the user's
 * Personal folder, running shell commands, checking and importing a root certificate for TLS, and
 * encoding probes. A log call goes from call_websocket_log_print_rtn through StringFormat to
 * WriteLog, and each step serializes on shared static state. The certificate checks build certutil
 * commands and run them through ExecuteCommand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace BrineNo
{
    static class Util
    {

        /// <summary>
        /// Serializes WriteLog so that lines from concurrent callers are appended one at a time.
        /// The mutex is unnamed, so it only coordinates threads within this process.
        /// </summary>
        static Mutex mut = new Mutex();
        static StringBuilder sb = new StringBuilder();

        private static void WriteLog(string szLog)
        {

            mut.WaitOne();

            string pathRoot = Path.Combine(
                 Environment.GetFolderPath(Environment.SpecialFolder.Personal)
                                    , "KISLOG");

            DateTime now = DateTime.Now;    // 현재 시간
            // Formats the time of day as hours:minutes:seconds:milliseconds, so 9:05:03.007
            // becomes "09:05:03:007". The date goes into the file name instead.
            string sysTime = String.Format("{0:D2}:{1:D2}:{2:D2}:{3:D3}"
                    , now.Hour, now.Minute, now.Second, now.Millisecond);

            // Each entry is one line: the timestamp, a tab, the message and a newline, encoded by
            // Str2BytAry.
            byte[] buffer = Str2BytAry(string.Format("{0}{1}{2}{3}", sysTime, "\t", szLog, Environment.NewLine));

            if (!Directory.Exists(pathRoot))
            {
                Directory.CreateDirectory(pathRoot);
            }


            // Names one file per calendar day in the KISLOG folder: WEBLOG- followed by the
            // four-digit year and the two-digit month and day, with a .DAT extension. All entries
            // from the same day append to that file.
            string fName = string.Format("{3}\\\\{4}-{0:D4}{1:D2}{2:D2}.DAT",
                                        now.Year,
                                        now.Month,
                                        now.Day, pathRoot, "WEBLOG");

            // If the file cannot be opened or written, the error is swallowed, and the mutex
            // release after this block still runs.
            try
            {
                FileStream stream
                            = new FileStream(fName, FileMode.Append, FileAccess.Write);

                stream.Write(buffer, 0, buffer.Length);
                stream.Flush();
                stream.Close();
            }
            catch (Exception ex)
            {
                
                
            }

            mut.ReleaseMutex();
        }

        public static byte[] Str2BytAry(string strValue)
        {

            // Encoding.Default depends on the platform: it is the system ANSI code page on .NET
            // Framework and UTF-8 on .NET Core and later.
            return Encoding.Default.GetBytes(strValue);
           
        }

        static string StringFormat(string _strFormat, params string[] args)
        {
            // The builder is shared static state, so it is emptied before each use under a lock;
            // concurrent callers would otherwise interleave their text.
            lock (sb)
            {
                sb.Clear();


                return sb.AppendFormat(_strFormat, args).ToString();
            }
        }

        /// <summary>
        /// 로그 메시지 출력
        /// </summary>
        /// <param name="szLog">로그 내용</param>
        /// <param name="tag">로그 종류 명시(기본 STAT)</param>
        public static void call_websocket_log_print_rtn (string szLog, string tag = "STAT") 
        
        {
            string clsNm = "";
            string fnNm = "";

            // Frame 1 is the method that called this one, so the log line names the caller rather
            // than this helper.
            System.Diagnostics.StackFrame sf = new System.Diagnostics.StackFrame(1);
            // Any failure here, such as a null message, is swallowed so that logging does not
            // throw into the caller.
            try
            {

                clsNm = sf.GetMethod().DeclaringType.Name;
                fnNm = sf.GetMethod().Name;

                // The tag, class and method fields are right-aligned to widths 4, 10 and 20, so
                // tag "ERR" prints as "[ ERR]"; longer names are not cut. TrimEnd with a
                // one-element default char array strips trailing NUL characters.
                WriteLog(StringFormat("[{0,4}][{1,10}][{2,20}] : {3}", tag, clsNm, fnNm,
                        szLog.TrimEnd(new char[1]))
                       );
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// localhost ssl(wss) 연결을 위한 인증서 상태 체크
        /// </summary>
        /// <returns></returns>
        public static bool CheckCertificate()
        {
            // The import is tried only when the store check fails, so false means neither the
            // check output nor the import output contained "localhost".
            if (IsCertification() == false)
            {
                if (IsImportCertification() == false)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// cmd 명령 실행
        /// </summary>
        /// <param name="command">실행할 명령</param>
        /// <returns></returns>
        public static string ExecuteCommand(string command)
        {
            // Runs the command through cmd.exe /c with no window. Only standard output is
            // captured.
            var startInfo = new ProcessStartInfo("cmd.exe", "/c " + command)
            {
                CreateNoWindow = true,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };

            var p = Process.Start(startInfo);

            // Standard output is read to the end before WaitForExit; otherwise a child blocked on
            // a full output pipe would never exit, and both processes would hang.
            var result = p.StandardOutput.ReadToEnd();

            p.WaitForExit();
            p.Close();

            return result;
        }

        /// <summary>
        /// wss 연결용 인증서 import 여부 확인
        /// </summary>
        /// <returns></returns>
        static bool IsCertification()
        {
            // Asks certutil to verify the certificate identified by this value in the ROOT store.
            // Success is judged only by whether the output mentions "localhost".
            string command = "certutil -verifystore \"ROOT\" 1344578e0f53b0727855401a5ae39e2bbbf4983d";

            if (ExecuteCommand(command).Contains("localhost"))
                return true;
            else
                return false;
        }

        /// <summary>
        /// wss 연결용 인증서 import
        /// </summary>
        /// <returns></returns>
        static bool IsImportCertification()
        {
            // The -f flag forces the add. The certificate file comes from
            // WebAgent.PATH_SSL_CERTFILE, and success is again judged by "localhost" appearing in
            // the output.
            string command = string.Format("certutil -addstore -f \"ROOT\" \"{0}\"", WebAgent.PATH_SSL_CERTFILE);

            if (ExecuteCommand(command).Contains("localhost"))
                return true;
            else
                return false;
        }

        public static Encoding GetEncodingInfo(string str)
        {
            // Writes to a file named "test" in the current working directory, overwriting any
            // existing file, and leaves it in place.
            StreamWriter sw = new StreamWriter("test");
            sw.Write(str);
            sw.Close();

            // The second argument turns on byte-order-mark detection; the method returns whatever
            // the reader reports as CurrentEncoding.
            using (StreamReader sr = new StreamReader("test", true))
            {
                Encoding ed = sr.CurrentEncoding;
                sr.Close();

                return ed;
            }
        }

        public static void convertCheck(string str)
        {
            Encoding eucKr = Encoding.GetEncoding("euc-kr");
            EncodingInfo[] Infos = Encoding.GetEncodings();

            // Encodes the input with each installed encoding and converts those bytes from EUC-KR
            // to UTF-8. The converted bytes are not returned.
            foreach (EncodingInfo myEncoding in Infos)
            {
                Encoding e = myEncoding.GetEncoding();
                byte[] originalByte = e.GetBytes(str);

                byte[] encodingByte = Encoding.Convert(eucKr, Encoding.UTF8, originalByte);
            }
        }
    }
}
