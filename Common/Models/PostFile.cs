using System.IO;

namespace Common.Models
{
    /// <summary>
    /// One file part of a multipart upload.
    /// </summary>
    public class PostFile
    {
        /// <summary>
        /// Form field name of the part.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// File name sent with the part.
        /// </summary>
        public string Name { get; set; }

        public Stream Stream { get; set; }
    }
}
