/*
 * Holds a text item with its name, text body, rate, voice, and creation and update times. The
 * class carries no table attribute. The Delete and Play commands each pass the item to a handler
 * set by its owner. Each command is created on first use and does nothing while its handler is
 * null.
 */
using Prism.Commands;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DrareVik.Client.Database.Entity
{
    public class Text
    {
        private DelegateCommand _delete;
        private DelegateCommand _play;
        public int Id { get; set; }


        public string Name { get; set; }

        public string TextPart { get; set; }

        public int Rate { get; set; }


        public string Voice { get; set; }

        public DateTime CreateTime { get; set; }


        public DateTime UpdateTime { get; set; }

        public Action<Text> PlayHandler;
        public Action<Text> DeleteDelegate;
        public DelegateCommand Delete => _delete ?? (_delete = new DelegateCommand(ExecuteDelete));
        void ExecuteDelete()
        {
            DeleteDelegate?.Invoke(this);
        }

        public DelegateCommand Play => _play ?? (_play = new DelegateCommand(ExecutePlay));
        void ExecutePlay()
        {
            PlayHandler?.Invoke(this);
        }
    }
}
