/*
 * Gives a view one bindable property that holds the MemoryDataService resolved from ServiceLocator
 * when the view model is constructed. SetProperty raises change notification only when the
 * assigned value differs from the stored one.
 */
using Prism.Mvvm;

using DrareVik.Client.Core.BackGroupDatas;
using DrareVik.Client.Core.Controls;
using DrareVik.Client.Core.Utils;

using DrareVik.Client.Controls.Views;

namespace DrareVik.Client.Controls.ViewModels
{
    public class CastModeSelecterViewModel : BindableBase
    {
        public CastModeSelecterViewModel()
        {
            DataService = ServiceLocator.GetService<MemoryDataService>();
        }


        private MemoryDataService _dataService;

        public MemoryDataService DataService
        {
            get { return _dataService; }
            set
            {
                SetProperty(ref _dataService, value);
            }
        }





    }
}
