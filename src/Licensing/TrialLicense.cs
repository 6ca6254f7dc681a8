/*
 * Parses a pipe-delimited trial license string into three text segments, a stored checksum and a
 * first-use time, then answers validity and expiry questions about it. The constructor fills the
 * fields once. ChecksumMatches and ValidateKey both recompute a 48-bit checksum over the
 * concatenated segments: the first compares it with the stored checksum, the second with a
 * 16-character hex key after removing a per-index mask. IsTrialExpired applies a 15-day window
 * only when the second and third segments equal two fixed encoded values. Small static wrappers do
 * the casts, parsing, string and time operations that these checks share.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace Licensing
{
    sealed class TrialLicense : License
    {

        /// <summary>
        /// Holds the raw input even when parsing fails, because it is assigned before the try
        /// block.
        /// </summary>
        object licenseKey;

        DateTime firstUseTime;

        object segmentOne;
        object segmentTwo;
        object segmentThree;
        long checksum;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal TrialLicense(string data)
        {
            licenseKey = data;
            // Both numbers are parsed before any field is set, so a null or malformed string
            // (fewer than five parts, non-numeric text) leaves the segments null, checksum 0 and
            // firstUseTime at DateTime.MinValue, and the exception is swallowed.
            try
            {
                string[] parts = data.Split('|');
                long sum = ParseInt64(parts[3], 10);
                // The fifth part is read as a base-10 tick count.
                DateTime time = new DateTime(ParseInt64(parts[4], 10));
                segmentOne = parts[0];
                segmentTwo = parts[1];
                segmentThree = parts[2];
                checksum = sum;
                firstUseTime = time;
            }
            catch
            {
            }
        }

        public override string LicenseKey
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (string)licenseKey; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Dispose()
        {
            firstUseTime = DateTime.MinValue;

            licenseKey = null;
            segmentOne = null;
            segmentTwo = null;
            segmentThree = null;
            checksum = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool ChecksumMatches()
        {
            // Null segments concatenate as empty text, whose checksum is 0x100000000000, so this
            // never equals a zero stored checksum.
            return ComputeChecksum((string)ConcatSegments(segmentOne, segmentTwo, segmentThree)) == checksum;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool ValidateKey(string key)
        {
            // Key layout: 12 hex digits of masked checksum, then 2 hex digits of maximum index,
            // then 2 hex digits of index. For example, a key ending in "0A03" gives maxIndex 10
            // and index 3, which selects the case 3 mask.
            if (GetKeyLength(key) == 16)
            {
                try
                {
                    string body = (string)ExtractPart(key, 0, 12);
                    int maxIndex = ParseInt32(ExtractPart(key, 12, 2), 16);
                    int index = ParseInt32(ExtractPart(key, 14, 2), 16);
                    // An index above maxIndex rejects the key. Index 0, or anything above 10,
                    // matches no case and leaves mask 0, so the body is compared unmasked.
                    if (index <= maxIndex)
                    {
                        long mask = 0L;
                        switch (index)
                        {
                            case 1: mask = 11025688235052L; break;
                            case 2: mask = 15739821895610L; break;
                            case 3: mask = 14125773275247L; break;
                            case 4: mask = 16890156873408L; break;
                            case 5: mask = 6763631480243L; break;
                            case 6: mask = 16875904179123L; break;
                            case 7: mask = 1196327650051L; break;
                            case 8: mask = 9116363790593L; break;
                            case 9: mask = 8320446033737L; break;
                            case 10: mask = 3889117578647L; break;
                        }
                        // Twelve hex digits fit in 48 bits, the same width ComputeChecksum
                        // returns.
                        long value = ParseInt64(body, 16) ^ mask;
                        return value == ComputeChecksum((string)ConcatSegments(segmentOne, segmentTwo, segmentThree));
                    }
                }
                catch
                {
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool AreSegmentsValid()
        {
            // Both comparisons must hold; null segments from a failed parse make this false.
            return IsEqualString(segmentTwo, StringDecoder.jt("MgAzADAANAA=")) && IsEqualString(segmentThree, StringDecoder.jt("MQA5ADYANwA="));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool IsTrialExpired()
        {
            // Segments that don't match report "not expired" rather than expired.
            if (!AreSegmentsValid()) return false;

            // A first-use time later than now is treated as expired.
            if (IsAfter(firstUseTime, GetCurrentTime()))
                return true;
            // Only a span strictly longer than 15 days expires, so exactly 15 days still passes.
            // The current time is read twice, once per comparison.
            return IsLongerThan(GetElapsed(GetCurrentTime(), firstUseTime), new TimeSpan(15, 0, 0, 0));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long ComputeChecksum(string text)
        {
            // CRC-style loop: each character is XORed into bits 8 to 15, then shifted left eight
            // times, XORing in 0x3FD whenever bit 15 was set before the shift. The running value
            // is not masked inside the loop, and bits shifted past 64 are dropped.
            long crc = 0L;
            int position = 0;
            int remaining = GetKeyLength(text);
            while (--remaining >= 0)
            {
                crc ^= (long)GetCharAt(text, position++) << 8;
                for (int bit = 0; bit < 8; bit++)
                {
                    if ((crc & 0x8000L) == 0x8000L)
                        crc = (crc << 1) ^ 0x3FDL;
                    else
                        crc <<= 1;
                }
            }
            // Forcing bit 44 on means the result is never zero; an empty string yields
            // 0x100000000000.
            if ((crc & 0x100000000000L) == 0L)
                crc |= 0x100000000000L;
            // Keeps only the low 48 bits.
            return crc & 0xFFFFFFFFFFFFL;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal DateTime GetFirstUseTime()
        {
            return this.firstUseTime;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetSegmentOne()
        {
            return (string)this.segmentOne;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetSegmentTwo()
        {
            return (string)this.segmentTwo;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string GetSegmentThree()
        {
            return (string)this.segmentThree;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal long GetChecksum()
        {
            return this.checksum;
        }

        /// <summary>
        /// String concatenation turns null arguments into empty text instead of throwing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatSegments(object first, object second, object third)
        {
            return (string)first + (string)second + (string)third;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetKeyLength(object value)
        {
            return ((string)value).Length;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ExtractPart(object value, int start, int length)
        {
            return ((string)value).Substring(start, length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ParseInt32(object value, int fromBase)
        {
            return Convert.ToInt32((string)value, fromBase);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long ParseInt64(object value, int fromBase)
        {
            return Convert.ToInt64((string)value, fromBase);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEqualString(object first, object second)
        {
            return (string)first == (string)second;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime GetCurrentTime()
        {
            return DateTime.Now;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsAfter(DateTime first, DateTime second)
        {
            return first > second;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static TimeSpan GetElapsed(DateTime first, DateTime second)
        {
            return first - second;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsLongerThan(TimeSpan first, TimeSpan second)
        {
            return first > second;
        }

        /// <summary>
        /// Copies static initialization data identified by the field handle into the given array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void FillArrayFromHandle(object array, RuntimeFieldHandle fieldHandle)
        {
            RuntimeHelpers.InitializeArray((Array)array, fieldHandle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static char[] ToCharacters(object value)
        {
            return ((string)value).ToCharArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static char GetCharAt(object value, int index)
        {
            return ((string)value)[index];
        }

        /// <summary>
        /// Constant predicates that ignore all state.
        /// </summary>
        internal static bool IsAlwaysTrue()
        {
            return true;
        }

        internal static bool IsAlwaysFalse()
        {
            return false;
        }
    }
}
