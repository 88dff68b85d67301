using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Common.ViewModels
{
    /// <summary>
    /// Base of the app's view models: change notification, and the error of the last operation.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        private string _errorMessage;
        private string _errorCode;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Text of the last error; callers clear it before an operation and check it afterwards.
        /// </summary>
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        /// <summary>
        /// Code of the last error, beside <see cref="ErrorMessage"/>.
        /// </summary>
        public string ErrorCode
        {
            get => _errorCode;
            set => SetProperty(ref _errorCode, value);
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for <paramref name="propertyName"/>.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Sets the field and raises <see cref="PropertyChanged"/> when the value changed; returns whether it did.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
