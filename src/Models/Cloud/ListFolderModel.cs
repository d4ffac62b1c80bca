/*
 * Maps a JSON folder listing as nested contracts. The top level holds a result code and metadata,
 * metadata holds a contents array, and each content entry holds its name, path, modified text and
 * size. Modified stays a raw string and Size is a 32-bit int.
 */
using System.Runtime.Serialization;

namespace LostAlphaConfigurator.Models.Cloud
{
    [DataContract(Name= "listFolderModel")]
    public class ListFolderModel
    {
        [DataMember(Name = "metadata")]
        public Metadata Metadata { get; set; }

        [DataMember(Name = "result")]
        public int Result { get; set; }
    }

    [DataContract(Name = "metadata")]
    public class Metadata
    {
        [DataMember(Name = "contents")]
        public Content[] Contents { get; set; }
    }

    [DataContract(Name = "content")]
    public class Content
    {
        [DataMember(Name = "modified")]
        public string Modified { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "path")]
        public string Path { get; set; }

        [DataMember(Name = "size")]
        public int Size { get; set; }
    }
}
