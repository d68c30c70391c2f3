/*
 * Holds the state bound by the alarm channel view: trigger task nodes with a selected node, a
 * control description and a group-or-term tree. It fetches the shared AlarmDatas when it is built
 * and offers a Loaded command, which the view runs once it has loaded.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Prism.Commands;
using Prism.Mvvm;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.Utils;
using DrareVik.Protobuf;
using System.Collections.ObjectModel;

namespace DrareVik.Client.Module.Alarm.ViewModels;

public class AlarmChannelViewModel : BindableBase
{
	private AlarmDatas alarmDatas;
	public AlarmChannelViewModel()
	{
        // The module registers AlarmDatas as a singleton, so every instance resolved here gets the
        // same object.
        alarmDatas = ServiceLocator.GetService<AlarmDatas>();
	}

    private ObservableCollection<TriggerTaskNode> _taskNodes;
	public ObservableCollection<TriggerTaskNode> TaskNodes
	{
		get { return _taskNodes; }
		set { SetProperty(ref _taskNodes, value); }
	}

    private TriggerTaskNode _selectedTask;
    public TriggerTaskNode SelectedTask
    {
        get { return _selectedTask; }
        set
        {
            SetProperty(ref _selectedTask, value);
            if (value is null)
            {
                return;
            }
        }
    }

    private string controlDesc;
    public string ControlDesc
    {
        get { return controlDesc; }
        set { SetProperty(ref controlDesc, value); }
    }


    private ObservableCollection<GroupOrTermTreeNode> groupOrTerm;
    public ObservableCollection<GroupOrTermTreeNode> GroupOrTerm
    {
        // On first read it creates an empty collection without raising a change notice, so
        // bindings never get null here, unlike TaskNodes.
        get { return groupOrTerm ??= new(); }
        set { SetProperty(ref groupOrTerm, value); }
    }

    private DelegateCommand _loaded;
    public DelegateCommand Loaded =>
        _loaded ??= new DelegateCommand(ExecuteLoaded);

    void ExecuteLoaded()
    {
    }
}
