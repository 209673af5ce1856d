/*
 * Fetches pages of the audiobook site and pulls links out of them with regular expressions: a
 * keyword search maps result titles to book pages, a book page maps episode titles to play pages,
 * and a play page yields the media address. Every page is read in the site's encoding with the
 * site address as referer. A failed fetch becomes empty text, so it reaches callers as an empty
 * dictionary or an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace PlayInternetAudiobook
{
    /// <summary>
    /// 读取网页，并从有声小说网站的页面中取出搜索结果、剧集列表和播放地址。
    /// </summary>
    public static class Url2Html
    {
        /// <summary>
        /// 搜索结果：链接文字为“书名／作者／播音”的链接
        /// </summary>
        private const string SearchResultRegex = @"<a[^>]+href\s*=\s*[""']?([^""'\s>]+)[^>]*>([^<]*／[^<]*)</a>";
        /// <summary>
        /// 剧集列表：指向播放页的链接
        /// </summary>
        private const string DownListRegex = @"<a[^>]+href\s*=\s*[""']?([^""'\s>]*play_[^""'\s>]*)[^>]*>([^<]+)</a>";

        /// <summary>
        /// 按编码读取网页文本，失败时返回空字符串
        /// </summary>
        /// <param name="url">网页地址</param>
        /// <param name="referer">来源地址，为null时不发送</param>
        /// <param name="encoding">网页编码</param>
        /// <returns></returns>
        public static string GetHtmlString(string url, string referer, string encoding)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                if (referer != null)
                {
                    request.Referer = referer;
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding)))
                {
                    // The whole body is decoded with the given code page, whatever charset the
                    // server declares.
                    return sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Log.ErrorLog("获取网页内容错误：" + url + " " + ex.Message);
                return "";
            }
        }

        /// <summary>
        /// 根据关键字搜索，返回 显示文字→书页地址
        /// </summary>
        /// <param name="keyWord"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetSearchResult(string keyWord)
        {
            // The keyword is percent-encoded in the site's encoding, so Chinese text is sent as
            // that code page's bytes rather than as UTF-8.
            string url = SoftConfig.TswSearchUrl + HttpUtility.UrlEncode(keyWord, Encoding.GetEncoding(SoftConfig.TswEncoding));
            return getLinks(SearchResultRegex, GetHtmlString(url, SoftConfig.TswUrl, SoftConfig.TswEncoding));
        }

        /// <summary>
        /// 取书页的剧集列表，返回 剧集标题→播放页地址
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static Dictionary<string, string> GetDownList(string url)
        {
            return getLinks(DownListRegex, GetHtmlString(url, SoftConfig.TswUrl, SoftConfig.TswEncoding));
        }

        /// <summary>
        /// 从播放页取出可播放（下载）的地址，取不到时返回空字符串
        /// </summary>
        /// <param name="url">播放页地址</param>
        /// <returns></returns>
        public static string GetDownInfo(string url)
        {
            string html = GetHtmlString(url, SoftConfig.TswUrl, SoftConfig.TswEncoding);
            List<string> urlList = SoftConfig.getDetailDataByRegex(SoftConfig.TswRegexStrUrl, html);
            List<string> randomList = SoftConfig.getDetailDataByRegex(SoftConfig.TswRegexStrRandom, html);
            // A match is needed from both patterns, and only the first match of each is used.
            if (urlList.Count == 0 || randomList.Count == 0)
            {
                return "";
            }
            // The address is made absolute first and the second value is appended as the query: a
            // relative path p and value v give the site-based address of p followed by ?v.
            return getFullUrl(urlList[0]) + "?" + randomList[0];
        }

        /// <summary>
        /// 按页面顺序取出链接：链接文字→完整地址
        /// </summary>
        private static Dictionary<string, string> getLinks(string regexStr, string html)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // Group 1 holds the href and group 2 the link text; matching ignores case, so an
            // upper-case <A HREF> also counts.
            foreach (Match m in new Regex(regexStr, RegexOptions.IgnoreCase).Matches(html))
            {
                string text = HttpUtility.HtmlDecode(m.Groups[2].Value).Trim();
                // Keys are the entity-decoded, trimmed link texts; when two links share a text,
                // the first on the page is kept and the later ones are dropped.
                if (!dict.ContainsKey(text))
                {
                    dict.Add(text, getFullUrl(HttpUtility.HtmlDecode(m.Groups[1].Value)));
                }
            }
            return dict;
        }

        /// <summary>
        /// 相对地址按网站地址补全
        /// </summary>
        private static string getFullUrl(string url)
        {
            // A relative href is resolved against the site address and an absolute one is kept as
            // it is; an href that Uri cannot parse throws, and getLinks does not catch it.
            return new Uri(new Uri(SoftConfig.TswUrl), url).AbsoluteUri;
        }
    }
}
