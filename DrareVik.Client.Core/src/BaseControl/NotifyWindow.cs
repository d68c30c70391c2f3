/*
 * Base window that raises PropertyChanged for its own properties, so a window can bind to itself.
 * Derived setters call SetProperty, which compares, stores and then notifies through
 * RaisePropertyChanged and the overridable OnPropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace DrareVik.Client.Core.BaseControl
{
    public class NotifyWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// 值变化事件
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// 判断值是否改变，如果改变，设置新值，代替：this.storage=storage，发送PropertyChanged事件
        /// </summary>
        /// <typeparam name="T">值的类型</typeparam>
        /// <param name="storage">字段引用</param>
        /// <param name="value">值</param>
        /// <param name="propertyName">字段属性名称</param>
        /// <returns>true:发生改变，false:没有改变</returns>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses the default equality for T, so setting an equal value, such as the same string
            // twice, returns false and raises no event.
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            // propertyName comes from CallerMemberName, so when this is called from a property
            // setter it holds that property's name.
            this.RaisePropertyChanged(propertyName);
            return true;
        }
        
        /// <summary>
        /// 判断值是否改变，如果改变，设置新值，代替：this.storage=storage，调用changed委托，发送PropertyChanged事件
        /// </summary>
        /// <typeparam name="T">值的类型</typeparam>
        /// <param name="storage">字段引用</param>
        /// <param name="value">值</param>
        /// <param name="onChanged">改变前的委托</param>
        /// <param name="propertyName">字段属性名称</param>
        /// <returns>true:发生改变，false:没有改变</returns>
        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            // onChanged runs after the new value is stored and before the event is raised, so it
            // already sees the new value; a null delegate is skipped.
            onChanged?.Invoke();
            this.RaisePropertyChanged(propertyName);
            return true;
        }
        
        /// <summary>
        /// 发送值修改通知
        /// </summary>
        /// <param name="propertyName">修改的属性名称</param>
        protected void RaisePropertyChanged(
            [CallerMemberName] string propertyName = null)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// 通知属性值改变
        /// </summary>
        /// <param name="args">参数</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            // Subclasses can override this to react to every change; the event is raised on the
            // calling thread with this window as sender.
            this.PropertyChanged?.Invoke(this, args);
        }
    }
}
