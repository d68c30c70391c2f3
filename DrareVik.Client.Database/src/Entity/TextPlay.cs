/*
 * Maps the text_play table and also serves as a bindable model: a named play setup whose cycle,
 * random and volume settings raise change notifications when set. Files and Terms are created
 * empty on first read, so reading them never yields null. Assigning either collection replaces it
 * without a notification.
 */
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Buffers;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DrareVik.Client.Database.Entity
{
    [Table("text_play")]
    public class TextPlay : BindableBase
    {
        [Key]
        public int Id { get; set; }


        [Column("name")]
        public string Name { get; set; }


        /// <summary>
        /// Cycle is stored in the field named circle, which is declared below.
        /// </summary>
        [Column("cycle")]
        public bool Cycle
        {
            get { return circle; }
            set { SetProperty(ref circle, value); }
        }


        private bool circle;
        private bool random;
        private int volume;
        private ObservableCollection<TextPlayFile> files;
        private ObservableCollection<TextPlayTerm> terms;

        [Column("random")]
        public bool Random { get => random; set => SetProperty(ref random, value); }


        [Column("volume")]
        public int Volume { get => volume; set => SetProperty(ref volume, value); }


       
        public ObservableCollection<TextPlayFile> Files
        {
            get => files ?? (files = new ObservableCollection<TextPlayFile>());
            set => files = value;
        }


        public ObservableCollection<TextPlayTerm> Terms
        {
            get => terms ?? (terms = new ObservableCollection<TextPlayTerm>());
            set => terms = value;
        }
    }
}
