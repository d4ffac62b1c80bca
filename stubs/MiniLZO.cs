// Stand-in for the MiniLZO library: an LZO1X decompressor written from the LZO1X stream format,
// used by SaveReader to unpack the X-Ray save data.
namespace LostAlphaConfigurator.Readers
{
    public static class MiniLZO
    {
        /// <summary>
        /// Decompresses the LZO1X stream <paramref name="p_src"/> into <paramref name="p_dst"/>
        /// </summary>
        public static void Decompress(byte[] p_src, byte[] p_dst)
        {
            int l_ip = 0, l_op = 0, l_t, l_pos;

            if (p_src[l_ip] > 17)
            {
                l_t = p_src[l_ip++] - 17;
                if (l_t < 4)
                {
                    goto MatchNext;
                }

                Copy(p_src, ref l_ip, p_dst, ref l_op, l_t);
                goto FirstLiteralRun;
            }

        Loop:
            l_t = p_src[l_ip++];
            if (l_t >= 16)
            {
                goto Match;
            }

            if (l_t == 0)
            {
                l_t = 15 + ReadLength(p_src, ref l_ip);
            }

            Copy(p_src, ref l_ip, p_dst, ref l_op, l_t + 3);

        FirstLiteralRun:
            l_t = p_src[l_ip++];
            if (l_t >= 16)
            {
                goto Match;
            }

            l_pos = l_op - (1 + 0x0800) - (l_t >> 2) - (p_src[l_ip++] << 2);
            CopyMatch(p_dst, ref l_op, l_pos, 3);
            goto MatchDone;

        Match:
            if (l_t >= 64)
            {
                l_pos = l_op - 1 - ((l_t >> 2) & 7) - (p_src[l_ip++] << 3);
                l_t = (l_t >> 5) + 1;
            }
            else if (l_t >= 32)
            {
                l_t &= 31;
                if (l_t == 0)
                {
                    l_t = 31 + ReadLength(p_src, ref l_ip);
                }

                l_pos = l_op - 1 - ((p_src[l_ip] >> 2) + (p_src[l_ip + 1] << 6));
                l_ip += 2;
                l_t += 2;
            }
            else if (l_t >= 16)
            {
                l_pos = l_op - ((l_t & 8) << 11);
                l_t &= 7;
                if (l_t == 0)
                {
                    l_t = 7 + ReadLength(p_src, ref l_ip);
                }

                l_pos -= (p_src[l_ip] >> 2) + (p_src[l_ip + 1] << 6);
                l_ip += 2;
                if (l_pos == l_op)
                {
                    return;
                }

                l_pos -= 0x4000;
                l_t += 2;
            }
            else
            {
                l_pos = l_op - 1 - (l_t >> 2) - (p_src[l_ip++] << 2);
                l_t = 2;
            }

            CopyMatch(p_dst, ref l_op, l_pos, l_t);

        MatchDone:
            l_t = p_src[l_ip - 2] & 3;
            if (l_t == 0)
            {
                goto Loop;
            }

        MatchNext:
            Copy(p_src, ref l_ip, p_dst, ref l_op, l_t);
            l_t = p_src[l_ip++];
            goto Match;
        }

        private static void Copy(byte[] p_src, ref int p_ip, byte[] p_dst, ref int p_op, int p_count)
        {
            System.Buffer.BlockCopy(p_src, p_ip, p_dst, p_op, p_count);
            p_ip += p_count;
            p_op += p_count;
        }

        private static void CopyMatch(byte[] p_dst, ref int p_op, int p_pos, int p_count)
        {
            // byte by byte: a match may overlap the bytes it writes
            while (p_count-- > 0)
            {
                p_dst[p_op++] = p_dst[p_pos++];
            }
        }

        private static int ReadLength(byte[] p_src, ref int p_ip)
        {
            var l_length = 0;
            while (p_src[p_ip] == 0)
            {
                l_length += 255;
                p_ip++;
            }

            return l_length + p_src[p_ip++];
        }
    }
}
