/*
 * Base for view models: SetProperty stores a new value and raises PropertyChanged with the calling
 * property's name, which CallerMemberName fills in.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GameTelemetering.GameLogic.irsdk.MVVM
{
    /// <summary>
    /// 属性值改变时发出 PropertyChanged
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 新值与旧值相等时不赋值、不通知，返回 false
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Uses T's default equality, so for a reference type without an overridden Equals only
            // a different reference counts as a change.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
