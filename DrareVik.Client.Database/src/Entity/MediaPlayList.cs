/*
 * Maps the media_play table as a named, ordered play list whose Files collection holds its
 * MediaPlayFile rows. Assigning a new collection to Files raises a change notification, but the
 * setter does not watch items added to or removed from a collection.
 */
using Prism.Mvvm;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DrareVik.Client.Database.Entity
{
    [Table("media_play")]
    public class MediaPlayList : BindableBase
    {
        [Key]
        public int Id { get; set; }
        public string Name { get; set; }
        public int Order { get; set; }


        private ICollection<MediaPlayFile> _files;
        public ICollection<MediaPlayFile> Files
        {
            get { return _files; }
            set
            {
                SetProperty(ref _files, value);
            }
        }
    }
}
