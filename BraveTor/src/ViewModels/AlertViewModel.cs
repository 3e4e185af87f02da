/*
 * Wraps one alert's title, message and severity for display, together with the alarm record it
 * came from. Clicking the alert runs a command that takes the signed-in user's number from the
 * main window's view model, stamps it on the record as both user_id and confirm_id, and passes the
 * record's id, both numbers and an empty string to SetAlarmData.
 */
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.ViewModels.Windows;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels
{
    // AlertViewModel: 알림 메시지의 뷰모델 클래스
    public class AlertViewModel
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Severity { get; set; }

        /// <summary>
        /// Private alarm record, separate from any WPF DataContext; when it is null, clicking the
        /// alert does nothing.
        /// </summary>
        private AlarmDataObject DataContext { get; set; }

        private UpdateQuery_Postgre updateQuery_Postgre = new UpdateQuery_Postgre();
        // Alerts_Click_Command에 대한 RelayCommand 프로퍼티 추가
        public ICommand Alerts_Click_Command { get; }

        // 생성자: 제목, 메시지, 심각도를 이용하여 알림 모델 초기화
        public AlertViewModel(string title, string message, string severity, AlarmDataObject dataContext)
        {
            Title = title;
            Message = message;
            Severity = severity;
            DataContext = dataContext;

            // RelayCommand 초기화
            Alerts_Click_Command = new RelayCommand(Alerts_Click, null);
        }

        // Alerts_Click 메서드 정의 (RelayCommand에서 실행할 작업)
        private async void Alerts_Click()
        {
            if(DataContext != null)
            {
                // The update is skipped when the main window's DataContext is not a
                // MainWindowViewModel.
                if(Application.Current.MainWindow.DataContext is MainWindowViewModel mainWindow)
                {
                    // Both fields get the same user number, and they change in memory before the
                    // awaited update, even if that update fails.
                    DataContext.user_id = mainWindow.user.no;
                    DataContext.confirm_id = mainWindow.user.no;

                    await updateQuery_Postgre.SetAlarmData(DataContext.id, DataContext.user_id, DataContext.confirm_id, "");
                }
            }
        }
    }
}
