/*
 * Each test writes subtitle files into its own temporary folder and calls
 * SMIMerge.Instance.DoMerge with the first file, the second file, the output folder and a flag. It
 * then reads the merged .smi, which is named after the first file and placed in the output folder.
 * The tests check how SRT times and lines become SAMI cues, how the flag orders the two styles in
 * the header, how a body that ends right after its last SYNC is kept, and that an unaccepted
 * format gives false and writes no file.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace PelveLor.Tests
{
    public class SMIMergeTests : IDisposable
    {
        /// <summary>
        /// Two KRCC cues at 1000 and 3000 ms, written with \n line endings, while the assertions
        /// expect \r\n in the output.
        /// </summary>
        private const string Smi = "<SAMI>\n<HEAD>\n<TITLE>t</TITLE>\n</HEAD>\n<BODY>\n"
            + "<SYNC Start=1000><P Class=KRCC>\nfirst cue\n"
            + "<SYNC Start=3000><P Class=KRCC>\nsecond cue\n</BODY>\n</SAMI>\n";
        /// <summary>
        /// The second cue starts at 00:01:02,500, which is 62 s and 500 ms, or 62500 ms, and ends
        /// at 64000 ms. Its two text lines are expected to be joined with &lt;br&gt;.
        /// </summary>
        private const string Srt = "1\n00:00:01,000 --> 00:00:02,000\nfirst line\n\n"
            + "2\n00:01:02,500 --> 00:01:04,000\nline one\nline two\n";

        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own GUID-named folder,
        /// which Dispose deletes with everything in it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly string outFolder;

        public SMIMergeTests()
        {
            Directory.CreateDirectory(folder);
            outFolder = Path.Combine(folder, "out");
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, text);
            return path;
        }

        // MakeFile joins folder and name with a backslash, as on Windows.
        private string Merged(string name)
        {
            return outFolder + "\\" + name + ".smi";
        }

        [Fact]
        public void MergesSmiOfListOneWithSrtOfListTwo()
        {
            // The first input is SAMI and the second is SRT. The output keeps the KRCC cues and
            // adds the SRT cues as ENCC.
            Assert.True(SMIMerge.Instance.DoMerge(Write("movie.smi", Smi), Write("episode.srt", Srt), outFolder, true));

            string text = File.ReadAllText(Merged("movie"));
            Assert.Contains("<SYNC Start=1000><P Class=KRCC>\r\nfirst cue", text);
            Assert.Contains("<SYNC Start=3000><P Class=KRCC>\r\nsecond cue", text);
            Assert.Contains("<SYNC Start=1000><P Class=ENCC>\r\nfirst line", text);
            Assert.Contains("<SYNC Start=62500><P Class=ENCC>\r\nline one<br>line two", text);
            // An SRT cue's end time becomes a separate blank ENCC sync at that time.
            Assert.Contains("<SYNC Start=64000><P Class=ENCC>&nbsp;", text);
            // A single </BODY> shows that the second file's cues are inserted into the first
            // file's body and not appended after it.
            Assert.Single(Regex.Matches(text, "</BODY>"));
        }

        [Fact]
        public void MergeOptionOrdersTheStylesInTheHeader()
        {
            string smi = Write("movie.smi", Smi);
            string srt = Write("episode.srt", Srt);

            SMIMerge.Instance.DoMerge(smi, srt, outFolder, true);
            string text = File.ReadAllText(Merged("movie"));
            // With the flag set to true, the ENCC style comes before KRCC in the header. With
            // false, KRCC comes first.
            Assert.True(text.IndexOf(".ENCC {") < text.IndexOf(".KRCC {"));

            SMIMerge.Instance.DoMerge(smi, srt, outFolder, false);
            text = File.ReadAllText(Merged("movie"));
            Assert.True(text.IndexOf(".KRCC {") < text.IndexOf(".ENCC {"));
        }

        [Fact]
        public void LastSyncIsMergedWhenTheFileEndsWithIt()
        {
            string srt = Write("episode.srt", Srt);
            // The input ends with a SYNC tag that has no text yet. The cases below add either text
            // followed directly by the closing tags, or just a newline.
            string head = "<SAMI>\n<BODY>\n<SYNC Start=1000><P Class=KRCC>\nfirst cue\n<SYNC Start=3000><P Class=KRCC>";

            Assert.True(SMIMerge.Instance.DoMerge(Write("text.smi", head + "\nsecond cue</BODY></SAMI>"), srt, outFolder, true));
            Assert.Contains("<SYNC Start=3000><P Class=KRCC>\r\nsecond cue", File.ReadAllText(Merged("text")));

            // Even with no cue text and no closing tags, the 3000 ms SYNC is still written.
            Assert.True(SMIMerge.Instance.DoMerge(Write("empty.smi", head + "\n"), srt, outFolder, true));
            Assert.Contains("<SYNC Start=3000><P Class=KRCC>\r\n", File.ReadAllText(Merged("empty")));
        }

        [Fact]
        public void UnknownFormatFailsWithoutWritingAFile()
        {
            // A WebVTT file, which DoMerge is expected to reject by returning false.
            string vtt = Write("movie.vtt", "\nWEBVTT\n\n00:00.000 --> 00:01.000\ntext\n");

            Assert.False(SMIMerge.Instance.DoMerge(Write("movie.smi", Smi), vtt, outFolder, true));
            Assert.False(File.Exists(Merged("movie")));
        }
    }
}
