/*
 * Holds a folder path and a file name pattern, both empty unless the class itself sets them.
 */
namespace quaritor.Neptune.Stores.Files
{
    public class FileTarget
    {
        public string FolderPath { get; private set; } = string.Empty;
        public string FileNamePattern { get; private set; } = string.Empty;
    }

}
