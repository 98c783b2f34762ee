using System;
using System.IO;

namespace OnMeeting.Tests
{
    internal static class TestFolder
    {
        /// <summary>A new empty folder, with the trailing separator that the code's paths expect.</summary>
        public static string Create()
        {
            var folder = Path.Combine(Path.GetTempPath(), "onmeeting-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder + Path.DirectorySeparatorChar;
        }
    }
}
