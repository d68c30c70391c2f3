/*
 * Wraps a list of EQ entries for binding, keeping one entry as the current band. Value and
 * BandWidth read and write through to that entry and raise their own change notices, while
 * changing the entry also refreshes Value, Frequency and BandWidth. The Freq and Bw commands step
 * through the entries and the BandWidth values in order, wrapping back to the first after the
 * last. Reset restores every entry and then selects the second one.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrareVik.Client.Controls.ViewModels
{
    public partial class EQNode : ObservableObject
    {
        /// <summary>
        /// Picks the entry already flagged Current, or else flags and uses the first one. With an
        /// empty list EQ stays null and BandWidths stays empty, so Value, Frequency, BandWidth and
        /// both commands then have no entry to act on.
        /// </summary>
        public EQNode(List<EQ> eqs,EQName eqName)
        {
            Eqs = eqs;
            BandWidths = new List<BandWidth>();
            EqName = eqName.ToString();
            if (eqs.Count == 0)
                return;
            EQ= Eqs.Where(eq => eq.Current).FirstOrDefault();
            if (EQ == null)
            {
                EQ = Eqs[0];
                EQ.Current = true;
            }
            BandWidths.AddRange(Enum.GetValues<BandWidth>());

        }
        public List<EQ> Eqs { get; }
        
        [ObservableProperty]
        private string eqName;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(Value))]
        [NotifyPropertyChangedFor(nameof(Frequency))]
        [NotifyPropertyChangedFor(nameof(BandWidth))]
        private EQ eQ;

        public int Value
        {
            get => EQ.Value; set
            {
                EQ.Value = value;
                this.OnPropertyChanged(nameof(Value));

            }
        }

        public Frequency Frequency => EQ.Frequency;

        public BandWidth BandWidth
        {
            get => EQ.BandWidth; set
            {
                EQ.BandWidth = value;
                this.OnPropertyChanged(nameof(BandWidth));

            }
        }
        [ObservableProperty]
        private List<BandWidth> bandWidths;

        [RelayCommand]
        private void Freq(object parameter)
        {
            // Clears the old flag before moving, so only the new entry is left flagged Current.
            // With three entries and index 2 current, the next index is 3, which equals Count and
            // wraps to 0.
            EQ.Current=false;
            var index = Eqs.IndexOf(EQ)+1;
            if(index == Eqs.Count()) 
                index = 0;
            EQ = Eqs[index];
            EQ.Current=true;
        }

        [RelayCommand]
        private void Bw(object parameter)
        {
            // Looks up the current bandwidth in the enum's value order. The last value wraps to
            // the first, and the setter writes it into EQ.
            var index = BandWidths.IndexOf(BandWidth) + 1;
            if (index == BandWidths.Count())
                index = 0;
            BandWidth= BandWidths[index];
        }
        internal void Reset()
        {
            foreach (EQ eq in Eqs)
            {
                // Every band goes back to value 12 and Normal bandwidth with its Current flag
                // cleared. The second entry then becomes current, so Reset needs at least two
                // entries.
                eq.Value = 12;
                eq.Current = false;
                eq.BandWidth = BandWidth.Normal;
            }
            EQ = Eqs[1];
            EQ.Current=true;
            // These are raised by hand as well, because when EQ already holds the second entry,
            // assigning it again does not raise EQ's change notice.
            this.OnPropertyChanged(nameof(Value));
            this.OnPropertyChanged(nameof(Frequency));
            this.OnPropertyChanged(nameof(BandWidth));
        }
    }
}
