/*
 * Drives a password reset dialog through four commands, each bound to a handler that reads the ID,
 * code and password properties the window edits. Server calls go through one ApiService instance
 * kept for the dialog's life. Each server reply and each input error is shown in a modal message
 * box before the handler returns. Requesting an e-mail clears any entered code, and checking the
 * code is optional. Only a successful reset or a cancel invokes CloseAction.
 */
using BraveTor.Commons;
using BraveTor.RestApi;
using BraveTor.Views.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// View model for resetting a forgotten password: the server e-mails a code to the account,
    /// the code can be checked, and the new password is sent with the id and the code, which the
    /// server checks again. The user is not logged in, so the e-mail and code calls go without a
    /// token. The window closes through
    /// CloseAction: true after a reset, false when cancelled.
    /// </summary>
    public class PasswordResetWindowViewModel : NotifyPropertyChanged
    {
        /// <summary>
        /// Each setter raises change notification under the property's own name, so code that
        /// assigns a value, as OnVerificationEmail does, also updates the bound field.
        /// </summary>
        private string _ID = "";
        public string ID
        {
            get { return _ID; }
            set
            {
                _ID = value;
                OnPropertyChanged("ID");
            }
        }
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
        private string _NEW_PASSWORD = "";
        public string NEW_PASSWORD
        {
            get { return _NEW_PASSWORD; }
            set
            {
                _NEW_PASSWORD = value;
                OnPropertyChanged("NEW_PASSWORD");
            }
        }
        private string _NEW_PASSWORD_CONFIRM = "";
        public string NEW_PASSWORD_CONFIRM
        {
            get { return _NEW_PASSWORD_CONFIRM; }
            set
            {
                _NEW_PASSWORD_CONFIRM = value;
                OnPropertyChanged("NEW_PASSWORD_CONFIRM");
            }
        }

        // Event for the ViewModel to request closing the Window and set DialogResult
        public System.Action<bool?> CloseAction { get; set; }

        // Command
        public ICommand VerificationEmailCommand { get; set; }
        /// <summary>
        /// The handlers do not call one another, so the user may press these commands in any order.
        /// </summary>
        public ICommand VerificationCodeCommand { get; set; }
        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        private PasswordResetWindow _passwordResetWindow;
        private ApiService apiService = new ApiService();

        public PasswordResetWindowViewModel(PasswordResetWindow passwordResetWindow)
        {
            _passwordResetWindow = passwordResetWindow;

            VerificationEmailCommand = new RelayCommand(OnVerificationEmail);
            VerificationCodeCommand = new RelayCommand(OnVerificationCode);
            OKCommand = new RelayCommand(OnOK);
            CancelCommand = new RelayCommand(OnCancel);
        }

        private async void OnVerificationEmail()
        {
            if (string.IsNullOrWhiteSpace(ID))
            {
                new MessageBoxWindow("에러", "아이디(이메일)를 입력해주세요.").ShowDialog();
                return;
            }

            // The code is cleared before the new request, so an old code is not left in the box
            // next to a freshly mailed one.
            verifyCode = "";
            var result = await apiService.VerifyEmailAsync(ID, "");
            if (result.success == false)
            {
                // A failed request shows the server's own message text as it arrives.
                new MessageBoxWindow("에러", result.message).ShowDialog();
            }
            else
            {
                new MessageBoxWindow("알림", "인증번호를 이메일로 전송하였습니다.").ShowDialog();
            }
        }

        private async void OnVerificationCode()
        {
            if (string.IsNullOrWhiteSpace(verifyCode))
            {
                new MessageBoxWindow("에러", "인증번호를 입력해주세요.").ShowDialog();
                return;
            }

            var result = await apiService.CheckVerifyCodeAsync(ID, "", verifyCode);
            // Both flags must be true: success false means the call failed and its message is
            // shown, while success true with result false means the code was wrong and the fixed
            // message is shown instead.
            if (result.success && result.result)
            {
                new MessageBoxWindow("알림", "인증되었습니다.").ShowDialog();
            }
            else
            {
                new MessageBoxWindow("에러", result.success ? "인증번호가 올바르지 않습니다." : result.message).ShowDialog();
            }
        }

        /// <summary>
        /// The checks run in order and stop at the first failure. For example, an empty new
        /// password with a confirmation of "x" reports only the missing password, not the mismatch.
        /// </summary>
        private async void OnOK()
        {
            // Unlike the check step, this only rejects null or empty, so a code made of spaces
            // passes and is sent.
            if (string.IsNullOrEmpty(verifyCode))
            {
                new MessageBoxWindow("에러", "인증번호를 입력해주세요.").ShowDialog();
                return;
            }
            else if (string.IsNullOrEmpty(NEW_PASSWORD))
            {
                new MessageBoxWindow("에러", "신규 비밀번호를 입력해주세요.").ShowDialog();
                return;
            }
            else if (NEW_PASSWORD != NEW_PASSWORD_CONFIRM)
            {
                new MessageBoxWindow("에러", "비밀번호와 비밀번호확인이 일치하지 않습니다.").ShowDialog();
                return;
            }
            else if (!UserEditWindowViewModel.IsValidPassword(NEW_PASSWORD))
            {
                new MessageBoxWindow("에러", "비밀번호는 10자 이상이며,", "영문, 숫자, 특수문자를 각각 1개 이상 포함해야 합니다.").ShowDialog();
                return;
            }

            var result = await apiService.resetPasswordAsync(ID, verifyCode, NEW_PASSWORD);
            // On failure the dialog stays open with its fields intact, so the user can correct
            // them and press OK again.
            if (result.success == false)
            {
                new MessageBoxWindow("에러", result.message).ShowDialog();
                return;
            }

            new MessageBoxWindow("알림", "비밀번호가 변경되었습니다.").ShowDialog();
            // CloseAction is null-checked, so with no listener attached the dialog stays open
            // after a successful reset.
            CloseAction?.Invoke(true);
        }

        private void OnCancel()
        {
            CloseAction?.Invoke(false);
        }
    }
}
