/*
 * Reads 32-bit integers from a stream by filling a 4-byte buffer and decoding it with
 * BitConverter, which uses the machine's byte order.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace LostAlphaConfigurator.Extension {
	public static class StreamExtension {
		public static async Task<int> ReadInt32Async(this Stream p_stream) {
			var l_buffer = new byte[4];
			// If the stream yields fewer than 4 bytes, the rest of the buffer stays zero and is
			// decoded as zero.
			await p_stream.ReadAsync(l_buffer, 0, 4).ConfigureAwait(false);

			return BitConverter.ToInt32(l_buffer, 0);
		}

		public static int ReadInt32(this Stream p_stream) {
			var l_buffer = new byte[4];
			p_stream.Read(l_buffer, 0, 4);

			return BitConverter.ToInt32(l_buffer, 0);
		}

		public static async Task<uint> ReadUInt32Async(this Stream p_stream) {
			var l_buffer = new byte[4];
			await p_stream.ReadAsync(l_buffer, 0, 4).ConfigureAwait(false);

			return BitConverter.ToUInt32(l_buffer, 0);
		}
	}
}
