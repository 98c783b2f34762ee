/*
 * Path separator strings and the supported languages; FrmMain treats any installed culture not
 * listed here as en-US when no language is saved.
 */
using System.Collections.Generic;
using TranSUpdaterV4.Models;

namespace OnMeetingUpdaterV4
{
    public class Constants
    {
        public const string Slash = @"/";
        public const string BackSlash = @"\";

        public static List<LanguageModel> Languages = new List<LanguageModel>
        {
            new LanguageModel("en-US", "English (Untied States)"),
            new LanguageModel("vi-VN","Tiếng Việt")
        };
    }
}
