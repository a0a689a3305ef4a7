// Stand-in for the NEE audio stream parser (NeAudioStreamParserClass): DoParsing returns at once and reads the stream's file in the background, reporting Progress.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace NEE
{
    public interface INeAudioStreamParser
    {
        void SetParsingStream(string fileName, int streamId);
        void DoParsing();
        void CancelParsing();
        /// <summary>0..100.</summary>
        int Progress { get; }
    }

    public class NeAudioStreamParserClass : INeAudioStreamParser
    {
        private string _fileName;
        private int _progress;
        private ParsingRun _run;

        private class ParsingRun
        {
            internal volatile bool Cancelled;
        }

        public int Progress
        {
            get { return _progress; }
        }

        public void SetParsingStream(string fileName, int streamId)
        {
            _fileName = fileName;
        }

        public void DoParsing()
        {
            CancelParsing();

            FileStream stream;
            try
            {
                stream = File.OpenRead(_fileName);
            }
            catch (Exception ex)
            {
                throw new COMException("Cannot open audio stream " + _fileName + ": " + ex.Message, unchecked((int)0x80004005));
            }

            ParsingRun run = new ParsingRun();
            _run = run;
            _progress = 0;
            new Thread(() => Parse(stream, run)) { IsBackground = true }.Start();
        }

        public void CancelParsing()
        {
            ParsingRun run = _run;
            if (run != null)
            {
                run.Cancelled = true;
                _run = null;
            }
        }

        private void Parse(FileStream stream, ParsingRun run)
        {
            using (stream)
            {
                long length = stream.Length;
                long done = 0;
                byte[] buffer = new byte[64 * 1024];
                int read;
                while (!run.Cancelled && (read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    done += read;
                    if (!run.Cancelled && done < length)
                    {
                        _progress = (int)(done * 100 / length);
                    }
                }
                if (!run.Cancelled)
                {
                    _progress = 100;
                }
            }
        }
    }
}
