/*
 * Builds a 12-byte header whose 32-bit int at offset 4 is the signature. ValidSave and
 * ValidSaveAsync must both accept 2 and both reject int.MinValue, so the signature is read signed.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using LostAlphaConfigurator.Readers;
using Xunit;

namespace LostAlphaConfigurator.Tests
{
    public class SaveReaderTests
    {
        [Fact]
        public async Task ValidSave_AndValidSaveAsync_AgreeOnTheSignature()
        {
            foreach (var l_signature in new[] { 2, int.MinValue })
            {
                var l_header = new byte[12];
                BitConverter.GetBytes(l_signature).CopyTo(l_header, 4);

                Assert.Equal(l_signature >= 2, SaveReader.ValidSave(new MemoryStream(l_header)));
                Assert.Equal(l_signature >= 2, await SaveReader.ValidSaveAsync(new MemoryStream(l_header)));
            }
        }
    }
}
