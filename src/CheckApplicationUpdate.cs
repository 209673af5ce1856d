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
                string _t = Url2Html.GetHtmlString(SoftConfig.ApplicationUpdateUrl, null, "UTF-8");
                // An empty page means no update, so the method returns false.
                if (_t == "")
                {
                    _result = false;
                }
                else
                {
                    _t = SoftConfig.getTextFromHtml(_t);
                    List<string> _vlist = SoftConfig.getDetailDataByRegex(SoftConfig.ApplicationUpdateVersionRegex, _t);
                    if (_vlist.Count > 0)
                    {
                        // Versions are compared as integers after the dots are removed. For
                        // example, "1.2.10" becomes 1210 and "1.3" becomes 13, so both sides need
                        // the same number of parts for the comparison to hold.
                        int _t1 = int.Parse(_vlist[0].Replace(".", ""));
                        int _t2 = int.Parse(version.Replace(".", ""));
                        _result = _t1 > _t2;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure counts as "no update", for example a non-numeric version, which
                // makes int.Parse throw.
                Log.ErrorLog("判断是否需要更新程序错误：" + ex.Message);
                _result = false;
            }
            return _result;
        }
    }
}
