/*
 * Maps a JSON hash response onto result, sha1 and md5; the update classes lowercase Md5 and
 * compare it with the local file's hash.
 */
using System.Runtime.Serialization;

namespace LostAlphaConfigurator.Models.Cloud
{
    [DataContract]
    public class FileHashModel
    {
        [DataMember(Name = "result")]
        public int Result { get; set; }

        [DataMember(Name = "sha1")]
        public string Sha1 { get; set; }

        [DataMember(Name = "md5")]
        public string Md5 { get; set; }
    }
}
