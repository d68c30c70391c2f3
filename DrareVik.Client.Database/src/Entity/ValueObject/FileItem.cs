/*
 * Represents a file shown in a list, with its index, name, path, volume gain and selection state.
 * Index, Name, Path and IsSelect raise a change notification when set. VolumeGain can only be set
 * from within this assembly and raises no notification.
 */
using Prism.Mvvm;
using System;

namespace DrareVik.Client.Database.Entity.ValueObject
{
    public class FileItem:BindableBase
    {
        private int index;
        public int Index
        {
            get { return index; }
            set { SetProperty(ref index, value); }
        }

        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }


        private string path;
        public string Path
        {
            get { return path; }
            set { SetProperty(ref path, value); }
        }

        public int VolumeGain { get; internal set; }

        private bool isSelect;
        public bool IsSelect
        {
            get { return isSelect; }
            set { SetProperty(ref isSelect, value); }
        }
    }
}
