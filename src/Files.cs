/*
 * Plain data holder for a file's name, type and directory.
 */
using System;

namespace Launcher
{
    class Files
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Directory { get; set; }

        public Files() { }
    }
}
