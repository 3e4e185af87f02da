/*
 * Resolves the local sound and image folders from the shared settings dictionary, ensures each
 * exists with its default file, and lets the user move either folder. The settings store a folder
 * as a list whose first element is the drive letter without its colon, and the constructor
 * rebuilds a Windows path from that list. When a key is missing, it writes a default list back
 * into the same in-memory dictionary. The constructor also places a preloaded alert player on the
 * main view model. Load_Click copies existing files into a newly chosen folder, then updates the
 * property, the settings dictionary and the saved application setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

using BraveTor.Commons;
using BraveTor.Views.Pages.Settings;
using BraveTor.ViewModels.Windows;

namespace BraveTor.ViewModels.Pages.Settings
{
    public class SettingPageViewModel_Local : NotifyPropertyChanged
	{
		MainWindowViewModel? mainWindowViewModel;
		private SettingPage_Local? settingPage_Local;

		private string _SOUND_PATH = "";
		public string SOUND_PATH { 
            get => _SOUND_PATH;
            set { 
                if (_SOUND_PATH != value)
                {
                    _SOUND_PATH = value;
                    OnPropertyChanged("SOUND_PATH");
                }
			}  
		}

		private string _IMAGE_PATH = "";
		public string IMAGE_PATH { 
            get => _IMAGE_PATH;
            set {  
                if (_IMAGE_PATH != value)
                {
                    _IMAGE_PATH = value; 
                    OnPropertyChanged("IMAGE_PATH");
                }
            } 
        }

		// 페이지 이동 커맨드
		public ICommand NavigationPageCommand { get; set; }
		public ICommand Load_Click_Command { get; }

		public SettingPageViewModel_Local(MainWindowViewModel _mainWindowViewModel, SettingPage_Local _settingPage_Local)
		{
			// 사운드 경로 확인
			if (_mainWindowViewModel.setting_json.ContainsKey("Local"))
			{
				// The casts expect nested objects as Dictionary<string, object> and arrays as
				// List<object>; any other shape throws InvalidCastException. Without a "Local" key
				// both paths stay empty and the fallbacks below apply.
				var _localObj = (Dictionary<string, object>)_mainWindowViewModel.setting_json["Local"];

				if (_localObj.ContainsKey("SoundDir"))
				{
					var _List_Sound_dir = (List<object>)_localObj["SoundDir"];
					StringBuilder sb_soundPath = new StringBuilder();

					if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
					{
						int count = _List_Sound_dir.Count;

						// Rebuilds the path as follows. The first element gets ":\" appended,
						// middle elements get "\", and the last gets nothing, so
						// ["D","apps","Sound"] becomes D:\apps\Sound. A blank first element drops
						// the drive prefix, a one-element list yields just "D:\", and an empty
						// list yields "".
						for (int i = 0; i < count; i++)
						{
							if (i == 0)
							{
								string temp = Convert.ToString(_List_Sound_dir[i]).Trim();

								if (!(temp == null || temp.Equals("")))
								{
									sb_soundPath.Append(temp).Append(":\\");
								}
							}
							else if (i == count - 1)
							{
								sb_soundPath.Append(_List_Sound_dir[i]);
							}
							else
							{
								sb_soundPath.Append(_List_Sound_dir[i]).Append('\\');
							}
						}
					}
					// Off Windows the builder stays empty, so SOUND_PATH is "" and the exception
					// fallback below takes over.
					SOUND_PATH = sb_soundPath.ToString();
				}
				else
				{
					if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
					{
						SOUND_PATH = MainWindowViewModel._baseDirectory + "Sound";
						// Stores the default in the same split form: C:\app\Sound becomes
						// ["C","app","Sound"]. The dictionary is changed in memory only and
						// nothing is saved here.
						string[] parts = SOUND_PATH.Split('\\');
						parts[0] = parts[0].Replace(":", "");
						_localObj.Add("SoundDir", parts.Cast<object>().ToList());
					}
				}

				if (_localObj.ContainsKey("ImageDir"))
				{
					var _List_Image_dir = (List<object>)_localObj["ImageDir"];
					StringBuilder sb_imagePath = new StringBuilder();

					if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
					{
						int count = _List_Image_dir.Count;
						for (int i = 0; i < count; i++)
						{
							if (i == 0)
							{
								string temp = Convert.ToString(_List_Image_dir[i]).Trim();
								if (!(temp == null || temp.Equals("")))
								{
									sb_imagePath.Append(temp).Append(":\\");
								}
							}
							else if (i == count - 1)
							{
								sb_imagePath.Append(_List_Image_dir[i]);
							}
							else
							{
								sb_imagePath.Append(_List_Image_dir[i]).Append('\\');
							}
						}
					}
					IMAGE_PATH = sb_imagePath.ToString();
				}
				else
				{
					if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
					{
						IMAGE_PATH = MainWindowViewModel._baseDirectory + "Image";
						string[] parts = IMAGE_PATH.Split('\\');
						parts[0] = parts[0].Replace(":", "");
						_localObj.Add("ImageDir", parts.Cast<object>().ToList());
					}
				}
			}

			// -------- Sound 폴더/알림 파일 보장 --------
			try
			{
				// An empty or invalid path makes these calls throw, which sends control to the
				// fallback below.
				if (!Directory.Exists(SOUND_PATH))
					Directory.CreateDirectory(SOUND_PATH);

				string alertPath = Path.Combine(SOUND_PATH, "Alert.wav");
				// Copying only when the file is missing also keeps the default file from being
				// copied onto itself when SOUND_PATH is already the base Sound folder.
				if (!File.Exists(alertPath))
				{
					File.Copy(Path.Combine(MainWindowViewModel._baseDirectory, "Sound", "Alert.wav"), alertPath, true);
				}
			}
			catch (Exception)
			{
				// SOUND_PATH가 비정상(예: 존재하지 않는 드라이브)인 경우 폴더로 폴백
				SOUND_PATH = MainWindowViewModel._baseDirectory + "Sound";

				// Exceptions raised inside this fallback are not caught and leave the constructor.
				if (!Directory.Exists(SOUND_PATH))
					Directory.CreateDirectory(SOUND_PATH);

				string alertPath = Path.Combine(SOUND_PATH, "Alert.wav");
				if (!File.Exists(alertPath))
				{
					File.Copy(Path.Combine(MainWindowViewModel._baseDirectory, "Sound", "Alert.wav"), alertPath, true);
				}
			}

			// The player reads Alert.wav from whichever folder was resolved above, and it is
			// stored on the main view model rather than here.
			_mainWindowViewModel.soundPlayer = new SoundPlayer(Path.Combine(SOUND_PATH, "Alert.wav"));

			// 오디오 파일을 미리 로드하면 시간차를 줄일 수 있습니다.
			_mainWindowViewModel.soundPlayer.LoadAsync();

			// Unlike the sound path, an empty image path is replaced before the try. A failure
			// below is only logged, so startup continues.
			if (string.IsNullOrWhiteSpace(IMAGE_PATH))
			{
				IMAGE_PATH = MainWindowViewModel._baseDirectory + "Image";
			}

			// -------- Image 폴더/기본 이미지 보장 --------
			try
			{
				if (!Directory.Exists(IMAGE_PATH))
					Directory.CreateDirectory(IMAGE_PATH);

				string transparentPath = Path.Combine(IMAGE_PATH, "Transparent.png");
				if (!File.Exists(transparentPath))
				{
					File.Copy(Path.Combine(MainWindowViewModel._baseDirectory, "Image", "Transparent.png"), transparentPath, true);
				}
			}
			catch (Exception ex)
			{
				// 이미지 폴더/파일 생성 실패는 앱 시작을 막지 않고 경고만 남김
				UpdateLogger.AppError($"이미지 초기화 실패(무시하고 계속): {ex.Message}");
			}

			settingPage_Local = _settingPage_Local;
			this.mainWindowViewModel = _mainWindowViewModel;

			// 페이지 이동 커맨드 생성
			NavigationPageCommand = new RelayCommand<object>(CmdNavigateCommand);

			Load_Click_Command = new RelayCommand<string>(param =>
			{
				Load_Click(param);
			});
		}

        private void Load_Click(string param)
		{
			// The command parameter is "1" for sound or "2" for image. Any other number does
			// nothing, and a non-numeric string throws FormatException.
			int select = Convert.ToInt32(param);

			if(select == 1)
			{
				// Sound
				var dialog = new System.Windows.Forms.FolderBrowserDialog
				{
					Description = "사운드 폴더를 선택하세요.",
					ShowNewFolderButton = true,
					SelectedPath = SOUND_PATH   // 현재 경로를 초기값으로 설정할 수도 있음
				};

				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					string newPath = dialog.SelectedPath;

					if (!string.IsNullOrEmpty(newPath))
					{
						// 1) 기존 폴더에서 wav 파일 복사
						if (Directory.Exists(SOUND_PATH))
						{
							// Only top-level .wav files are copied, and a name already present in
							// the new folder is kept. Picking the current folder again therefore
							// copies nothing.
							string[] wavFiles = Directory.GetFiles(
								SOUND_PATH,
								"*.wav",
								SearchOption.TopDirectoryOnly
							);

							foreach (string file in wavFiles)
							{
								string fileName = Path.GetFileName(file);
								string destFile = Path.Combine(newPath, fileName);

								// 이미 새로운 경로에 파일이 있다면 건너뜀
								if (!File.Exists(destFile))
									File.Copy(file, destFile);
							}
						}
						
						// 2) 새로운 경로로 바꾸고
						SOUND_PATH = newPath;

						// 리눅스/유닉스가 아닌 윈도우 계열이라면 다음 처리를 수행
						if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
						{
							// 예: "D:\\apps\\oblalix aicc 1.0\\client\\_win_x64\\sound2"
							string[] parts = SOUND_PATH.Split('\\');

							// 첫 번째 원소에서 ':' 제거 → "D" 형태
							parts[0] = parts[0].Replace(":", "");

							// Persisting happens only on Windows; elsewhere the new path lives in
							// memory only.
							mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local", "SoundDir" }, parts.Cast<object>().ToList());

							// The whole settings dictionary is serialized and saved, not just the
							// changed key.
							Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(mainWindowViewModel.setting_json);
							Properties.Settings.Default.Save();
						}
					}
				}
			}
			else if(select == 2)
			{
				// Image
				var dialog = new System.Windows.Forms.FolderBrowserDialog
				{
					Description = "폴더를 선택하세요.",
					ShowNewFolderButton = true,
					SelectedPath = IMAGE_PATH   // 현재 경로를 초기값으로
				};

				if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					string newPath = dialog.SelectedPath;

					if (!string.IsNullOrEmpty(newPath))
					{
						// 1) 기존 폴더 -> 새 폴더로 이미지 파일 복사

						// (A) 기존 폴더가 존재하면 .jpg, .png 등 원하는 확장자만 골라 복사
						if (Directory.Exists(IMAGE_PATH))
						{
							// 예: .jpg, .jpeg, .png, .bmp 등만 복사
							// 원하는 확장자 목록에 맞춰 필터링
							string[] imageFiles = Directory
								.GetFiles(IMAGE_PATH, "*.*", SearchOption.TopDirectoryOnly)
								.Where(file =>
									   file.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase)
									|| file.EndsWith(".jpeg", StringComparison.OrdinalIgnoreCase)
									|| file.EndsWith(".png", StringComparison.OrdinalIgnoreCase)
									|| file.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase)
									|| file.EndsWith(".gif", StringComparison.OrdinalIgnoreCase)
								 )
								.ToArray();

							// The extension filter runs case-insensitively over a *.* listing, so
							// only those five image types are copied, again skipping names that
							// already exist.
							foreach (string file in imageFiles)
							{
								string fileName = Path.GetFileName(file);
								string destFile = Path.Combine(newPath, fileName);

								// 이미 새 경로에 같은 이름 파일이 있으면 건너뜀
								if (!File.Exists(destFile))
									File.Copy(file, destFile);
							}
						}

						// 2) 프로퍼티 IMAGE_PATH 갱신
						IMAGE_PATH = newPath;

						if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
						{
							// 예: "D:\\apps\\oblalix aicc 1.0\\client\\_win_x64\\images2"
							string[] parts = IMAGE_PATH.Split('\\');

							// 첫 번째 원소 "D:" -> ':' 제거
							parts[0] = parts[0].Replace(":", "");

							// Same split form as SoundDir: E:\pics becomes ["E","pics"].
							mainWindowViewModel.setting_json.SetNestedValue(new string[] { "Local", "ImageDir" }, parts.Cast<object>().ToList());

							Properties.Settings.Default.str_conn_setting = JsonParser.Stringify(mainWindowViewModel.setting_json);
							Properties.Settings.Default.Save();
						}
					}
				}
			}
		}


        /// <summary>
        /// 페이지 이동
        /// </summary>
        /// <param name="para"></param>
        private void CmdNavigateCommand(object para)
		{
			// 뒤로가기 버튼 눌렀을 때
			if (Convert.ToInt32(para) == (int)Enums.NavigationFlag.Back)
			{
				// Only the Back flag is handled, and it returns to the settings page; other values
				// are ignored.
				mainWindowViewModel.FramePage = mainWindowViewModel.settingsPage;
			}
		}
	}
}
