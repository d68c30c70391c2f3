/*
 * Switches the WPF UI language by merging a XAML resource dictionary named after a language tag
 * and setting the current thread's culture; the chosen tag is saved in the exe config through
 * ConfigHelper. Init applies the saved language at startup. SetLanguage changes it at run time and
 * then publishes LanguageChangeEvent through the Prism event aggregator, so ServiceLocator must
 * already hold a container. ToExcel writes two dictionaries side by side into a spreadsheet.
 */
using NPOI.XSSF.UserModel;
using System;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Messaging;
using Prism.Events;

namespace DrareVik.Client.Core.Utils
{
    public class XamlLanguageConfigHelper
    {
        public static string Key = "Language";
        public static string UriFormat = "Language/{0}.xaml";
        /// <summary>
        /// Not cached: each get reads the config file and each set saves it.
        /// </summary>
        public static string language
        {
            get
            {
                return ConfigHelper.ReadKey(Key);
            }
            set
            {
                ConfigHelper.SetKey(Key, value);
            }
        }
        /// <summary>
        /// Key and UriFormat are static, so overrides passed here stay in effect for later
        /// SetLanguage calls.
        /// </summary>
        public static void Init(string key = null, string uriFormat = null)
        {
            if (key != null)
                Key = key;
            if (uriFormat != null)
                UriFormat = uriFormat;

            // With the default format, a saved tag of "en-US" loads the relative resource
            // Language/en-US.xaml; LoadComponent throws if it does not exist.
            string dist = string.Format(UriFormat, language);
            ResourceDictionary dict = (ResourceDictionary)Application.LoadComponent(new Uri(dist, UriKind.Relative));
            if (dict != null)
            {
                Application.Current.Resources.MergedDictionaries.Add(dict);
            }
            string languagecode = language;
            // zh-CN maps to the empty name, which CultureInfo takes as the invariant culture.
            if (language == "zh-CN")
                languagecode = "";
            // Only the calling thread's culture changes.
            Thread.CurrentThread.CurrentCulture = new CultureInfo(languagecode);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(languagecode);
        }


        public static void ToExcel(ResourceDictionary resource, ResourceDictionary resource1)
        {
            XSSFWorkbook xssfworkbook = new XSSFWorkbook();
            NPOI.SS.UserModel.ISheet sheet1 = xssfworkbook.CreateSheet("sheet1");

            int i = 0;
            // One row per key of the first dictionary: the key, its value, and the second
            // dictionary's value for the same key, which is left empty when missing.
            foreach (var item in resource.Keys)
            {
                NPOI.SS.UserModel.IRow row1 = sheet1.CreateRow(i);
                NPOI.SS.UserModel.ICell cell = row1.CreateCell(0);
                cell.SetCellValue(item.ToString());

                cell = row1.CreateCell(1);
                cell.SetCellValue(resource[item]?.ToString());

                cell = row1.CreateCell(2);
                cell.SetCellValue(resource1[item]?.ToString());
                i++;

            }

            using (FileStream urStream = new FileStream(@"d:\lan.xlsx", FileMode.Create, FileAccess.Write))
            {
                xssfworkbook.Write(urStream, false);
            }
        }
        /// <summary>
        /// 设置语言
        /// </summary>
        /// <param name="languageTag">语言类型</param>
        public static void SetLanguage(string languageTag)
        {
            if (language == languageTag)
                return;
            string dist = string.Format(UriFormat, languageTag);
            ResourceDictionary dict = (ResourceDictionary)Application.LoadComponent(new Uri(dist, UriKind.Relative));
            if (dict != null)
            {
                // Merged dictionaries are searched from last to first, so the newly added
                // dictionary's keys take precedence.
                Application.Current.Resources.MergedDictionaries.Add(dict);
                language = languageTag;//保存设置
            }
            string languagecode = language;
            if (language == "zh-CN")
                languagecode = "";

            Thread.CurrentThread.CurrentCulture = new CultureInfo(languagecode);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(languagecode);
            ServiceLocator.GetService<IEventAggregator>().GetEvent<LanguageChangeEvent>().Publish();
        }
    }
    //语言改变事件
    public class LanguageChangeEvent : PubSubEvent { }
}
