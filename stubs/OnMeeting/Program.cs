// Stand-in for the main OnMeeting app, the host program that the updater restarts after an update;
// it is not rebuilt here. It only says that it started, and ends.
using System;

namespace OnMeeting
{
    internal static class Program
    {
        private static void Main()
        {
            Console.WriteLine("OnMeeting started as " + Environment.GetCommandLineArgs()[0]);
        }
    }
}
