using BraveTor.Commons;
using BraveTor.Connections;
using BraveTor.Views.Windows;
using System;
using System.Text;
using System.Windows.Input;

namespace BraveTor.ViewModels.Windows
{
    /// <summary>
    /// Dialog model for sending a text message to tags. The target is an AreaLevel scope and its
    /// id (site, building, floor, area, gateway mac, or 99 for the administrator's whole scope), or
    /// level 5 with one tag's mac. The server resolves the scope to tags and gateways and writes
    /// the message log.
    /// </summary>
    internal class TagMessageSendWindowViewModel : NotifyPropertyChanged
    {
        private string _MESSAGE = "";
        public string MESSAGE
        {
            get => _MESSAGE;
            set
            {
                if (_MESSAGE != value)
                {
                    _MESSAGE = value;
                    OnPropertyChanged(nameof(MESSAGE));
                }
            }
        }

        /// <summary>
        /// Seconds the tag shows the message; sent as one byte, so 1-255.
        /// </summary>
        private int _TIME = 10;
        public int TIME
        {
            get => _TIME;
            set
            {
                if (_TIME != value)
                {
                    _TIME = value;
                    OnPropertyChanged(nameof(TIME));
                }
            }
        }

        public ICommand SendCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        private TagMessageSendWindow _tagMessageSendWindow;
        private AsynchronousClient _tcpAsyncClient;
        private int _level;
        private int _id;

        public TagMessageSendWindowViewModel(TagMessageSendWindow tagMessageSendWindow, AsynchronousClient tcpAsyncClient, int level, int id)
        {
            _tagMessageSendWindow = tagMessageSendWindow;
            _tcpAsyncClient = tcpAsyncClient;
            _level = level;
            _id = id;

            SendCommand = new RelayCommand(CmdSendMessage);
            CancelCommand = new RelayCommand(Cancel);
        }

        private void CmdSendMessage()
        {
            if (string.IsNullOrWhiteSpace(MESSAGE))
            {
                new MessageBoxWindow("실패", "메시지를 입력하세요.").ShowDialog();
                return;
            }

            byte[] text = Encoding.UTF8.GetBytes(MESSAGE.Trim());
            // The length byte counts everything after it: id(4), level, time, text and the check
            // byte, so the text may take at most 255 - 7 bytes.
            if (text.Length > 255 - 7)
            {
                new MessageBoxWindow("실패", "메시지가 너무 깁니다.").ShowDialog();
                return;
            }

            if (TIME < 1 || TIME > 255)
            {
                new MessageBoxWindow("실패", "표시 시간은 1~255초로 입력하세요.").ShowDialog();
                return;
            }

            if (new MessageBoxYesNoWindow("", "메시지를 전송하시겠습니까?").ShowDialog() != true)
            {
                return;
            }

            if (_tcpAsyncClient.client?.Connected != true)
            {
                new MessageBoxWindow("전송 실패", "서버에 연결 할 수 없습니다.").ShowDialog();
                return;
            }

            // Frame: A7 CA A3 len | id big-endian (4) | level | time | UTF-8 text | check byte.
            byte[] msg = new byte[4 + 4 + 1 + 1 + text.Length + 1];
            msg[0] = 0xA7;
            msg[1] = 0xCA;
            msg[2] = 0xA3;
            msg[3] = (byte)(msg.Length - 4);
            msg[4] = (byte)((_id >> 24) & 0xFF);
            msg[5] = (byte)((_id >> 16) & 0xFF);
            msg[6] = (byte)((_id >> 8) & 0xFF);
            msg[7] = (byte)((_id >> 0) & 0xFF);
            msg[8] = (byte)_level;
            msg[9] = (byte)TIME;
            Array.Copy(text, 0, msg, 10, text.Length);
            // The check byte covers every byte before it, so it is written last.
            msg[msg.Length - 1] = _tcpAsyncClient.CalcFCS(msg, msg.Length - 1);
            _tcpAsyncClient.SendFromClient(msg, msg.Length);

            Cancel();
        }

        private void Cancel()
        {
            if (_tagMessageSendWindow != null)
                _tagMessageSendWindow.Close();
        }
    }
}
