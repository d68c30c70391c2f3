/*
 * Declares a themed loading indicator control whose only setting is a fill colour, a Color
 * dependency property that defaults to DarkBlue. The static constructor points the default style
 * key at this type, so its look comes from a style keyed to Loading in the theme resources.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DrareVik.Client.Core.Controls
{

    public class Loading : Control
    {
        #region 填充色

        public static readonly DependencyProperty FillColorProperty =
                     DependencyProperty.Register("FillColor", typeof(Color), typeof(Loading),
                     new UIPropertyMetadata(Colors.DarkBlue, new PropertyChangedCallback(OnFillColorChanged)));

        private static void OnFillColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// 填充色
        /// </summary>
        [Description("背景色"), Category("个性配置"), DefaultValue("#FFD85421")]
        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }

        static Loading()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Loading), new FrameworkPropertyMetadata(typeof(Loading)));
        }
        #endregion
    }
}
