using System;
using System.Collections.Generic;

namespace PlayInternetAudiobook
{
    /// <summary>
    /// Compares the installed version with the one published on the update page.
    /// </summary>
    public class CheckApplicationUpdate
    {
        /// <summary>
        /// 判断是否需要更新
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        public static bool NeedUpdate(string version)
        {
            bool _result = false;
            try
            {
                string _html = Url2Html.GetHtmlString(SoftConfig.ApplicationUpdateUrl, null, "UTF-8");
                // An empty page means no update, so the method returns false.
                if (_html == "")
                {
                    _result = false;
                }
                else
                {
                    _html = SoftConfig.getTextFromHtml(_html);
                    List<string> _versionList = SoftConfig.getDetailDataByRegex(SoftConfig.ApplicationUpdateVersionRegex, _html);
                    if (_versionList.Count > 0)
                    {
                        // Versions are compared part by part as numbers, so "2.0" is newer than
                        // "1.10".
                        Version _newVersion = new Version(_versionList[0]);
                        Version _currentVersion = new Version(version);
                        _result = _newVersion > _currentVersion;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure counts as "no update", for example a non-numeric version, which
                // makes new Version throw.
                Log.ErrorLog("判断是否需要更新程序错误：" + ex.Message);
                _result = false;
            }
            return _result;
        }
    }
}
