/*
 * Holds application-wide settings as mutable static fields, most of them paths under the program's
 * startup folder, plus a site's URLs, text encoding and regex patterns. Its helpers strip HTML
 * down to pipe-separated text, pull regex captures out of text and build random codes. The update
 * check chains getTextFromHtml and getDetailDataByRegex: tags and whitespace become "|"
 * separators, and ApplicationUpdateVersionRegex then uses those separators to mark off the
 * version.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PlayInternetAudiobook
{
    public class SoftConfig
    {
        /// <summary>
        /// 日志文件路径
        /// </summary>
        public static string LogFilePath = System.Windows.Forms.Application.StartupPath + @"\log";
        /// <summary>
        /// 节目列表存储目录
        /// </summary>
        public static string SaveListPath = System.Windows.Forms.Application.StartupPath + @"\save";
        /// <summary>
        /// 配置文件路径
        /// </summary>
        public static string ConfigFilePath = System.Windows.Forms.Application.StartupPath + @"\config.ini";
        /// <summary>
        /// 多线程下载文件存储目录
        /// </summary>
        public static string DownPath = System.Windows.Forms.Application.StartupPath + @"\downFile";
        /// <summary>
        /// 播放下载列表存储文件路径
        /// </summary>
        public static string PlayDownListFilePath = System.Windows.Forms.Application.StartupPath + @"\PlayDownList.dat";
        /// <summary>
        /// 下载完成后的文件路径
        /// </summary>
        public static string DownLoadCompleteFilePath = System.Windows.Forms.Application.StartupPath + @"\download-complete.mp3";
        /// <summary>
        /// 下载mp3文件超时时间（秒）
        /// </summary>
        public static int DownLoadOverTime = 60;
        /// <summary>
        /// 搜索历史记录文件存储路径
        /// </summary>
        public static string SearchHistoryFilePath = System.Windows.Forms.Application.StartupPath + @"\SearchHistory.dat";
        /// <summary>
        /// 软件升级版本检查路径
        /// </summary>
        public static string ApplicationUpdateUrl = "http://lorvetor.example/index.html";
        /// <summary>
        /// 软件升级版本检查的版本号正则匹配
        /// </summary>
        public static string ApplicationUpdateVersionRegex = @"网络有声小说播放器[\|]+([^\|]+)[\|]+";
        /// <summary>
        /// 本站采用的有声小说文本编码类型
        /// </summary>
        public static string TswEncoding = "GB2312";
        /// <summary>
        /// 本站采用的有声小说地址
        /// </summary>
        public static string TswUrl = "http://www.ysts8.com";
        /// <summary>
        /// 本站采用的有声小说搜索地址
        /// </summary>
        public static string TswSearchUrl = "http://www.ysts8.com/Ys_so.asp?stype=1&keyword=";
        /// <summary>
        /// 本站获取下载地址正则匹配
        /// </summary>
        public static string TswRegexStrUrl = @"url\[1\][=\s'""]+([^'"";]+)";
        /// <summary>
        /// 本站传入参数的正则匹配
        /// </summary>
        public static string TswRegexStrRandom = @"(\d+x\d+x\d+-\d+[?\d]*)";


         /// <summary>
        /// 根据正则表达式，从文本中取出相应的值
        /// </summary>
        /// <param name="regexStr"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        public static List<string> getDetailDataByRegex(string regexStr, string input)
        {
            List<string> list = new List<string>();
            Regex regex = new Regex(regexStr, RegexOptions.IgnoreCase);
            MatchCollection c = regex.Matches(input);
            for (int i = 0; i < c.Count; i++)
            {
                GroupCollection g = c[i].Groups;
                string t = "";
                // For each match, the non-blank values of its capture groups from group 1 onward
                // are joined with "|", and a match whose groups are all blank adds nothing. For
                // example, the pattern "(a)(b)" on "ab" gives the single entry "a|b".
                for (int j = 0; j < g.Count; j++)
                {
                    string s = g[j + 1].Value;
                    if (s.Trim().Length > 0)
                    {
                        // Only the blank test trims, so a value added here keeps its own
                        // surrounding spaces.
                        t += t.Length == 0 ? s : "|" + s;
                    }
                }
                if (t.Length > 0)
                {
                    list.Add(t);
                }
            }
            return list;
        }
        /// <summary>
        /// 过滤掉Html内脚本代码，只留下文本
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string getTextFromHtml(string html)
        {
            //去掉html页面的style及script代码
            html = new Regex(@"<style[^>]*>[\d\D]*?</style>", RegexOptions.IgnoreCase).Replace(html, "");
            // Style and script blocks are removed before the general tag rule, which would
            // otherwise leave their contents behind as text. [\d\D]*? matches across newlines and
            // stops at the first closing tag.
            html = new Regex(@"<script[^>]*>[\d\D]*?</script>", RegexOptions.IgnoreCase).Replace(html, "");
            //替换掉html标记
            html = new Regex("</?[^>]+/?>", RegexOptions.IgnoreCase).Replace(html, "|");
            //替换掉html标记符号
            html = new Regex("&\\w+;", RegexOptions.IgnoreCase).Replace(html, "|");
            //替换掉空格
            html = new Regex(@"[　\s]+", RegexOptions.IgnoreCase).Replace(html, "|");
            //替换掉特殊字符
            html = new Regex("[,><◆【】\\+\\=！？]+", RegexOptions.IgnoreCase).Replace(html, "");
            // Each tag, entity and whitespace run becomes one "|", and these runs are not merged:
            // "<b>Name</b> 1.2" becomes "|Name||1.2", which is why the version pattern accepts
            // [\|]+. The last step deletes the listed punctuation outright rather than turning it
            // into a separator.
            return html;
        }
        /// <summary>
        /// 根据一个随机的长整形数字生成随机字符（验证码）
        /// </summary>
        /// <param name="codeCount">输出字符个数</param>
        /// <returns></returns>
        public static string GenerateCheckCode(int codeCount)
        {
            string str = string.Empty;
            // The seed is the low 32 bits of DateTime.Now.Ticks, reinterpreted as an int, so calls
            // with equal tick values produce equal codes.
            Random rnd = new Random((int)(DateTime.Now.Ticks & 0xffffffffL));
            int i;
            char chr;
            int irnd;
            for (i = 0; i < codeCount; i++)
            {
                irnd = rnd.Next();
                // Digits come from even draws and uppercase letters from odd draws. The rest of
                // the draw, without its parity bit, picks the character.
                if (irnd % 2 == 0)
                    chr = (char)('0' + irnd / 2 % 10);
                else
                    chr = (char)('A' + irnd / 2 % 26);
                // For example, a draw of 57 is odd, 57 / 2 = 28 and 28 % 26 = 2, which gives 'C';
                // a draw of 84 is even, 84 / 2 = 42 and 42 % 10 = 2, which gives '2'. A codeCount
                // of zero or less returns an empty string.
                str += chr;
            }
            return str;
        }

    }
}
