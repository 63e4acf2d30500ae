/*
 * Merges two subtitle files into one SAMI file: each input is sniffed as SAMI or SRT, turned into
 * a block of SYNC/P cues tagged with a fixed class, and the two blocks are written after a fixed
 * header. DoMerge drives the path: ValidExtension on both files, then GetDatafromSMI or
 * GetDatafromSRT per file, then MergeSMI, then MakeFile. The first path's cues get class KRCC and
 * the second's ENCC, and the output is named after the first path. The single instance holds no
 * state; each call builds its own lists and buffers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PelveLor
{
    public enum SubType { SMI = 1, SRT = 2, None = 3 }
    /// <summary>
    /// States of the SAMI reader: look for a SYNC tag, then a P tag, then gather text until the
    /// next SYNC.
    /// </summary>
    internal enum SMIConvState { FindSync = 0, FindP = 1, FindContent = 2 }

    public enum DropPosition { After = 0, Before = 1, Inside = 2 }

    /// <summary>
    /// One cue. It is a struct, so a list entry must be read out, changed and stored back for a
    /// change to stick.
    /// </summary>
    internal struct SubtitleData
    {
        /// <summary>
        /// Start time in milliseconds, from the SYNC Start value or the SRT start stamp.
        /// </summary>
        public int Time;
        /// <summary>
        /// End time in milliseconds. For SAMI input it is the next cue's start minus 10; for SRT
        /// input it is the parsed end stamp.
        /// </summary>
        public int Time2;
        /// <summary>
        /// 1-based position of the cue, or the SRT cue number.
        /// </summary>
        public int Num;
        public string Text;
        public string Class;
    }

    /// <summary>
    /// Singleton built once by the static constructor; the private constructor blocks other
    /// instances.
    /// </summary>
    public sealed class SMIMerge
    {
        private static readonly SMIMerge _ins;
        static SMIMerge()
        {
            _ins = new SMIMerge();
        }
        private SMIMerge() { }
        public static SMIMerge Instance { get => _ins; }

        /// <summary>
        /// Returns false when either file's type is not recognised or either conversion yields no
        /// text. The output folder is created before the empty-text check, so it can exist even
        /// when false is returned. sub_position only picks which header MergeSMI uses.
        /// </summary>
        public bool DoMerge(string korpath, string engpath, string outfolder, bool sub_position)
        {
            bool isSuccess = true;
            SubType korext = ValidExtension(korpath);
            SubType engext = ValidExtension(engpath);

            StringBuilder kor = new StringBuilder();
            StringBuilder eng = new StringBuilder();

            if (engext == SubType.None || korext == SubType.None)
            {
                isSuccess = false;
                return isSuccess;
            }

            if (korext == SubType.SMI)
            {
                kor = GetDatafromSMI(korpath, "KRCC");
            }
            else
            {
                kor = GetDatafromSRT(korpath, "KRCC");
            }

            if (engext == SubType.SMI)
            {
                eng = GetDatafromSMI(engpath, "ENCC");
            }
            else
            {
                eng = GetDatafromSRT(engpath, "ENCC");
            }
            if (!Directory.Exists(outfolder))
            {
                Directory.CreateDirectory(outfolder);
            }
            
            // Both blocks must hold cues, otherwise no file is written.
            if (eng.Length == 0 || kor.Length == 0)
            {
                isSuccess = false;

                return isSuccess;
            }
            MakeFile(MergeSMI(kor, eng,sub_position), outfolder, korpath);

            return isSuccess;
        }


        /// <summary>
        /// Reads past blank lines and judges the type by the first non-blank line. A line starting
        /// with "&lt;Sami" in any case means SAMI, and one starting with "1" (the first SRT cue
        /// number) means SRT. An empty file yields a null line and None. A file of only blank lines
        /// ends on an empty line that matches neither prefix and also gives None. A first line such
        /// as "10" still counts as SRT, because only the prefix is checked.
        /// </summary>
        private SubType ValidExtension(string fpath)
        {
            using (StreamReader streamReader = new StreamReader(fpath))
            {
                string line;
                do
                {
                    line = streamReader.ReadLine();
                } while (line != null && line.Length == 0 && !streamReader.EndOfStream);

                if (line == null)
                {
                    return SubType.None;
                }

                if (line.StartsWith("<Sami", StringComparison.CurrentCultureIgnoreCase))
                {
                    return SubType.SMI;
                }
                else if (line.StartsWith("1"))
                {
                    return SubType.SRT;
                }
                return SubType.None;
            }
        }

        /// <summary>
        /// Runs the SMIConvState machine over a buffer that is refilled only when empty. Each state
        /// strips what it consumed and leaves the rest for the next pass, so one line can hold a
        /// SYNC, a P and text. Text from several lines is joined with no separator, because
        /// ReadLine drops line breaks.
        /// </summary>
        private StringBuilder GetDatafromSMI(string fpath, string className)
        {
            List<SubtitleData> subLists = new List<SubtitleData>();
            subLists.Clear();
            using (StreamReader streamReader = new StreamReader(fpath, System.Text.Encoding.Default))
            {
                SubtitleData tmp;
                string strLine = "";
                tmp = new SubtitleData();

                SubtitleData prev;
                prev = new SubtitleData();

                StringBuilder strBuffer = new StringBuilder();

                SMIConvState loopState = SMIConvState.FindSync;

                do
                {    
                    if (strBuffer.Length == 0)
                    {
                        strLine = streamReader.ReadLine();
                        strBuffer.Append(strLine);
                    }
                    else
                    {
                        #region Convert SMI
                        switch (loopState)
                        {
                            case SMIConvState.FindSync:
                                // A buffer with no SYNC tag is thrown away whole (see the else
                                // branch).
                                if (strBuffer.ToString().ToLower().Contains("<sync"))
                                {
                                    int idx_start, end_start;
                                    // Positions come from a lowercased copy and are used on the
                                    // original buffer. Example: "<SYNC Start=1500>" gives "start="
                                    // at 6. The value runs from index 12 up to the '>' at 16,
                                    // which is "1500", or 1500 ms.
                                    idx_start = strBuffer.ToString().ToLower().IndexOf("start=", StringComparison.CurrentCultureIgnoreCase);

                                    if (idx_start < 0)
                                    {
                                        idx_start = strBuffer.ToString().ToLower().IndexOf("<sync", StringComparison.CurrentCultureIgnoreCase);
                                    }
                                    end_start = strBuffer.ToString().IndexOf(">", idx_start, StringComparison.CurrentCultureIgnoreCase);
                                    String tmpstr = strBuffer.ToString().Substring(idx_start + 6, end_start - (idx_start + 6));
                                    int resultime;
                                    // If the value does not parse, TryParse leaves resultime at 0,
                                    // so the cue starts at 0.
                                    int.TryParse(tmpstr, out resultime);
                                    tmp.Time = resultime;
                                    //현재 문자열에서 해당 데이터 삭제
                                    int idx_sync = strBuffer.ToString().ToLower().IndexOf("<sync");
                                    // Only the text from "<sync" through its '>' is removed, so a
                                    // P tag or text after it on the same line stays for FindP.
                                    strBuffer.Remove(idx_sync, (end_start + 1) - idx_sync);

                                    //이전 Time2 계산
                                    if (subLists.Count > 0)
                                    {
                                        // Example: previous cue starts at 1000 and this one at
                                        // 3500, so the previous Time2 becomes 3490. The struct is
                                        // copied out, changed and put back at the same index.
                                        int cnt = subLists.Count;
                                        prev = subLists[cnt - 1];
                                        prev.Time2 = tmp.Time - 10;
                                        subLists.RemoveAt(cnt - 1);
                                        subLists.Insert(cnt - 1, prev);
                                    }

                                    loopState = SMIConvState.FindP;
                                }
                                else
                                {

                                    strBuffer.Remove(0, strBuffer.Length);
                                }
                                break;
                            case SMIConvState.FindP:
                                // If the buffer holds no P tag it is dropped, so text between a
                                // SYNC and a P on another line is lost.
                                if (strBuffer.ToString().ToLower().Contains("<p"))
                                {
                                    int idx_p_start, idx_p_end;
                                    idx_p_start = strBuffer.ToString().ToLower().IndexOf("<p", StringComparison.CurrentCultureIgnoreCase);

                                    idx_p_end = strBuffer.ToString().IndexOf(">", idx_p_start, StringComparison.CurrentCultureIgnoreCase);

                                    // The original <P> tag, including its Class, is dropped here.
                                    // The output supplies its own class from className.
                                    strBuffer.Remove(idx_p_start, (idx_p_end + 1) - idx_p_start);

                                    loopState = SMIConvState.FindContent;
                                }
                                else
                                {
                                    strBuffer.Remove(0, strBuffer.Length);
                                }
                                break;
                            case SMIConvState.FindContent:

                                // Text before the next SYNC closes the current cue. The SYNC
                                // itself stays in the buffer, so FindSync reads it on the next
                                // pass without a new ReadLine.
                                if (strBuffer.ToString().ToLower().Contains("<sync"))
                                {
                                    int sync_idx;
                                    sync_idx = strBuffer.ToString().ToLower().IndexOf("<sync");
                                    tmp.Text += strBuffer.ToString().Substring(0, sync_idx);
                                    strBuffer.Remove(0, sync_idx);
                                    tmp.Num = subLists.Count + 1;
                                    subLists.Add(tmp);
                                    tmp = new SubtitleData();
                                    loopState = SMIConvState.FindSync;
                                }
                                else
                                {
                                    // A line with no SYNC is appended whole to the current cue and
                                    // the buffer is emptied so the next line is read.
                                    tmp.Text += strBuffer.ToString();
                                    strBuffer.Remove(0,strBuffer.Length);
                                }

                                break;
                        }
                        #endregion
                    }
                } while (!streamReader.EndOfStream || strBuffer.Length > 0);

                // The cue still being filled when the file ends is always added after the loop.
                tmp.Num = subLists.Count + 1;
                // The last cue has no following SYNC, so it is given 5000 ms. Example: start 60000
                // gives Time2 65000.
                tmp.Time2 = 5000 + tmp.Time;
                // Removes the closing tags that end up in the last cue's text. The match is
                // case-sensitive. A last SYNC with no text gives an empty cue.
                tmp.Text = System.Text.RegularExpressions.Regex.Replace(tmp.Text ?? "", "</BODY>", " ");
                tmp.Text = System.Text.RegularExpressions.Regex.Replace(tmp.Text, "</SAMI>", " ");
                subLists.Add(tmp);
            }

            #region Create SAMI format string
            // Each cue becomes a SYNC with its start time and a P carrying className, a line
            // break, then its text. Time2 is not written for SAMI input.
            StringBuilder _return = new StringBuilder();

            foreach (var subtitle in subLists)
            {
                _return.Append(string.Format("<SYNC Start={0}><P Class={2}>\r\n{1}", subtitle.Time, subtitle.Text, className));
                _return.AppendLine();
            }
            #endregion
            return _return;
        }
        /// <summary>
        /// Builds the output as header, then the first block, then the second, then the closing
        /// tags. The two header variants differ only in the order of the .KRCC and .ENCC style
        /// rules. Both open with the same two cues at 10 ms. The header is a verbatim string, so
        /// its indentation is written out as is.
        /// </summary>
        private StringBuilder MergeSMI(StringBuilder kor, StringBuilder eng, bool Sub_position)
        {
            StringBuilder tmpBuilder = new StringBuilder();


            #region
            string samisrc;
            
            if (Sub_position == true)
            {
                samisrc = @"<SAMI>
            <HEAD>
            <TITLE>PelveLor</TITLE>
            <STYLE TYPE=""text/css"">
            <!--
            P { margin-left:2pt; margin-right:2pt; margin-bottom:1pt;
                font-size:20pt; text-align:center; font-weight:bold;
                color:white; }
            .ENCC { Name:English; lang:en-US; SAMIType:CC; }
            .KRCC { Name:한국어; lang:ko-KR; SAMIType:CC; }
            -->
            </STYLE>
            </HEAD>
            <BODY>
            <SYNC Start=10><P Class=ENCC> PelveLor http://smimerge.example
            <SYNC Start=10><P Class=KRCC> Misalor 통합 자막 생성기 http://smimerge.example  
            ";
            }
            else
            {
                samisrc = @"<SAMI>
            <HEAD>
            <TITLE>PelveLor</TITLE>
            <STYLE TYPE=""text/css"">
            <!--
            P { margin-left:2pt; margin-right:2pt; margin-bottom:1pt;
                font-size:20pt; text-align:center; font-weight:bold;
                color:white; }
            .KRCC { Name:한국어; lang:ko-KR; SAMIType:CC; }
            .ENCC { Name:English; lang:en-US; SAMIType:CC; }
            -->
            </STYLE>
            </HEAD>
            <BODY>
            <SYNC Start=10><P Class=ENCC> PelveLor http://smimerge.example
            <SYNC Start=10><P Class=KRCC> Misalor 통합 자막 생성기 http://smimerge.example  
            ";
            }
            #endregion
            tmpBuilder.Append(samisrc);
            tmpBuilder.AppendLine();
            tmpBuilder.Append(kor.ToString());
            tmpBuilder.AppendLine();
            tmpBuilder.Append(eng.ToString());
            tmpBuilder.AppendLine();
            tmpBuilder.Append(@"</BODY></SAMI>");

            return tmpBuilder;
        }
        /// <summary>
        /// The path is the folder, a backslash, and the input name without its extension plus
        /// ".smi". An existing file of that name is overwritten. Output is UTF-8, while inputs are
        /// read with Encoding.Default. If the output folder is the first input's own folder and
        /// that input is .smi, the input is replaced.
        /// </summary>
        private void MakeFile(StringBuilder content, string outpath, string fname)
        {
            string justname = Path.GetFileNameWithoutExtension(fname);

            string full_path = outpath + "\\" + justname + ".smi";

            StreamWriter writer = new StreamWriter(full_path, false, Encoding.UTF8);
            writer.Write(content.ToString());
            writer.Close();
        }
        /// <summary>
        /// States of the SRT reader. A cue number moves the reader straight to Time, and text lines
        /// are gathered in Text.
        /// </summary>
        private enum SRTconvState {InitialPosition = 0, Number = 1, Time = 2,  Text = 3}
        /// <summary>
        /// Reads one line per pass and skips blank lines. A file that parses to no cues still adds
        /// one empty cue after the loop.
        /// </summary>
        private StringBuilder GetDatafromSRT(string fpath, string className)
        {
            List<SubtitleData> subLists = new List<SubtitleData>();
            StringBuilder _return = new StringBuilder();

            subLists.Clear();
            using (StreamReader streamReader = new StreamReader(fpath, System.Text.Encoding.Default))
            {
                string line;
                bool isMultiline = false;
                SubtitleData tmp = new SubtitleData();
                SRTconvState loopstate = SRTconvState.InitialPosition;
               

                do
                {
                    line = streamReader.ReadLine();
                    if (line.Length == 0) continue;

                    int iResult=0;
                    bool bResult;

                    switch (loopstate)
                    {
                        #region InitialPosition
                        case SRTconvState.InitialPosition:

                            // Everything before a line that parses as exactly 1 is ignored.
                            bResult = Int32.TryParse(line, out iResult);
                            if (bResult && iResult == 1)
                            {
                                tmp.Num = 1;
                                loopstate = SRTconvState.Time;
                            }
                            break;
                        #endregion

                        #region Time
                        case SRTconvState.Time:
                            if (line.Contains("-->"))
                            {
                                // Example: "00:01:02,500 --> 00:01:04,000" splits into two stamps.
                                // Each stamp is split on ':' and ',' into at most four parts. The
                                // start is 0*3600000 + 1*60000 + 2*1000 + 500 = 62500 ms.
                                // Int32.Parse accepts the spaces left around the arrow.
                                string[] Times = line.Split(new string[] { "-->" }, StringSplitOptions.RemoveEmptyEntries);

                                if (Times.Length == 2)
                                {
                                    // The limit of 4 keeps any further separators inside the last
                                    // part.
                                    string[] StartTime = Times[0].Split(new char[] { ':', ',' }, 4, StringSplitOptions.RemoveEmptyEntries); //format hh:mm:ss,miliseconds
                                    for (int i = 0; i < StartTime.Length; i++)
                                    {
                                        string num = StartTime[i];
                                        // Parts are added to Time, which starts at 0 in a fresh
                                        // cue. Fewer than four parts just adds fewer terms.
                                        if (i == 0) //format hh
                                            tmp.Time += Int32.Parse(num) * 60 * 60 * 1000;
                                        else if (i == 1)//format mm
                                            tmp.Time += Int32.Parse(num) * 60 * 1000;
                                        else if (i == 2)//format ss
                                            tmp.Time += Int32.Parse(num) * 1000;
                                        else if (i == 3)
                                            tmp.Time += Int32.Parse(num);//format miliseconds
                                    }

                                    string[] EndTime = Times[1].Split(new char[] { ':', ',' }, 4, StringSplitOptions.RemoveEmptyEntries);
                                    for (int i = 0; i < EndTime.Length; i++)
                                    {
                                        string num = EndTime[i];
                                        if (i == 0) //format hh
                                            tmp.Time2 += Int32.Parse(num) * 60 * 60 * 1000;
                                        else if (i == 1)//format mm
                                            tmp.Time2 += Int32.Parse(num) * 60 * 1000;
                                        else if (i == 2)//format ss
                                            tmp.Time2 += Int32.Parse(num) * 1000;
                                        else if (i == 3)
                                            tmp.Time2 += Int32.Parse(num);//format miliseconds
                                    }
                                    loopstate = SRTconvState.Text;
                                }
                                else
                                {
                                    // Without a start and an end time the cue is skipped: lines
                                    // are passed over until the next time line.
                                    loopstate = SRTconvState.Time;
                                }
                            }
                            break;
                        #endregion

                        #region Text
                        case SRTconvState.Text:
                            bResult = Int32.TryParse(line, out iResult);
                            // Any line that parses as an integer ends the cue and starts the next
                            // one with that number. A subtitle line made only of digits is
                            // therefore read as a cue number, not as text.
                            if (bResult) //if next line is num. change time mode.
                            {
                                subLists.Add(tmp);
                                tmp = new SubtitleData();
                                tmp.Num = iResult;
                                isMultiline = false;

                                loopstate = SRTconvState.Time;
                            }
                            else    //multiline subtitle
                            {
                                // Lines after the first are joined with <br>, so "Hello" then
                                // "World" gives "Hello<br>World".
                                if (isMultiline)
                                {
                                    tmp.Text += "<br>" + line;
                                }
                                else
                                {
                                    tmp.Text += line;
                                }
                                isMultiline = true;
                            }
                            break;
                        #endregion
                    }
                } while (!streamReader.EndOfStream);
                // The cue being filled at end of file has no following number to close it, so it
                // is added here.
                subLists.Add(tmp); //Last subtitle add
                #region Create SAMI format string
                foreach (var subtitle in subLists)
                {
                    // Only text that is exactly one space is skipped. A cue with null text still
                    // writes two SYNC entries with no text.
                    if (subtitle.Text != " ")
                    {
                        _return.Append(string.Format("<SYNC Start={0}><P Class={2}>\r\n{1}", subtitle.Time, subtitle.Text, className));
                        _return.AppendLine();

                        // An &nbsp; entry at the end time clears the cue from the screen.
                        _return.Append(string.Format("<SYNC Start={0}><P Class={1}>&nbsp;", subtitle.Time2, className));
                        _return.AppendLine();
                    }
                }
                #endregion
            }
            return _return;
        }

    }
}
