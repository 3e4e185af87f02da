/*
 * Backs a modal dialog that collects a training name and a note, checks them, and reports the
 * outcome only through the window's DialogResult. Nothing is stored or sent here, and Name and
 * Note stay on this instance after the dialog closes.
 */
using Microsoft.Extensions.Configuration;
using BraveTor.Commons;
using BraveTor.DataBaseQueryBuilding;
using BraveTor.Models;
using BraveTor.Views.Pages;
using BraveTor.Views.Windows;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    internal class EvacuationTrainingResultWindowViewModel : NotifyPropertyChanged
    {
        private string _Name = "";
        private string _Note = "";
        private EvacuationTrainingResultWindow _evacuationTrainingResultWindow;

        public string Name
        {
            get => _Name;
            set
            {
                _Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public string Note
        {
            get => _Note;
            set
            {
                _Note = value;
                OnPropertyChanged(nameof(Note));
            }
        }

        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public EvacuationTrainingResultWindowViewModel(EvacuationTrainingResultWindow evacuationTrainingResultWindow)
        {
            _evacuationTrainingResultWindow = evacuationTrainingResultWindow;

            SaveCommand = new RelayCommand(() => CmdSaveDevice());
            CancelCommand = new RelayCommand(() => Cancel());
        }

        /// <summary>
        /// Checks run in this order: blank name, name over 200 bytes, note over 400 bytes. The
        /// first failure shows a message and keeps the dialog open.
        /// </summary>
        private async void CmdSaveDevice()
        {
            if (string.IsNullOrWhiteSpace(Name))
            {
                var _alarmWindow = new MessageBoxWindow("에러", "훈련 이름을 입력해주세요.", "");
                _alarmWindow.ShowDialog();
                return;
            }

            // Counts bytes in Encoding.Default rather than characters, so multi-byte text reaches
            // the limit sooner. Exactly 200 bytes passes, since only a larger count is rejected.
            if (Encoding.Default.GetBytes(Name).Count() > 200)
            {
                var _alarmWindow = new MessageBoxWindow("에러", "훈련 이름이 입력 가능한 텍스트 길이를 초과했습니다.", "200byte 미만으로 입력이 가능합니다.");
                _alarmWindow.ShowDialog();
                return;
            }

            if (Encoding.Default.GetBytes(Note).Count() > 400)
            {
                var _alarmWindow = new MessageBoxWindow("에러", "메모가 입력 가능한 텍스트 길이를 초과했습니다.", "400byte 미만으로 입력이 가능합니다.");
                _alarmWindow.ShowDialog();
                return;
            }


            // True tells the code that opened the window with ShowDialog that the input was
            // accepted.
            _evacuationTrainingResultWindow.DialogResult = true;
            _evacuationTrainingResultWindow?.Close();
        }

        private void Cancel()
        {
            // False marks the dialog as cancelled, so ShowDialog returns false.
            _evacuationTrainingResultWindow.DialogResult = false;
            _evacuationTrainingResultWindow?.Close();
        }
    }
}
