using System.IO;

namespace IBM.Data.Tools.Utilities.Common
{
    public static class GenericUIHelper
    {
        /// <summary>The name with each character a file name may not hold replaced by '_'.</summary>
        public static string GetInvalidPathCharsReplaced(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name;
        }
    }
}
