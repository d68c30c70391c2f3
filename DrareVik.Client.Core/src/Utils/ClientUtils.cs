/*
 * Small static helpers for the WPF client: checking IPv4 text, formatting a byte count with a
 * binary unit, and reading an application resource as text.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace DrareVik.Client.Core.Utils
{
    public static class ClientUtils
    {
        //ip验证
        public static bool IsRightIP(string ip)
        {
            // The pattern is anchored, so the whole text must be four dot-separated numbers of up
            // to three digits each.
            if (Regex.IsMatch(ip, @"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}$"))
            {
                string[] items = ip.Split('.');
                if (items.Length == 4 || items.Length == 6)
                {
                    if (int.Parse(items[0]) < 256 && int.Parse(items[1]) < 256 & int.Parse(items[2]) < 256 & int.Parse(items[3]) < 256)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;
        }

        public static String ReadableFilesize(double size)
        {
            string[] units = new string[] { "B", "KB", "MB", "GB", "TB", "PB" };
            double mod = 1024.0;
            int i = 0;
            // Divides by 1024 until the value is below it, counting the steps to pick the unit:
            // 1536 becomes 1.5 after one step, giving "1.5KB".
            while (size >= mod)
            {
                size /= mod;
                i++;
            }
            return Math.Round(size, 2) + units[i];
        }

        public static string GetResource(string Key)
        {
            try
            {
                // A missing key yields null and ToString throws, so any failed lookup returns an
                // empty string.
                var value = Application.Current.Resources[Key];
                return value.ToString();
            }
            catch
            {
                return "";
            }
        }
  
    }
}
