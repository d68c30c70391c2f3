/*
 * Keeps one shared list of terminal tree nodes and applies alarm updates to them. TermAlarm
 * unpacks a TermInfo from a status reply, copies its alarm flag to the node with the same Id, and
 * then notifies AlarmAction listeners.
 */
using Prism.Mvvm;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Protobuf;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DrareVik.Client.Core.BackGroupDatas
{
    public class AlarmData : BindableBase
    {
        private static AlarmData? _instance;
        public static AlarmData Instence
        {
            get
            {
                if (_instance == null) _instance = new AlarmData();
                return _instance;
            }
            private set => _instance = value;
        }

        private ObservableCollection<GroupOrTermTreeNode> alarmTerms;
        public ObservableCollection<GroupOrTermTreeNode> AlarmTerms
        {
            get
            {
                // Never returns null; assigning null is replaced by a new empty collection on the
                // next read.
                return alarmTerms ??= new ObservableCollection<GroupOrTermTreeNode>();
            }
            set
            {
                SetProperty(ref alarmTerms, value);

            }
        }
        public Action AlarmAction;
        public void TermAlarm(UpdateStatusReply reply)
        {
            var isTermInfo = reply.UpdateItem.TryUnpack(out TermInfo termInfo);
            if (isTermInfo)
            {
                var termNode = AlarmTerms.FirstOrDefault(t => t.Id == termInfo.Id);
                if (termNode != null)
                {
                    termNode.IsAlarm=termInfo.IsAlarm;
                    termNode.Alarm();
                }
            }
            // Invoked on every reply, even when the item is not a TermInfo or no node matches.
            AlarmAction?.Invoke();
        }
    }
}
