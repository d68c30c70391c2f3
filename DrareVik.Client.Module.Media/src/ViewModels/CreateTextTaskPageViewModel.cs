/*
 * View model for a dialog that creates or edits a text-to-speech task. On open it reads the sample
 * rate from the config service and sets up a SpeechSynthesizer for previews. It then fills the
 * fields either from a clone of the passed "TextTask" or with defaults for a new task. Save writes
 * the fields into that task, recording which ones changed, and sends an insert or update request
 * through the media gRPC service. It closes with OK and the task on success, or shows the reply
 * message and closes with Cancel on failure. Test speaks the text aloud while SpeakProgress moves
 * CharacterPosition.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Prism.Services.Dialogs;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.GRPC;
using DrareVik.Protobuf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Speech.Synthesis;
using System.Threading.Tasks;
using System.Windows;

namespace DrareVik.Client.Module.Media.ViewModels
{
    public partial class CreateTextTaskPageViewModel: ObservableObject,IDialogAware
    {
        public event Action<IDialogResult> RequestClose;
        [ObservableProperty]
        private string title;
        [ObservableProperty]
        private int characterCount;
        [ObservableProperty]
        private int characterPosition;
        private IMediaGRPC mediaGRPC;

        /// <summary>
        /// Set only when no task was passed in; Save uses it to choose between building a new task
        /// and sending "insert", or diffing and sending "update".
        /// </summary>
        private bool isCreate = false;

        private SpeechSynthesizer synthesizer;

        [ObservableProperty]
        private TextTask textTask;

        [ObservableProperty]
        private string name;

        [ObservableProperty]
        private string text;

        [ObservableProperty]
        private int rate;

        [ObservableProperty]
        private string path;

        [ObservableProperty]
        private bool isSaving;

        [ObservableProperty]
        ReadOnlyCollection<InstalledVoice> installedVoice;

        [ObservableProperty]
        InstalledVoice selectedVoice;

        /// <summary>
        /// This default is replaced by the server's wave format rate once the dialog opens.
        /// </summary>
        [ObservableProperty]
        private int sampleRate = 22050;

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            
        }

        /// <summary>
        /// The field setup below runs only after both awaited gRPC calls return, so the view shows
        /// defaults until then.
        /// </summary>
        public async void OnDialogOpened(IDialogParameters parameters)
        {
            mediaGRPC = ServiceLocator.GetService<IMediaGRPC>();
            ISysConfGRPC configGRPC = ServiceLocator.GetService<ISysConfGRPC>();
            WaveFormatInfo wavefomat = await configGRPC.GetWaveFormat();
            SampleRate = wavefomat.SampleRate;

            synthesizer = new SpeechSynthesizer();
            synthesizer.SpeakProgress += Synthesizer_SpeakProgress;
            synthesizer.Volume = 100;
            Rate = synthesizer.Rate;
            InstalledVoice = synthesizer.GetInstalledVoices();
            Drives drives = await ServiceLocator.GetService<IMediaGRPC>().GetRemoteDriveInfo();

            if (parameters.TryGetValue("TextTask",out TextTask textTask))
            {
                // Save writes its changes into this clone, and the clone is what gets sent and
                // returned.
                TextTask = textTask.Clone();
            }


            if (TextTask !=  null)
            {
                Name = textTask.Name;
                Text = textTask.Text;
                // Gives null when the stored voice is not installed on this machine; Save then
                // leaves the task's voice as it is.
                SelectedVoice = InstalledVoice.FirstOrDefault(v => v.VoiceInfo.Name == textTask.Voice);
                Rate = textTask.Rate;
                Title = Application.Current.FindResource("EditBtn").ToString();
            }
            else
            {
                isCreate = true;
                SelectedVoice = InstalledVoice[0];
                Title = Application.Current.FindResource("NewBtn").ToString();
            }
        }

        /// <summary>
        /// Raised while Test is speaking, so the view can follow the spoken position within Text.
        /// </summary>
        private void Synthesizer_SpeakProgress(object sender, SpeakProgressEventArgs e)
        {
            CharacterPosition = e.CharacterPosition;
        }

        [RelayCommand]
        private async Task Save()
        {

            // A new task with no voice (none installed here) has nothing to speak with; an edited task
            // whose voice is not installed here keeps its stored voice.
            if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Text) || (SelectedVoice == null && TextTask == null)) return;

            IsSaving = true;

            // Holds the names of the changed fields, which are sent with an update request.
            List<string> names = new List<string>();

            // Marks changes that need the media to be rebuilt. A change to Name alone is recorded
            // in names but leaves this false, so the update is sent without IsUpdateMedia.
            bool Ischange = false;

            if (isCreate)
            {
                // The new task uses its name as its path.
                TextTask = new TextTask()
                {
                    Name = this.Name,
                    Text = this.Text,
                    Rate = this.Rate,
                    Path = Name,
                    SampleRate = this.SampleRate,
                    Voice = SelectedVoice.VoiceInfo.Name,
                };
                Ischange = true;
            }
            else
            {
                // Example: if only Rate changes from 0 to 3, names becomes ["Rate"], Ischange
                // becomes true, and the update carries just that field name.
                if (TextTask.Name != Name)
                {
                    names.Add("Name");
                    TextTask.Name = Name;
                }

                if (TextTask.Text != Text)
                {
                    names.Add("Text");
                    TextTask.Text = Text;
                    Ischange = true;
                }

                if (SelectedVoice != null && TextTask.Voice != SelectedVoice.VoiceInfo.Name)
                {
                    names.Add("Voice");
                    TextTask.Voice = SelectedVoice.VoiceInfo.Name;
                    Ischange = true;
                }


                if (TextTask.Rate != Rate)
                {
                    names.Add("Rate");
                    TextTask.Rate = Rate;
                    Ischange = true;
                }

                if (TextTask.SampleRate != SampleRate)
                {
                    names.Add("SampleRate");
                    TextTask.SampleRate = SampleRate;
                    Ischange = true;
                }

            }

            TextRequest requet = new TextRequest();
            if (isCreate)
               requet.Request = "insert";
            else
            {
                requet.Request = "update";
                requet.Names.AddRange(names);
            }

            // Always true for an insert, because the create branch sets Ischange.
            if (Ischange) requet.IsUpdateMedia = true;

            requet.TextTask = TextTask;
            TextReply reply = await mediaGRPC.TextControlAsync(requet);

            if (reply.IsSuccess)
            {
                // The caller gets the saved task under the same "TextTask" key that it used to
                // pass one in.
                RequestClose(new DialogResult(ButtonResult.OK, new DialogParameters { { "TextTask", TextTask } }));          
            }
            else
            {
                // The error message is shown before the dialog closes with Cancel.
                Tip(reply.Message);
                RequestClose.Invoke(new DialogResult(ButtonResult.Cancel));
            }

        }

        // Kept apart so that Save itself names no window type and runs without one.
        private static void Tip(string message) => ConfirmDialog.Confirm(message);

        /// <summary>
        /// Lets the user pick one .txt file and replaces Text with its whole contents; cancelling
        /// the picker leaves Text unchanged.
        /// </summary>
        [RelayCommand]
        private async Task LoadText()
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "TXT|*.txt";
            dialog.Multiselect = false;
            dialog.RestoreDirectory = true;
            bool? res = dialog.ShowDialog();

            if (res != true)
                return;

            string file = dialog.FileName;

            System.IO.TextReader reader = new System.IO.StreamReader(file);
            await Task.Run(() => Text = reader.ReadToEnd());

        }

        [RelayCommand]
        private async Task Test()
        {
            // The current Rate and voice are applied before each run, so a preview reflects
            // unsaved edits.
            synthesizer.Rate = Rate;

            if (SelectedVoice != null)
                synthesizer.SelectVoice(SelectedVoice.VoiceInfo.Name);

            // Subscribed on every run and unsubscribed by the handler itself, so each completed
            // run removes its own subscription.
            synthesizer.SpeakCompleted += TestCompletedHandler;
            synthesizer.SetOutputToDefaultAudioDevice();

            // Stored so the completion handler can move the progress position to the end of the
            // text. No text yet counts as none (Speak below then fails quietly).
            CharacterCount = Text?.Length ?? 0;

            // Speak blocks until it finishes, so it runs on the thread pool. Any exception it
            // throws is swallowed.
            await Task.Run(() =>
            {
                try
                {
                    synthesizer.Speak(Text);
                }
                catch
                {
                }

            });
        }

        [RelayCommand]
        private void StopTest()
        {
            // The null check makes this do nothing if the dialog has not finished opening.
            synthesizer?.SpeakAsyncCancelAll();
        }

        private void TestCompletedHandler(object sender, SpeakCompletedEventArgs args)
        {
            // Moves the progress to the end of the text, for example to 120 for a 120-character
            // text.
            CharacterPosition = CharacterCount;
            synthesizer.SpeakCompleted -= TestCompletedHandler;
        }

        [RelayCommand]
        private void Close()
        {
            // Closes with Cancel and no parameters, so nothing is saved.
            RequestClose?.Invoke(new DialogResult(ButtonResult.Cancel));
        }
    }
}
