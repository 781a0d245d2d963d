/*
 * Serializable classes that hold a versioned response. RetBean wraps a status Code, a Msg and a
 * VersionInfo payload. VersionInfo holds the release details, an Ex_lib array of FileInfoData
 * entries and a PackageConfig for one package.
 */
using System;

namespace _66RPGINSTALL.Models
{
    [Serializable]
    public class VersionInfo
    {
        public string Platform { get; set; }
        public string Author { get; set; }
        public string Version { get; set; }
        public string Update_msg { get; set; }
        public FileInfoData[] Ex_lib { get; set; }
        public PackageConfig Package_config { get; set; }
    }


    [Serializable]
    public class RetBean
    {
        public int Code { get; set; }
        public string Msg { get; set; }
        public VersionInfo Data { get; set; }
    }



    [Serializable]
    public class DownInfo
    {
        public FileInfoData Win32_zip { get; set; }
    }


    [Serializable]
    public class PackageConfig
    {
        public string Package_type { get; set; }
        public string File_name { get; set; }
        public string File_path { get; set; }
        public string Url { get; set; }
        public string Md5 { get; set; }
        /// <summary>
        /// Because it is an int, File_size cannot exceed int.MaxValue (2,147,483,647).
        /// </summary>
        public int File_size { get; set; }
    }
}
