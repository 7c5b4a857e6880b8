/*
 * Data holder pairing a file name with NameMD5 and a directory.
 */
namespace Launcher
{
    class FilesMD5 
    {
        public string Name { get; set; }
        public string NameMD5 { get; set; }
        public string Directory { get; set; }

        public FilesMD5() { }
    }
}
