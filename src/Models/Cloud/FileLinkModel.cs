/*
 * Maps a JSON file-link response; the update code joins each entry of Hosts with Path to build
 * download URLs. IsSuccessful is true only when Result is 0, and Result starts at -1 when an
 * instance is built in code.
 */
using System.Runtime.Serialization;

namespace LostAlphaConfigurator.Models.Cloud
{
    [DataContract]
    public class FileLinkModel
    {
        [DataMember(Name = "hash")]
        public string Hash { get; set; }

        [DataMember(Name = "hosts")]
        public string[] Hosts { get; set; }

        [DataMember(Name = "path")]
        public string Path { get; set; }

        public bool IsSuccessful => Result == 0;

        [DataMember(Name = "size")]
        public long Size { get; set; }

        [DataMember(Name = "result")]
        public int Result { get; set; } = -1;
    }
}
