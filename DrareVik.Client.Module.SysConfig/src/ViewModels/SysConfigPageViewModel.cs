/*
 * Loads system settings over gRPC into a bindable list, placing one combined node for the
 * "priority" group first and then the remaining entries. Save callbacks on each node route back to
 * gRPC save calls. The view model also answers requests for a setting by its name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Prism.Events;
using DrareVik.Client.Core.Message;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace DrareVik.Client.Module.SysConfig.ViewModels;

[ObservableObject]
internal partial class SysConfigPageViewModel
{
    private readonly ISysConfGRPC confGRPC;
    private readonly IEventAggregator eventAggregator;
    private readonly ILoginInfoService loginInfoService;

    [ObservableProperty]
    private ObservableCollection<SysConfigNode> sysConfigs;

    public SysConfigPageViewModel(
        ISysConfGRPC confGRPC, 
        IEventAggregator eventAggregator,
        ILoginInfoService loginInfoService)
    {
        this.confGRPC = confGRPC;
        this.eventAggregator = eventAggregator;
        this.loginInfoService = loginInfoService;

        sysConfigs = new ObservableCollection<SysConfigNode>();

        // LoadConfigs is async void, so the constructor returns before loading finishes; requests
        // that arrive earlier search an empty list and reply null.
        LoadConfigs();
        WeakReferenceMessenger.Default.Register<RequestMaxVolumeMessage>(this, (r, m) =>
        {
            // When no loaded node has that name, FirstOrDefault gives null and the reply is null.
            SysConfigNode configNode = SysConfigs.FirstOrDefault(s => s.Name == m.ConfigName);
            m.Reply(configNode?.SysConfig);
        });

    }
    private async void LoadConfigs()
    {
        List<Protobuf.SysConfig> sysConfigs = await confGRPC.GetSysConfigs(null);
        List<SysConfigNode> items = new List<SysConfigNode>();
        List<SysConfigNode> prioritys = new List<SysConfigNode>();

        foreach (Protobuf.SysConfig sysConfig in sysConfigs)
        {
            SysConfigNode node = new SysConfigNode(sysConfig);

            // Super entries are dropped for non-admin users unless a debugger is attached.
            if (node.Super is true && loginInfoService.User.UserType != UserType.Admin)
            {
                // 非管理员且不是超级用户可以看到的配置是 Debug 界面使用
                if (!Debugger.IsAttached)
                {
                    continue;
                }
            }
            // Every kept node, priority ones included, updates its title when the language
            // changes.
            eventAggregator.GetEvent<LanguageChangeEvent>().Subscribe(node.SetTitle);
            // Priority entries get no per-node save handlers; they are saved together through
            // SaveList on the combined node.
            if (node.Group is not null && node.Group == "priority")
            {
                prioritys.Add(node);
            }
            else
            {
                node.SaveDelegate += SaveConfig;
                node.SaveMediaPath += SaveMediaPath;
                items.Add(node);
            }
        }

        // Comparing by subtraction sorts ascending, e.g. indexes 3 and 1 give 2, so 1 comes first.
        items.Sort((s1, s2) => s1.Index - s2.Index);
        prioritys.Sort((s1, s2) => s1.Index - s2.Index);
        // The combined node is built even when no priority entries exist, so SysConfigs always
        // begins with it.
        SysConfigNode priority = new SysConfigNode(prioritys.ToArray());
        priority.SaveListDelegate += SaveList;
        SysConfigs.Add(priority);
        SysConfigs.AddRange(items);
    }

    async Task<bool> SaveConfig(SysConfigNode node)
    {
        // 发送配置修改通知
        WeakReferenceMessenger.Default.Send(new SysConfigChangeMessage(node.SysConfig));
        return await confGRPC.SaveSysConfig(new Protobuf.SysConfig[] { node.SysConfig });
    }
    async Task<bool> SaveList(IList<SysConfigNode> nodes)
    {
        return await confGRPC.SaveSysConfig(nodes.Select(n => n.SysConfig).ToArray());
    }

    async Task<bool> SaveMediaPath(SysConfigNode node)
    {
        return await confGRPC.SaveMediaPathAsync(node.SysConfig);
    }
}
