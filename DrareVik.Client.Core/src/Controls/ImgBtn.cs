using System.Windows.Controls;

namespace DrareVik.Client.Core.Controls
{
    /// <summary>The pages' image buttons (play, add, ...): a button whose content is the image or text set on it.</summary>
    public class ImgBtn : Button
    {
    }
}
