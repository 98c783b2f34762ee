using System;
using System.Collections.Generic;
using System.Linq;

namespace OnMeetingHelpers
{
    public class InternetHelper
    {
        //Kiểm tra mã nguồn có phiên bản mới hơn không
        //TH1: sVersion = "2.5.0.2", sKey tồn tại: 2.5.0.1 => true; 2.5.0.3 => false; 2.5.1.0 => false;
        //TH2: sVersion = "2.5.0.2", sKey không tồn tại (default: 1.0.0.0) => true;
        public static bool HasUpdate(string sKey, string sVersion)
        {
            List<int> lstSetting = (SettingManager.Get(sKey) ?? "1.0.0.0")
                .Split('.')
                .Where(str => !string.IsNullOrEmpty(str) && StringHelper.IsMatchPattern(str.Trim(), @"^\d+$"))
                .Select(int.Parse).ToList();
            List<int> lstVersion = sVersion.Split('.')
                .Where(str => !string.IsNullOrEmpty(str) && StringHelper.IsMatchPattern(str.Trim(), @"^\d+$"))
                .Select(int.Parse).ToList();

            bool hasUpdate = false;

            var maxLength = lstSetting.Count > lstVersion.Count ? lstSetting.Count : lstVersion.Count;
            // The first differing part decides; equal lists fall through and return false.
            for (var i = 0; i < maxLength; i++)
            {
                var settingNumber = lstSetting.Count < i + 1 ? 0 : lstSetting[i];
                var versionNumber = lstVersion.Count < i + 1 ? 0 : lstVersion[i];
                if (settingNumber > versionNumber) //Mã nguồn có phiên bản cao hơn => không có phiên bản mới (false)
                {
                    return false;
                }

                if (versionNumber > settingNumber) //Có phiên bản mới (true)
                {
                    hasUpdate = true;
                    break;
                }
            }

            return hasUpdate;
        }
    }
}
