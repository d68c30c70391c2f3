/*
 * Bindable node of an area tree: each node holds its own values, a link up to its parent and a
 * collection of child nodes. Every property except Parent raises a change notification through
 * Prism's SetProperty, and only when the value differs.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace DrareVik.Client.Core.BindableObject;

public class AreaDataNode : BindableBase
{
    public AreaDataNode() { }
    /// <summary>
    /// Setting Parent raises no notification and does not add this node to the parent's Childens
    /// collection.
    /// </summary>
    public AreaDataNode(AreaDataNode parent) : this() => Parent = parent;
    public AreaDataNode(AreaDataNode parent, bool bChecked) : this(parent) { }
    public AreaDataNode Parent { get; set; }
    private int _id = 0;
    public int Id
    {
        get { return _id; }
        set { SetProperty(ref _id, value); }
    }

    private int _uperId = 0;
    public int UperId
    {
        get { return _uperId; }
        set { SetProperty(ref _uperId, value); }
    }

    private string _name;
    public string Name
    {
        get { return _name; }
        set { SetProperty(ref _name, value); }
    }

    private int _level = 0;
    public int Level
    {
        get { return _level; }
        set { SetProperty(ref _level, value); }
    }

    private string _note;
    public string Note
    {
        get { return _note; }
        set { SetProperty(ref _note, value); }
    }

    private ObservableCollection<AreaDataNode> _childens;
    /// <summary>
    /// Replacing the collection notifies bindings; adding or removing items is reported by the
    /// ObservableCollection itself.
    /// </summary>
    public ObservableCollection<AreaDataNode> Childens
    {
        get { return _childens; }
        set { SetProperty(ref _childens, value); }
    }
}
