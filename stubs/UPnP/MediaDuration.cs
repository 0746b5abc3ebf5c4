// Stand-in helper of the home network's media server (UPNPAVTOOLKITlib.ContentDirectoryClass): reads
// a media file's playing time from its headers, as a media server does for res@duration. It knows
// MP4/QuickTime (mvhd), WAV (fmt and data chunks) and MP3 (Xing/Info frame count, else the
// constant bit rate of the first frame); for other files, or headers it cannot read, the
// duration is unknown.
using System;
using System.IO;
using System.Text;

namespace UPnPStandIn
{
    internal static class MediaDuration
    {
        public static TimeSpan? Read(string path)
        {
            try
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    switch (Path.GetExtension(path).ToLowerInvariant())
                    {
                        case ".mp4":
                        case ".m4v":
                        case ".m4a":
                        case ".mov":
                            return Mp4(reader, reader.BaseStream.Length);
                        case ".wav":
                            return Wav(reader);
                        case ".mp3":
                            return Mp3(reader);
                        default:
                            return null;
                    }
                }
            }
            catch (IOException)
            {
                return null;
            }
        }

        private static long BigEndian(BinaryReader reader, int bytes)
        {
            long value = 0;
            foreach (byte b in reader.ReadBytes(bytes))
                value = (value << 8) | b;
            return value;
        }

        private static string Tag(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        /// <summary>
        /// Walks the boxes up to end, into moov, to the movie header's time scale and duration.
        /// </summary>
        private static TimeSpan? Mp4(BinaryReader reader, long end)
        {
            Stream stream = reader.BaseStream;
            while (stream.Position + 8 <= end)
            {
                long start = stream.Position;
                long size = BigEndian(reader, 4);
                string type = Tag(reader);
                if (size == 1)
                    size = BigEndian(reader, 8);
                else if (size == 0)
                    size = end - start;
                if (type == "moov")
                    return Mp4(reader, start + size);
                if (type == "mvhd")
                {
                    int version = reader.ReadByte();
                    reader.ReadBytes(3 + (version == 1 ? 16 : 8));
                    long timeScale = BigEndian(reader, 4);
                    long duration = BigEndian(reader, version == 1 ? 8 : 4);
                    return timeScale > 0 ? TimeSpan.FromSeconds((double)duration / timeScale) : (TimeSpan?)null;
                }
                if (size < 8)
                    return null;
                stream.Position = start + size;
            }
            return null;
        }

        private static TimeSpan? Wav(BinaryReader reader)
        {
            if (Tag(reader) != "RIFF")
                return null;
            reader.ReadInt32();
            if (Tag(reader) != "WAVE")
                return null;
            long byteRate = 0;
            while (reader.BaseStream.Position + 8 <= reader.BaseStream.Length)
            {
                string id = Tag(reader);
                long size = reader.ReadUInt32();
                long next = reader.BaseStream.Position + size + (size & 1);
                if (id == "fmt ")
                {
                    reader.ReadBytes(8);
                    byteRate = reader.ReadUInt32();
                }
                else if (id == "data")
                {
                    return byteRate > 0 ? TimeSpan.FromSeconds((double)size / byteRate) : (TimeSpan?)null;
                }
                reader.BaseStream.Position = next;
            }
            return null;
        }

        private static readonly int[] Mpeg1Layer3Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] Mpeg2Layer3Kbps = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        private static readonly int[] SampleRates = { 44100, 48000, 32000 };

        private static TimeSpan? Mp3(BinaryReader reader)
        {
            Stream stream = reader.BaseStream;
            byte[] id3 = reader.ReadBytes(10);
            long audioStart = 0;
            if (id3.Length == 10 && Encoding.ASCII.GetString(id3, 0, 3) == "ID3")
                audioStart = 10 + (id3[6] << 21 | id3[7] << 14 | id3[8] << 7 | id3[9]) + ((id3[5] & 0x10) != 0 ? 10 : 0);
            stream.Position = audioStart;
            byte[] frame = reader.ReadBytes(4);
            if (frame.Length < 4 || frame[0] != 0xFF || (frame[1] & 0xE0) != 0xE0 || ((frame[1] >> 1) & 3) != 1)
                return null;
            bool mpeg1 = ((frame[1] >> 3) & 3) == 3;
            int versionShift = mpeg1 ? 0 : ((frame[1] >> 3) & 3) == 2 ? 1 : 2;
            int bitRateIndex = frame[2] >> 4, sampleRateIndex = (frame[2] >> 2) & 3;
            if (bitRateIndex == 0 || bitRateIndex == 15 || sampleRateIndex == 3)
                return null;
            int sampleRate = SampleRates[sampleRateIndex] >> versionShift;
            bool mono = (frame[3] >> 6) == 3;
            stream.Position = audioStart + 4 + (mpeg1 ? (mono ? 17 : 32) : (mono ? 9 : 17));
            string tag = Tag(reader);
            if ((tag == "Xing" || tag == "Info") && (BigEndian(reader, 4) & 1) != 0)
                return TimeSpan.FromSeconds((double)BigEndian(reader, 4) * (mpeg1 ? 1152 : 576) / sampleRate);
            int kbps = (mpeg1 ? Mpeg1Layer3Kbps : Mpeg2Layer3Kbps)[bitRateIndex];
            // Without a Xing or Info frame count, the bytes after the tag are divided by the first
            // frame's bit rate alone. For example, 4,000,000 bytes at 128 kbps gives 4,000,000 × 8
            // / 128,000 = 250 seconds, so a variable-bit-rate file without that header gets only
            // an estimate.
            return TimeSpan.FromSeconds((stream.Length - audioStart) * 8.0 / (kbps * 1000));
        }
    }
}
