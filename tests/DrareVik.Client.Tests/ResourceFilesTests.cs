using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace DrareVik.Client.Tests;

/// <summary>
/// IPCasAPP's App.config and Language dictionaries hold every key the ten projects' code and XAML look up.
/// </summary>
public class ResourceFilesTests
{
    [Fact]
    public void SettingsAndBothDictionariesHoldEveryKeyTheCodeLooksUp()
    {
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(root.FullName, "Program.slnx"))) root = root.Parent;
        var sources = Directory.GetDirectories(root.FullName).Where(d => Directory.Exists(Path.Combine(d, "src")))
            .SelectMany(d => Directory.GetFiles(Path.Combine(d, "src"), "*", SearchOption.AllDirectories))
            .Where(f => !f.EndsWith("Resource.Designer.cs")).ToList();
        string Text(string ext) => string.Join("\n", sources.Where(f => f.EndsWith(ext)).Select(File.ReadAllText));
        HashSet<string> Matches(string text, string pattern) => Regex.Matches(text, pattern).Select(m => m.Groups["k"].Value).ToHashSet();
        string code = Text(".cs"), xaml = Text(".xaml");
        var app = Path.Combine(root.FullName, "IPCasAPP");

        // (a) every key ConfigHelper reads or sets, and the language key handed to XamlLanguageConfigHelper
        var settings = XDocument.Load(Path.Combine(app, "App.config")).Descendants("add").Select(a => (string)a.Attribute("key")).ToHashSet();
        var configKeys = Matches(code, @"(?:ConfigHelper\.(?:ReadKey|SetKey)|XamlLanguageConfigHelper\.Init)\(\s*""(?<k>\w+)""|AppSettings\[\s*""(?<k>\w+)""\]");
        Assert.Empty(configKeys.Except(settings));

        // (b) both dictionaries have one key set, holding every key looked up by code (literal keys, keys handed to
        // TipSomething/GetBanner, and OnlineStatus names, which the filters look up), and every XAML resource key
        // that no XAML file defines itself
        XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
        HashSet<string> Dictionary(string lang) => XDocument.Load(Path.Combine(app, "Language", lang + ".xaml")).Root
            .Elements().Select(e => (string)e.Attribute(x + "Key")).ToHashSet();
        var zh = Dictionary("zh-CN");
        Assert.Equal(zh.Order(), Dictionary("en-US").Order());

        var wanted = Matches(code, @"(?:FindResource|TryFindResource|GetResource|TipSomething|GetBanner)\(\s*""(?<k>[^""]+)""|Resources\[\s*""(?<k>[^""]+)""\]");
        var onlineStatus = Regex.Match(File.ReadAllText(Path.Combine(root.FullName, "DrareVik.Client.GRPC/src/Protos/common.proto")), @"enum OnlineStatus \{(?<k>[^}]*)\}").Groups["k"].Value;
        wanted.UnionWith(Matches(onlineStatus, @"ONLINE_STATUS_(?<k>\w+)\s*=").Select(n => string.Concat(n.Split('_').Select(w => w[0] + w[1..].ToLowerInvariant()))));
        wanted.UnionWith(Matches(xaml, @"\{(?:Dynamic|Static)Resource\s+(?:ResourceKey=)?(?<k>[\w.]+)\s*\}").Except(Matches(xaml, @"x:Key=""(?<k>[^""]+)""")));
        Assert.Empty(wanted.Except(zh));
    }
}
