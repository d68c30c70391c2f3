/*
 * Code-behind for a media play page. It takes its view model from ServiceLocator and runs that
 * view model's LoadedCommand with itself once loaded. It opens modal FilePlayNew windows to create
 * a play list or edit a given MediaPlayList, and asks for confirmations through ConfirmDialog.
 * Dragging the progress slider fires callbacks that other code adds through OnProgressDragStart
 * and OnProgressDragEnd, and raises IsManualProgress while the drag lasts.
 */
using System;
using System.Collections.Generic;
using DrareVik.Client.Core.BindableObject;
using DrareVik.Client.Core.BaseControl;
using DrareVik.Client.Database.Entity;
using DrareVik.Client.Controls.Views;
using DrareVik.Client.Core.Utils;
using DrareVik.Client.Module.RealTime.ViewModels;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DrareVik.Client.Module.RealTime.Views;

public partial class MediaPlayPage : UserControl
{
    private Action onProgressDragStart;
    private Action onProgressDragEnd;

    public List<PlayModeItem> PlayModeData;
    public bool isManualProgress = false;
    public MediaPlayPage()
    {
        InitializeComponent();
        DataContext = ServiceLocator.GetService<MediaPlayPageViewModel>();
        // The view model takes this page's MenuList panel when the page loads.
        Loaded += (s, e) => (DataContext as MediaPlayPageViewModel)?.LoadedCommand.Execute(this);
    }

    public void AutoWidth(GridView gv)
    {
        for (int i = 0; i < gv.Columns.Count; i++)
        {
            // Assigning the current width first makes the following NaN a real change, so each
            // column re-measures to fit its content.
            gv.Columns[i].Width = gv.Columns[i].ActualWidth;
            gv.Columns[i].Width = double.NaN;
        }
    }



    public void SetSelectIndex(int index)
    {

    }

    public bool Playing { get; private set; }


    public bool Confirm(string message)
    {

        // Any result other than true counts as a refusal.
        return ConfirmDialog.Confirm(message) == true;
    }

    public double CurrentTime()
    {
        return 0;

    }

    public void EnableProgressSlider()
    {

    }

    public void DisableProgressSlider()
    {

    }

    public bool CreatedPlayList()
    {

        var createWindow = new FilePlayNew();

        createWindow.Owner = Window.GetWindow(this);

        // True opens the window in create mode; Edited passes false along with the list to edit.
        createWindow.IsCreate = true;


        // True only when the window closes with a true DialogResult.
        return createWindow.ShowDialog() == true;
    }

    public bool Edited(MediaPlayList filePlay)
    {
        // A null list opens no window.
        if (filePlay == null)
            return false;

        FilePlayNew createWindow = new FilePlayNew();
        createWindow.Owner = Window.GetWindow(this);
        createWindow.FilePlayTask = filePlay;
        createWindow.IsCreate = false;

        if (createWindow.ShowDialog() != true)
            return false;

        return true;
    }

    private void Progress_DragStarted(object sender, DragStartedEventArgs e)
    {
        onProgressDragStart?.Invoke();
        // The flag is set after the callbacks run, so a start callback still reads
        // IsManualProgress as false and an end callback still reads it as true.
        isManualProgress = true;
    }

    private void Progress_DragCompleted(object sender, DragCompletedEventArgs e)
    {
        onProgressDragEnd?.Invoke();
        isManualProgress = false;

    }
    public bool IsManualProgress
    {
        get => isManualProgress;
    }
    public Action OnProgressDragStart
    {
        get
        {
            return onProgressDragStart;
        }
        set
        {
            // Assignment adds the handler to those already held instead of replacing them.
            onProgressDragStart += value;
        }
    }
    public Action OnProgressDragEnd
    {
        get
        {
            return onProgressDragEnd;
        }
        set
        {
            onProgressDragEnd += value;
        }
    }
}
