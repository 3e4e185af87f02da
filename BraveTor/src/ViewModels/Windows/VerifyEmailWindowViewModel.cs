/*
 * Runs an email verification dialog: loading the window asks the API to send a code, OK checks the
 * typed code, and Cancel closes with false. Failed checks are counted, and after five OK stops
 * calling the API until a successful Reset sets the count back to zero. The window closes only
 * through CloseAction, so the view must assign it for OK or Cancel to close anything.
 */
using BraveTor.Commons;
using BraveTor.Models;
using BraveTor.RestApi;
using BraveTor.Views.Windows;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    public class VerifyEmailWindowViewModel : NotifyPropertyChanged
    {
        private string _verifyCode = "";
        public string verifyCode
        {
            get { return _verifyCode; }
            set
            {
                _verifyCode = value;
                OnPropertyChanged("verifyCode");
            }
        }
        private string _ErrorMessage = "";
        public string ErrorMessage
        {
            get { return _ErrorMessage; }
            set
            {
                _ErrorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        // Event for the ViewModel to request closing the Window and set DialogResult
        public System.Action<bool?> CloseAction { get; set; }

        // Command
        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand ResetCommand { get; set; }

        private UserDataObject _userData = null;
        private ApiService apiService = new ApiService();
        /// <summary>
        /// Counts wrong codes and API errors alike; after five misses it is 5, and the sixth OK
        /// only shows the limit message.
        /// </summary>
        private int _count = 0;

        public VerifyEmailWindowViewModel(VerifyEmailWindow verifyEmailWindow, UserDataObject userData)
        {
            _userData = userData;
            ResetCommand = new RelayCommand(OnReset);
            OKCommand = new RelayCommand(OnOK);
            CancelCommand = new RelayCommand(OnCancel);

            verifyEmailWindow.Loaded += VerifyEmailWindow_Loaded;
        }

        private void VerifyEmailWindow_Loaded(object sender, RoutedEventArgs e)
        {
            OnReset();
        }

        /// <summary>
        /// The code and message are cleared before the request; if the request fails, the old count
        /// is kept, so a blocked user stays blocked until a request succeeds.
        /// </summary>
        private async void OnReset()
        {
            verifyCode = "";
            ErrorMessage = "";           
            var result = await apiService.VerifyEmailAsync(_userData.id, _userData.jwt_token);
            if (result.success == false)
            {
                ErrorMessage = result.message;
            }
            else
            {
                _count = 0;
            }

            
        }

        private async void OnOK()
        {
            if (_count >= 5)
            {
                ErrorMessage = "5회 이상 인증에 실패했습니다. 재인증이 필요합니다.";
            }
            else
            {
                var result = await apiService.CheckVerifyCodeAsync(_userData.id, _userData.jwt_token, verifyCode);
                if (result.success)
                {
                    if (result.result)
                    {
                        _count = 0;
                        // Success resets the count and closes with true.
                        CloseAction?.Invoke(true);
                    }
                    else
                    {
                        _count += 1;
                        // Only a wrong code clears the box; an API error leaves the typed code in
                        // place.
                        verifyCode = "";
                        ErrorMessage = "인증번호가 올바르지 않습니다.";
                    }
                }
                else
                {
                    _count += 1;
                    ErrorMessage = result.message;
                }
            }
        }

        private void OnCancel()
        {
            CloseAction?.Invoke(false);
        }
    }
}
