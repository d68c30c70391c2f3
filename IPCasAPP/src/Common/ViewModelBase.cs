/*
 * Base view model whose fields become bindable properties. The toolkit's ObservableProperty
 * generator turns each private field into a public property with a capitalized name, such as
 * windowHeight into WindowHeight and pageHeght into PageHeght. That property raises
 * PropertyChanged when its value changes.
 */
#pragma warning disable CS0436 // Type conflicts with imported type
using CommunityToolkit.Mvvm.ComponentModel;
using DrareVik.Client.Core;
using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Protobuf.Data;
using System.Net.Http;

namespace IPCasAPP.Common
{
    [ObservableObject]
    public partial class ViewModelBase:BaseViewModel
    {
        [ObservableProperty]
        private MemoryDataService dataService;
        [ObservableProperty]
        private double windowHeight;
        [ObservableProperty]
        private double windowWidth;
        [ObservableProperty]
        private double pageHeght;
        [ObservableProperty]
        private double pageWidth;
        [ObservableProperty]
        private string time;
        [ObservableProperty]
        private string date;
        [ObservableProperty]
        private string alarmColor;
        [ObservableProperty]
        private UserInfo currentUser;
        [ObservableProperty]
        private bool isDebugEnv;
    }
}
