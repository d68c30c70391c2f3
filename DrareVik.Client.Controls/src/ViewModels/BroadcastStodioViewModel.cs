/*
 * Backs a broadcast-program editing view with nine fixed button captions and nine matching
 * parameterless Prism commands: add track, add file, delete, move up, move down, choose terminals,
 * MP3 gain, confirm and cancel. The captions live in private fields and are exposed through
 * get-only properties, so bindings read values that never change. Each command is built on the
 * first access of its property and then cached. None has a CanExecute delegate, so all of them
 * stay enabled.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Services.Dialogs;

using DrareVik.Client.GRPC;
using DrareVik.Protobuf;


namespace DrareVik.Client.Controls.ViewModels
{
    public class BroadcastStodioViewModel : BindableBase
    {
        public BroadcastStodioViewModel()
        {

        }

        #region 参数（成员）
        /// <summary>
        /// Field initializers set the captions before the constructor body runs. Nothing here
        /// reassigns them, and no change notification is ever raised for them, so a later change to
        /// a field would not reach the view.
        /// </summary>
        string addAudioBtnText = "增加曲目";
        string addFileBtnText = "增加文件";
        string deleteProgramBtnText = "删除节目";
        string moveUpBtnText = "上移节目";
        string moveDowmBtnText = "下移节目";
        string selectTermBtnText = "选择终端";
        string mP3GainBtnText = "MP3文件增益";
        string confirmBtnText = "确定";
        string cancelBtnText = "取消";

        #endregion

        #region 属性

        /// <summary>
        /// An expression-bodied, get-only property: it returns the field on each read and has no
        /// setter, so bindings to these captions can only be one-way.
        /// </summary>
        public string AddAudioBtnText => addAudioBtnText;

        public string AddFileBtnText => addFileBtnText;

        public string DeleteProgramBtnText => deleteProgramBtnText;

        public string MoveUpBtnText => moveUpBtnText;

        public string MoveDowmBtnText => moveDowmBtnText;

        public string SelectTermBtnText => selectTermBtnText;

        public string MP3GainBtnText => mP3GainBtnText;

        public string ConfirmBtnText => confirmBtnText;

        public string CancelBtnText => cancelBtnText;


        #endregion

        #region Comand

        /// <summary>
        /// 增加曲目
        /// </summary>
        private DelegateCommand? addAudioCmd;
        /// <summary>
        /// This uses the same lazy pattern as the other commands: the ?? assignment creates the
        /// command on the first read, and later reads return the cached instance.
        /// </summary>
        public DelegateCommand? AddAudioCmd =>
             addAudioCmd ?? (addAudioCmd = new DelegateCommand(ExecuteAddAudioCmd));

        /// <summary>
        /// 增加曲目执行
        /// </summary>
        private void ExecuteAddAudioCmd()
        {

        }

        /// <summary>
        /// 增加文件
        /// </summary>
        private DelegateCommand? addFileCmd;
        /// <summary>
        /// The command is built with only an execute delegate, so CanExecute always returns true
        /// and the bound button is never disabled by the command.
        /// </summary>
        public DelegateCommand? AddFileCmd =>
             addFileCmd ?? (addFileCmd = new DelegateCommand(ExecuteAddFileCmd));

        /// <summary>
        /// 增加文件执行
        /// </summary>
        private void ExecuteAddFileCmd()
        {

        }

        /// <summary>
        /// 删除节目
        /// </summary>
        private DelegateCommand? deleteCmd;
        /// <summary>
        /// This command is non-generic, so any CommandParameter set on the bound control is ignored
        /// when the command runs.
        /// </summary>
        public DelegateCommand? DeleteCmd =>
             deleteCmd ?? (deleteCmd = new DelegateCommand(ExecuteDeleteCmd));

        /// <summary>
        /// 删除节目执行
        /// </summary>
        private void ExecuteDeleteCmd()
        {

        }

        /// <summary>
        /// 上移节目
        /// </summary>
        private DelegateCommand? moveUpCmd;
        /// <summary>
        /// Moving up and moving down are separate commands with separate handlers, and neither
        /// receives the item to move as a parameter.
        /// </summary>
        public DelegateCommand? MoveUpCmd =>
             moveUpCmd ?? (moveUpCmd = new DelegateCommand(ExecuteMoveUpCmd));

        /// <summary>
        /// 上移节目执行
        /// </summary>
        private void ExecuteMoveUpCmd()
        {

        }

        /// <summary>
        /// 下移节目
        /// </summary>
        private DelegateCommand? moveDownCmd;
        public DelegateCommand? MoveDownCmd =>
             moveDownCmd ?? (moveDownCmd = new DelegateCommand(ExecuteMoveDownCmd));

        /// <summary>
        /// 下移节目执行
        /// </summary>
        private void ExecuteMoveDownCmd()
        {

        }

        /// <summary>
        /// 选择终端
        /// </summary>
        private DelegateCommand? selectTermCmd;
        public DelegateCommand? SelectTermCmd =>
             selectTermCmd ?? (selectTermCmd = new DelegateCommand(ExecuteSelectTermCmd));

        /// <summary>
        /// 选择终端执行
        /// </summary>
        private void ExecuteSelectTermCmd()
        {

        }

        /// <summary>
        /// MP3增益
        /// </summary>
        private DelegateCommand? mP3GainCmd;
        /// <summary>
        /// The MP3 gain command follows the same pattern: it is parameterless, created on first
        /// read and always executable.
        /// </summary>
        public DelegateCommand? MP3GainCmd =>
             mP3GainCmd ?? (mP3GainCmd = new DelegateCommand(ExecuteMP3GainCmd));

        /// <summary>
        /// MP3增益执行
        /// </summary>
        private void ExecuteMP3GainCmd()
        {

        }

        /// <summary>
        /// 确定
        /// </summary>
        private DelegateCommand? confirmCmd;
        /// <summary>
        /// Unlike the confirm command of the cluster dialog view model, this confirm command is
        /// non-generic and receives no reference to its view.
        /// </summary>
        public DelegateCommand? ConfirmCmd =>
             confirmCmd ?? (confirmCmd = new DelegateCommand(ExecuteConfirmCmd));

        /// <summary>
        /// 确定执行
        /// </summary>
        private void ExecuteConfirmCmd()
        {

        }

        /// <summary>
        /// 取消
        /// </summary>
        private DelegateCommand? cancelCmd;
        /// <summary>
        /// The cancel command is cached like the others and also takes no parameter.
        /// </summary>
        public DelegateCommand? CancelCmd =>
             cancelCmd ?? (cancelCmd = new DelegateCommand(ExecuteCancelCmd));

        /// <summary>
        /// 取消执行
        /// </summary>
        private void ExecuteCancelCmd()
        {

        }

        #endregion
    }
}
