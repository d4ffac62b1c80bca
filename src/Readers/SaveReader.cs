/*
 * Reads a compressed save-game stream and fills a SaveGame with the level name, health and in-game
 * date found in it. ValidSave or ValidSaveAsync checks the first eight bytes and leaves the stream
 * just past them. ReadSave or ReadSaveAsync then reads a length, decompresses the rest with
 * MiniLZO and walks the decompressed buffer as a sequence of id/size chunks. Only object chunks
 * and game-time chunks are decoded, and all other chunks are skipped. TryGetLevelName turns a
 * graph id into a level name using fixed id ranges.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LostAlphaConfigurator.Infrastructures;
using LostAlphaConfigurator.Models;
using LostAlphaConfigurator.Services;
using static LostAlphaConfigurator.Services.IoC;
using LostAlphaConfigurator.Extension;

namespace LostAlphaConfigurator.Readers
{
    /// <summary>
    /// Reads save game files
    /// </summary>
    public static class SaveReader
    {
        /// <summary>
        /// Reads game save
        /// </summary>
        /// <param name="p_stream">The save <see cref="Stream"/></param>
        /// <param name="p_saveGame">The game save data <see cref="SaveGame"/></param>
        public static void ReadSave(Stream p_stream, SaveGame p_saveGame)
        {
            // This Int32 is the size of the buffer that MiniLZO fills. It is read from the
            // stream's current position, so the caller must already have moved past the leading
            // bytes, as ValidSave does.
            var l_compressedDataLength = p_stream.ReadInt32();
            // A negative length would make the array allocation below throw. A stream shorter than
            // 12 bytes would give a negative compressed-buffer size.
            if (l_compressedDataLength < 0 || p_stream.Length < 12)
            {
                throw new InvalidDataException("Invalid save data length");
            }

            // Length - 12 bytes are read from the current position. If ValidSave started at offset
            // 0 and the length Int32 was then read here, the position is 12, so this buffer covers
            // exactly the rest of the stream.
            byte[]
                l_compressedData = new byte[p_stream.Length - 12],
                l_decompressedData = new byte[l_compressedDataLength];

            // Read compressed data
            p_stream.Read(l_compressedData, 0, l_compressedData.Length);

            // Decompress data
            MiniLZO.Decompress(l_compressedData, l_decompressedData);

            // The decompressed buffer is a flat run of chunks, each with an Int32 id and an Int32
            // size followed by its payload. The loop ends once the position reaches the end of the
            // buffer.
            using (var l_memoryReader = new MemoryStream(l_decompressedData))
            using (var l_binaryReader = new BinaryReader(l_memoryReader))
            {
                // Read decompressed data
                while (l_binaryReader.BaseStream.Position < l_binaryReader.BaseStream.Length)
                {
                    // The id is kept as a raw Int32 so that values not defined in ChunkData can
                    // still be logged and sent to the default branch.
                    var l_chunkId = l_binaryReader.ReadInt32();

                    var l_chunkSize = l_binaryReader.ReadInt32();
                    // A negative size is rejected because it would seek backwards, and the loop
                    // could then read the same chunk again forever.
                    if (l_chunkSize < 0)
                    {
                        throw new InvalidDataException($"Invalid chunk size {l_chunkSize}");
                    }

                    // Enum.GetName returns null for an id that ChunkData does not define, so the
                    // interpolated name is empty in that case.
                    LogFactory.Log(
                        $"Founded chunk: {Enum.GetName(typeof(ChunkData), l_chunkId)} size {l_chunkSize} bytes",
                        LogLevel.Debug);

                    // Casting any Int32 to the enum succeeds, so an unknown id simply falls
                    // through to the default branch.
                    switch ((ChunkData)l_chunkId)
                    {
                        // The payload start is recorded before any reads. The seek at the end of
                        // this case can then jump to start + chunk size, whatever the two
                        // length-prefixed blocks actually consumed.
                        case ChunkData.ObjectChunkData:
                            {
                                // skip packet size
                                var l_position = l_binaryReader.BaseStream.Position;
                                // The first four bytes of the payload are stepped over without
                                // being read.
                                l_binaryReader.BaseStream.Seek(sizeof(Int32), SeekOrigin.Current);

                                // read data
                                var l_stringLength = l_binaryReader.ReadUInt16();
                                // The first block is a UInt16 length followed by that many bytes.
                                // The level ids are picked from inside it.
                                var l_data = new byte[l_stringLength];
                                l_binaryReader.Read(l_data, 0, l_stringLength);
                                // The ids sit at fixed offsets counted back from the block's end.
                                // For example, a 200-byte block gives 14, so the level graph id is
                                // read from bytes 14–15 and the game graph id from bytes 11–12.
                                // Blocks shorter than 189 bytes are skipped, which also keeps the
                                // offset minus 3 from going negative.
                                var l_nodeSize = l_stringLength - 186;
                                if (l_nodeSize >= 3)
                                {
                                    var l_levelGraphId = BitConverter.ToUInt16(l_data, l_nodeSize);
                                    var l_gameGraphId = BitConverter.ToUInt16(l_data, l_nodeSize - 3);

                                    // The level graph id is tried first and the game graph id only
                                    // as a fallback. If neither falls in a known range, Level
                                    // keeps whatever value it had before.
                                    if (TryGetLevelName(l_levelGraphId, out var l_level))
                                    {
                                        p_saveGame.Level = l_level;
                                    }
                                    else if (TryGetLevelName(l_gameGraphId, out l_level))
                                    {
                                        p_saveGame.Level = l_level;
                                    }
                                }

                                // The second length-prefixed block follows straight after the
                                // first one. It holds the health value as a Single at offset 2.
                                l_stringLength = l_binaryReader.ReadUInt16();
                                l_data = new byte[l_stringLength];
                                l_binaryReader.Read(l_data, 0, l_stringLength);
                                // Six bytes are required: two before the float plus the four bytes
                                // of the Single.
                                if (l_data.Length >= 2 + sizeof(Single))
                                {
                                    // Health is scaled to a whole percentage and rounded down. For
                                    // example, 0.5 gives 50 and 0.999 gives 99.
                                    p_saveGame.Health = Math.Floor(BitConverter.ToSingle(l_data, 2) * 100);
                                }

                                // skip to next packet
                                l_binaryReader.BaseStream.Seek(l_position + l_chunkSize, SeekOrigin.Begin);
                            }
                            break;
                        // The payload starts with an Int64 millisecond count. It is converted into
                        // a calendar date with 365-day years and month lengths that have no leap
                        // days.
                        case ChunkData.GameTimeChunkData:
                            {
                                // Integer division drops the milliseconds. For example, 3,723,000
                                // ms becomes 3723 s.
                                var l_elapsedTime = l_binaryReader.ReadInt64()
                                    / 1000;

                                // Each step takes a remainder for one unit and divides for the
                                // next. Tracing 3723 s gives seconds 3, then 62 minutes gives
                                // minutes 2, then 1 hour gives hours 1, leaving 0 days.
                                var l_seconds = l_elapsedTime % 60;

                                l_elapsedTime = l_elapsedTime / 60;
                                var l_minutes = l_elapsedTime % 60;

                                l_elapsedTime = l_elapsedTime / 60;
                                var l_hours = l_elapsedTime % 24;

                                l_elapsedTime = l_elapsedTime / 24;
                                // Years are whole 365-day blocks. For example, 734,600 days gives
                                // 734,600 / 365 = 2012 years with 220 days left over.
                                var l_years = l_elapsedTime / 365;

                                // The leftover runs from 0 to 364 and is treated as a 1-based day
                                // of the year. A value of 0 is handled separately in the final
                                // else.
                                l_elapsedTime = l_elapsedTime % 365;
                                var l_months = 0;
                                long l_days = 0;

                                // Each bound is a running total of the month lengths 31, 28, 31,
                                // 30 and so on, so February never gets a 29th day. For example, a
                                // leftover of 220 lies between 212 and 243, giving month 8 and day
                                // 220 - 212 = 8.
                                if (l_elapsedTime > 0 && l_elapsedTime <= 31)
                                {
                                    l_months++;
                                    l_days = l_elapsedTime;
                                }
                                else if (l_elapsedTime > 31 && l_elapsedTime <= 59)
                                {
                                    l_months += 2;
                                    l_days = (l_elapsedTime - 31);
                                }
                                else if (l_elapsedTime > 59
                                    && l_elapsedTime <= 90)
                                {
                                    l_months += 3;
                                    l_days = (l_elapsedTime - 59);
                                }
                                else if (l_elapsedTime > 90
                                    && l_elapsedTime <= 120)
                                {
                                    l_months += 4;
                                    l_days = (l_elapsedTime - 90);
                                }
                                else if (l_elapsedTime > 120
                                    && l_elapsedTime <= 151)
                                {
                                    l_months += 5;
                                    l_days = (l_elapsedTime - 120);
                                }
                                else if (l_elapsedTime > 151
                                    && l_elapsedTime <= 181)
                                {
                                    l_months += 6;
                                    l_days = (l_elapsedTime - 151);
                                }
                                else if (l_elapsedTime > 181
                                    && l_elapsedTime <= 212)
                                {
                                    l_months += 7;
                                    l_days = (l_elapsedTime - 181);
                                }
                                else if (l_elapsedTime > 212
                                    && l_elapsedTime <= 243)
                                {
                                    l_months += 8;
                                    l_days = (l_elapsedTime - 212);
                                }
                                else if (l_elapsedTime > 243
                                    && l_elapsedTime <= 273)
                                {
                                    l_months += 9;
                                    l_days = (l_elapsedTime - 243);
                                }
                                else if (l_elapsedTime > 273
                                    && l_elapsedTime <= 304)
                                {
                                    l_months += 10;
                                    l_days = (l_elapsedTime - 273);
                                }
                                else if (l_elapsedTime > 304
                                    && l_elapsedTime <= 334)
                                {
                                    l_months += 11;
                                    l_days = (l_elapsedTime - 304);
                                }
                                else if (l_elapsedTime > 334)
                                {
                                    l_months += 12;
                                    l_days = (l_elapsedTime - 334);
                                }
                                else
                                {
                                    // A leftover of 0 means the last day of the previous year, so
                                    // the year count goes down by one and the date becomes 31
                                    // December.
                                    l_years--;
                                    l_months += 12;
                                    l_days = 31;
                                }

                                // The two Int64 values after the elapsed time are read only to
                                // move past them. Their values are not used.
                                l_binaryReader.ReadInt64();
                                l_binaryReader.ReadInt64();

                                // The DateTime constructor throws ArgumentOutOfRangeException when
                                // the year is below 1. The elapsed time must therefore span enough
                                // days to give a year of at least 1 after the adjustment above.
                                p_saveGame.Date = new DateTime(
                                    (Int32)l_years,
                                    l_months,
                                    (Int32)l_days,
                                    (Int32)l_hours,
                                    (Int32)l_minutes,
                                    (Int32)l_seconds);

                                // This shifts the result back four months. AddMonths clamps the
                                // day to the target month's length, so 31 August becomes 30 April.
                                // For example, year 2012, month 8, day 8 ends up as 8 April 2012.
                                p_saveGame.Date = p_saveGame.Date.Value.AddMonths(-4);
                            }
                            break;
                        // Unhandled chunks are skipped by their declared size from just after
                        // their header. This keeps the loop aligned with the next chunk's id.
                        default:
                            // skip data
                            l_binaryReader.BaseStream.Seek(l_chunkSize, SeekOrigin.Current);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads game save asynchronous
        /// </summary>
        /// <param name="p_stream">The save <see cref="Stream"/></param>
        /// <param name="p_saveGame">The game save data <see cref="SaveGame"/></param>
        public static async Task ReadSaveAsync(Stream p_stream, SaveGame p_saveGame)
        {
            // This works the same way as ReadSave, except that the length and the compressed data
            // are read asynchronously. With ConfigureAwait(false), the code after each await need
            // not run on the caller's synchronization context.
            var l_compressedDataLength = await p_stream.ReadInt32Async()
                .ConfigureAwait(false);

            // The same length guards as in ReadSave apply here, for the same reasons.
            if (l_compressedDataLength < 0 || p_stream.Length < 12)
            {
                throw new InvalidDataException("Invalid save data length");
            }

            // The buffer sizes follow the same rule as in ReadSave. The stream is expected to be
            // positioned just after the length Int32.
            byte[]
                l_compressedData = new byte[p_stream.Length - 12],
                l_decompressedData = new byte[l_compressedDataLength];

            // Read compressed data
            await p_stream.ReadAsync(l_compressedData, 0, l_compressedData.Length).ConfigureAwait(false);

            // Decompress data
            MiniLZO.Decompress(l_compressedData, l_decompressedData);

            // Once the data has been decompressed into memory, chunk parsing is synchronous. It
            // matches ReadSave step for step, so any change to the chunk layout must be made in
            // both methods.
            using (var l_memoryReader = new MemoryStream(l_decompressedData))
            using (var l_binaryReader = new BinaryReader(l_memoryReader))
            {
                // Read decompressed data
                while (l_binaryReader.BaseStream.Position < l_binaryReader.BaseStream.Length)
                {
                    var l_chunkId = l_binaryReader.ReadInt32();

                    var l_chunkSize = l_binaryReader.ReadInt32();
                    if (l_chunkSize < 0)
                    {
                        throw new InvalidDataException($"Invalid chunk size {l_chunkSize}");
                    }

                    LogFactory.Log(
                        $"Founded chunk: {Enum.GetName(typeof(ChunkData), l_chunkId)} size {l_chunkSize} bytes",
                        LogLevel.Debug);

                    switch ((ChunkData)l_chunkId)
                    {
                        // The object chunk is decoded exactly as in ReadSave. It uses the same
                        // skipped four bytes, the same offsets counted from the block's end, and
                        // the same final seek to payload start plus chunk size.
                        case ChunkData.ObjectChunkData:
                            {
                                // skip packet size
                                var l_position = l_binaryReader.BaseStream.Position;
                                l_binaryReader.BaseStream.Seek(sizeof(Int32), SeekOrigin.Current);

                                // read data
                                var l_stringLength = l_binaryReader.ReadUInt16();
                                var l_data = new byte[l_stringLength];
                                l_binaryReader.Read(l_data, 0, l_stringLength);
                                // The same offset rule applies as in ReadSave. For example, a
                                // 190-byte block gives 4, so the level id comes from bytes 4–5 and
                                // the game graph id from bytes 1–2.
                                var l_nodeSize = l_stringLength - 186;
                                if (l_nodeSize >= 3)
                                {
                                    var l_levelGraphId = BitConverter.ToUInt16(l_data, l_nodeSize);
                                    var l_gameGraphId = BitConverter.ToUInt16(l_data, l_nodeSize - 3);

                                    if (TryGetLevelName(l_levelGraphId, out var l_level))
                                    {
                                        p_saveGame.Level = l_level;
                                    }
                                    else if (TryGetLevelName(l_gameGraphId, out l_level))
                                    {
                                        p_saveGame.Level = l_level;
                                    }
                                }

                                l_stringLength = l_binaryReader.ReadUInt16();
                                l_data = new byte[l_stringLength];
                                l_binaryReader.Read(l_data, 0, l_stringLength);
                                // The health guard matches ReadSave: two leading bytes plus a
                                // four-byte Single.
                                if (l_data.Length >= 2 + sizeof(Single))
                                {
                                    p_saveGame.Health = Math.Floor(BitConverter.ToSingle(l_data, 2) * 100);
                                }

                                // skip to next packet
                                l_binaryReader.BaseStream.Seek(l_position + l_chunkSize, SeekOrigin.Begin);
                            }
                            break;
                        // This uses the same 365-day conversion as ReadSave, including the month
                        // table, the day-0 rollback to 31 December of the previous year and the
                        // two skipped Int64 values.
                        case ChunkData.GameTimeChunkData:
                            {
                                var l_elapsedTime = l_binaryReader.ReadInt64()
                                    / 1000;

                                var l_seconds = l_elapsedTime % 60;

                                l_elapsedTime = l_elapsedTime / 60;
                                var l_minutes = l_elapsedTime % 60;

                                l_elapsedTime = l_elapsedTime / 60;
                                var l_hours = l_elapsedTime % 24;

                                l_elapsedTime = l_elapsedTime / 24;
                                var l_years = l_elapsedTime / 365;

                                l_elapsedTime = l_elapsedTime % 365;
                                var l_months = 0;
                                long l_days = 0;

                                if (l_elapsedTime > 0 && l_elapsedTime <= 31)
                                {
                                    l_months++;
                                    l_days = l_elapsedTime;
                                }
                                else if (l_elapsedTime > 31 && l_elapsedTime <= 59)
                                {
                                    l_months += 2;
                                    l_days = (l_elapsedTime - 31);
                                }
                                else if (l_elapsedTime > 59
                                    && l_elapsedTime <= 90)
                                {
                                    l_months += 3;
                                    l_days = (l_elapsedTime - 59);
                                }
                                else if (l_elapsedTime > 90
                                    && l_elapsedTime <= 120)
                                {
                                    l_months += 4;
                                    l_days = (l_elapsedTime - 90);
                                }
                                else if (l_elapsedTime > 120
                                    && l_elapsedTime <= 151)
                                {
                                    l_months += 5;
                                    l_days = (l_elapsedTime - 120);
                                }
                                else if (l_elapsedTime > 151
                                    && l_elapsedTime <= 181)
                                {
                                    l_months += 6;
                                    l_days = (l_elapsedTime - 151);
                                }
                                else if (l_elapsedTime > 181
                                    && l_elapsedTime <= 212)
                                {
                                    l_months += 7;
                                    l_days = (l_elapsedTime - 181);
                                }
                                else if (l_elapsedTime > 212
                                    && l_elapsedTime <= 243)
                                {
                                    l_months += 8;
                                    l_days = (l_elapsedTime - 212);
                                }
                                else if (l_elapsedTime > 243
                                    && l_elapsedTime <= 273)
                                {
                                    l_months += 9;
                                    l_days = (l_elapsedTime - 243);
                                }
                                else if (l_elapsedTime > 273
                                    && l_elapsedTime <= 304)
                                {
                                    l_months += 10;
                                    l_days = (l_elapsedTime - 273);
                                }
                                else if (l_elapsedTime > 304
                                    && l_elapsedTime <= 334)
                                {
                                    l_months += 11;
                                    l_days = (l_elapsedTime - 304);
                                }
                                else if (l_elapsedTime > 334)
                                {
                                    l_months += 12;
                                    l_days = (l_elapsedTime - 334);
                                }
                                else
                                {
                                    l_years--;
                                    l_months += 12;
                                    l_days = 31;
                                }

                                l_binaryReader.ReadInt64();
                                l_binaryReader.ReadInt64();

                                p_saveGame.Date = new DateTime(
                                    (Int32)l_years,
                                    l_months,
                                    (Int32)l_days,
                                    (Int32)l_hours,
                                    (Int32)l_minutes,
                                    (Int32)l_seconds);

                                // The same four-month shift is applied as in ReadSave. The year
                                // must stay at least 1 here too, or AddMonths throws.
                                p_saveGame.Date = p_saveGame.Date.Value.AddMonths(-4);
                            }
                            break;
                        default:
                            // skip data
                            l_binaryReader.BaseStream.Seek(l_chunkSize, SeekOrigin.Current);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Indicates that is save game
        /// </summary>
        /// <param name="p_stream">The stream that the need to check is save game</param>
        /// <returns>true if it is save game, false otherwise</returns>
        public static bool ValidSave(Stream p_stream)
        {
            // The && operators short-circuit, so a stream of 8 bytes or fewer is never moved.
            // Otherwise the check steps four bytes past the current position and reads an Int32
            // that must be at least 2. Starting from offset 0, the stream ends at offset 8, which
            // is where ReadSave expects to read its length. A failed signature still leaves the
            // stream moved.
            return p_stream.Length > 8 // check file length
                && p_stream.Seek(sizeof(UInt32), SeekOrigin.Current) > 0 // check position
                && p_stream.ReadInt32() >= 2; // check signature
        }

        /// <summary>
        /// Indicates that is save game asynchronous
        /// </summary>
        /// <param name="p_stream">The stream that the need to check is save game</param>
        /// <returns>true if it is save game, false otherwise</returns>
        public static async Task<bool> ValidSaveAsync(Stream p_stream)
        {
            // The length and seek checks are the same as in ValidSave. The seek itself stays
            // synchronous, and only the signature read is awaited.
            var l_result = p_stream.Length > 8 // check file length
                && p_stream.Seek(sizeof(UInt32), SeekOrigin.Current) > 0; // check position

            if (l_result)
            {
                // The Int32 read runs only if the earlier checks passed, just like the
                // short-circuit in ValidSave.
                l_result = await p_stream.ReadInt32Async().ConfigureAwait(false) >= 2; // check signature
            }

            return l_result;
        }

        /// <summary>
        /// Tries to get level name by graph id
        /// </summary>
        /// <param name="p_graphId">The levels id in graph</param>
        /// <param name="p_levelName">The level name</param>
        /// <returns>True if could found level, false if not</returns>
        private static Boolean TryGetLevelName(Int64 p_graphId, out String p_levelName)
        {
            // The ranges are inclusive, ascending and contiguous, and each lower bound is one more
            // than the previous upper bound, so every id from 0 to 5001 maps to exactly one name.
            // Callers pass a widened UInt16, so the first branch effectively covers 0–201.
            if (p_graphId <= 201)
            {
                p_levelName = "la01_escape";
            }
            else if (p_graphId >= 202 && p_graphId <= 403)
            {
                p_levelName = "la02_garbage";
            }
            else if (p_graphId >= 404 && p_graphId <= 556)
            {
                p_levelName = "la03_agroprom";
            }
            else if (p_graphId >= 557 && p_graphId <= 789)
            {
                p_levelName = "la04_darkdolina";
            }
            else if (p_graphId >= 790 && p_graphId <= 894)
            {
                p_levelName = "la04u_darklab";
            }
            else if (p_graphId >= 895 && p_graphId <= 1086)
            {
                p_levelName = "la05_bar_rostok";
            }
            else if (p_graphId >= 1087 && p_graphId <= 1241)
            {
                p_levelName = "la06_yantar";
            }
            else if (p_graphId >= 1242 && p_graphId <= 1504)
            {
                p_levelName = "la07_military";
            }
            else if (p_graphId >= 1505 && p_graphId <= 1711)
            {
                p_levelName = "la08_deadcity";
            }
            else if (p_graphId >= 1712 && p_graphId <= 1880)
            {
                p_levelName = "la09_swamp";
            }
            else if (p_graphId >= 1881 && p_graphId <= 2062)
            {
                p_levelName = "la10_radar";
            }
            else if (p_graphId >= 2063 && p_graphId <= 2128)
            {
                p_levelName = "la10u_bunker";
            }
            else if (p_graphId >= 2129 && p_graphId <= 2295)
            {
                p_levelName = "la11_pripyat";
            }
            else if (p_graphId >= 2296 && p_graphId <= 2619)
            {
                p_levelName = "la12_stancia";
            }
            else if (p_graphId >= 2620 && p_graphId <= 2724)
            {
                p_levelName = "la12u_sarcofag";
            }
            else if (p_graphId >= 2725 && p_graphId <= 2870)
            {
                p_levelName = "la13_generators";
            }
            else if (p_graphId >= 2871 && p_graphId <= 2994)
            {
                p_levelName = "la13u_warlab";
            }
            else if (p_graphId >= 2995 && p_graphId <= 2997)
            {
                // Some ranges are very narrow. Only ids 2995, 2996 and 2997 map here.
                p_levelName = "la13u_oso";
            }
            else if (p_graphId >= 2998 && p_graphId <= 3135)
            {
                p_levelName = "la14_rostok_factory";
            }
            else if (p_graphId >= 3136 && p_graphId <= 3173)
            {
                p_levelName = "la14u_secret_lab";
            }
            else if (p_graphId >= 3174 && p_graphId <= 3360)
            {
                p_levelName = "la15_darkscape";
            }
            else if (p_graphId >= 3361 && p_graphId <= 3449)
            {
                p_levelName = "la16_lost_factory";
            }
            else if (p_graphId >= 3450 && p_graphId <= 3497)
            {
                p_levelName = "la16u_labx16";
            }
            else if (p_graphId >= 3498 && p_graphId <= 3753)
            {
                p_levelName = "la17_outskirts";
            }
            else if (p_graphId >= 3754 && p_graphId <= 3801)
            {
                p_levelName = "la17u_labx7";
            }
            else if (p_graphId >= 3802 && p_graphId <= 4002)
            {
                p_levelName = "la18_damned";
            }
            else if (p_graphId >= 4003 && p_graphId <= 4283)
            {
                p_levelName = "la19_country";
            }
            else if (p_graphId >= 4284 && p_graphId <= 4401)
            {
                p_levelName = "la20_forgotten";
            }
            else if (p_graphId >= 4402 && p_graphId <= 4531)
            {
                p_levelName = "la21_generators_2";
            }
            else if (p_graphId >= 4532 && p_graphId <= 4921)
            {
                p_levelName = "la22_forest";
            }
            else if (p_graphId >= 4922 && p_graphId <= 4999)
            {
                p_levelName = "la23_oldroad";
            }
            else if (p_graphId >= 5000 && p_graphId <= 5001)
            {
                // This is the last known range, covering only ids 5000 and 5001.
                p_levelName = "la24_antennas";
            }
            else
            {
                // Ids above 5001 are all unknown, but only those above 5014 are logged. Ids from
                // 5002 to 5014 fall back silently.
                if (p_graphId > 5014)
                {
                    LogFactory.Log(
                        $"unkown level (object->m_tGraphID = {p_graphId})",
                        LogLevel.Informative);
                }

                // The out parameter must be assigned on every path, so unknown ids get this
                // placeholder name even though false is returned.
                p_levelName = "ai_test";
                
                // Returning false tells ReadSave to try the game graph id next, or to leave Level
                // unchanged if that fails too.
                return false;
            }

            // Any id that matched a range reaches this line and reports success.
            return true;
        }
    }
}
