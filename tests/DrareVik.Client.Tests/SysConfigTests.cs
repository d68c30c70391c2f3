extern alias server;
using System.Collections.ObjectModel;
using System.Reflection;
using CommunityToolkit.Mvvm.Messaging;
using DrareVik.Client.Core.Message;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Client.Module.SysConfig;
using DrareVik.Client.Module.SysConfig.ViewModels;
using Prism.Events;
using Prism.Ioc;
using Xunit;

namespace DrareVik.Client.Tests;

/// <summary>
/// The system settings page (DrareVik.Client.Module.SysConfig) against the stand-in server, its view model resolved by name as the main window
/// binds its pages. The other SysConfig pages (terminals, groups, users, links, alarm log, intercom) hold or build
/// MemoryDataService, tree nodes with WPF values, or run through Application.Current, so they cannot be built here.
/// </summary>
public class SysConfigTests
{
    private static readonly string[] Priorities = ["PriorityRealTimeCaptureToAll", "PriorityRealTimeCaptureToGroup",
        "PriorityRealTimeCaptureToSelectedTerm", "PriorityRealTimePlaybackToAll", "PriorityRealTimePlaybackToGroup",
        "PriorityRealTimePlaybackToSelectedTerm", "PriorityTimedPlaybackToAll", "PriorityTimedPlaybackToGroup",
        "PriorityTimedPlaybackToSelectedTerm"];

    /// <summary>The event aggregator as the application registers it, GrpcModule's registrations, logged in as the sub-admin.</summary>
    private static readonly Lazy<Container> Container = new(() =>
    {
        var container = ServerFixture.Instance.NewContainer();
        container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
        Assert.True(container.Resolve<ILoginInfoService>().Login(ServerFixture.SubAdmin, ServerFixture.SubAdminPassword).GetAwaiter().GetResult());
        return container;
    });

    /// <summary>The page's settings once loaded, in the language given (the program's "Language" setting).</summary>
    private static (ObservableCollection<SysConfigNode> Settings, IContainerProvider Container) OpenPage(string language)
    {
        XamlLanguageConfigHelper.language = language;

        var container = Container.Value;
        var type = typeof(SysConfigProfile).Assembly.GetType("DrareVik.Client.Module.SysConfig.ViewModels.SysConfigPageViewModel");
        var vm = container.Resolve(type);
        var settings = (ObservableCollection<SysConfigNode>)type.GetProperty("SysConfigs").GetValue(vm);
        Until(() => settings.Count > 0);
        return (settings, container);
    }

    private static void Until(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++)
            Thread.Sleep(50);
        Assert.True(done());
    }

    private static string OnServer(string name)
    {
        lock (ServerFixture.Instance.State.Lock)
            return ServerFixture.Instance.State.SysConfigs.First(c => c.Name == name).Value;
    }

    /// <summary>What a setting does once its admin check (a window) is passed: store the value, or put the old one back.</summary>
    private static void SaveValue(SysConfigNode node) =>
        typeof(SysConfigNode).GetMethod("SaveValue", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(node, null);

    [Fact]
    public void SettingsAreListedByTheirCommentInTheCurrentLanguage()
    {
        var (settings, container) = OpenPage("en-US");

        // the priorities first, together, in their order; then the others by index; the super-admin's media
        // folder is hidden from the sub-admin
        Assert.True(settings[0].IsGroup);
        Assert.Equal(Priorities, settings[0].ConfigGroup.Select(c => c.Name));
        Assert.Equal(new[] { "SampleRate", "PlayMode", "UsePCM", "MaxVolume" }, settings.Skip(1).Select(s => s.Name));
        Assert.Equal("Live capture to all", settings[0].ConfigGroup[0].Title);

        var sampleRate = settings[1];
        Assert.Equal(("Sample rate", true, "44100"), (sampleRate.Title, sampleRate.IsList, sampleRate.Value));
        Assert.Equal(3, sampleRate.SelectedIndex);
        Assert.True(settings[3].IsBool);
        Assert.Equal((true, true, "100"), (settings[4].IsInt, settings[4].Admin, settings[4].Max));

        // the language switch retitles them
        XamlLanguageConfigHelper.language = "zh-CN";
        container.Resolve<IEventAggregator>().GetEvent<LanguageChangeEvent>().Publish();
        Assert.Equal("采样率", sampleRate.Title);
        Assert.Equal("实时采播-全部", settings[0].ConfigGroup[0].Title);
    }

    [Fact]
    public void ASettingIsSavedOrPutBackWhenTheServerRefusesIt()
    {
        var (settings, _) = OpenPage("zh-CN");
        var sampleRate = settings.First(s => s.Name == "SampleRate");
        var told = new List<string>();
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<SysConfigChangeMessage>(recipient, (r, m) => told.Add(m.Value.Name + "=" + m.Value.Value));
        try
        {
            sampleRate.Value = "48000";
            SaveValue(sampleRate);
            Until(() => OnServer("SampleRate") == "48000");
            Assert.Contains("SampleRate=48000", told);   // the rest of the program hears of it (MaxVolume for the volume bars)

            // a setting the server no longer knows: refused, and the page shows the stored value again
            var state = ServerFixture.Instance.State;
            server::DrareVik.Protobuf.SysConfig kept;
            lock (state.Lock)
            {
                kept = state.SysConfigs.First(c => c.Name == "SampleRate");
                state.SysConfigs.Remove(kept);
            }
            try
            {
                sampleRate.Value = "8000";
                SaveValue(sampleRate);
                Until(() => sampleRate.Value == "48000");
                Assert.Equal(("48000", 4), (sampleRate.SysConfig.Value, sampleRate.SelectedIndex));
            }
            finally
            {
                lock (state.Lock)
                {
                    kept.Value = "44100";
                    state.SysConfigs.Add(kept);
                }
            }
        }
        finally
        {
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
        }
    }

    [Fact]
    public void PrioritiesAreResetToTheirDefaultsTogether()
    {
        var sysConf = Container.Value.Resolve<ISysConfGRPC>();
        Assert.True(sysConf.SaveSysConfig(new Protobuf.SysConfig { Name = Priorities[0], Value = "20" },
            new Protobuf.SysConfig { Name = Priorities[8], Value = "21" }).GetAwaiter().GetResult());
        var (settings, _) = OpenPage("zh-CN");
        var group = settings[0];
        Assert.Equal("20", group.ConfigGroup[0].Value);

        group.ResetCommand.Execute("group");
        Assert.Equal(new[] { "5", "4", "3", "8", "7", "6", "11", "10", "9" }, group.ConfigGroup.Select(c => c.Value));
        Until(() => OnServer(Priorities[0]) == "5" && OnServer(Priorities[8]) == "9");

        group.ResetCommand.Execute("");   // no parameter: nothing
        group.ResetCommand.Execute("group");   // all at their defaults already: nothing is sent
        Assert.Equal("5", OnServer(Priorities[0]));
    }
}
