/*
 * Holds the details of one listed object; clsUploadCloud's listing methods fill every field except
 * Url.
 */
using System;

namespace GartaLix
{
    public class clsS3FileInfo
    {

        public string Url { get; set; }
        public string KeyName { get; set; }
        public long Size { get; set; }
        public DateTime LastModified { get; set; }

        public string StorageClass { get; set; }

    }

}
