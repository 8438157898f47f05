/*
 * Lets the user pick a .lic file and install it either into the current user's license folder with
 * a direct copy or into the all-users folder through an elevated cmd copy. The view binds FilePath
 * and IsForCurrentUser, SelectLicenseCommand fills FilePath from a file dialog, and OkCommand runs
 * the install. The owning window supplies Close, which OnOk calls with true only after the install
 * step raised no exception.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

using Microsoft.Win32;

using log4net;

using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.EvtaNix.Model;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    class LicenseViewModel : DependencyObject
    {
        private ILog _log;
        private CommonModel _model;

        /// <summary>
        /// Starts empty, so OkCommand's can-execute check reports false until a file is chosen.
        /// </summary>
        public static readonly DependencyProperty FilePathProperty =
            DependencyProperty.Register("FilePath", typeof(string), typeof(LicenseViewModel), new PropertyMetadata(String.Empty));

        public static readonly DependencyProperty IsForCurrentUserProperty =
            DependencyProperty.Register("IsForCurrentUser", typeof(bool), typeof(LicenseViewModel), new PropertyMetadata(true));

        /// <summary>
        /// Defaults to null; the window sets it, and OnOk invokes it through a null check.
        /// </summary>
        public static readonly DependencyProperty CloseProperty =
            DependencyProperty.Register("Close", typeof(Action<bool>), typeof(LicenseViewModel), new PropertyMetadata(null));

        public string FilePath
        {
            get
            {
                return (string)GetValue(FilePathProperty);
            }
            set
            {
                SetValue(FilePathProperty, value);
            }
        }

        public bool IsForCurrentUser
        {
            get
            {
                return (bool)GetValue(IsForCurrentUserProperty);
            }
            set
            {
                SetValue(IsForCurrentUserProperty, value);
            }
        }

        public Action<bool> Close
        {
            get
            {
                return (Action<bool>)GetValue(CloseProperty);
            }
            set
            {
                SetValue(CloseProperty, value);
            }
        }

        public DelegateCommand SelectLicenseCommand { get; set; }

        public DelegateCommand OkCommand { get; set; }

        public LicenseViewModel(CommonModel model)
        {
            _log = LogManager.GetLogger(GetType());
            _model = model;
            SelectLicenseCommand = new DelegateCommand(OnSelectLicense);
            // OK is enabled only while FilePath is non-empty.
            OkCommand = new DelegateCommand(OnOk, () => !String.IsNullOrEmpty(FilePath));
        }

        private void OnSelectLicense()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "License Files (*.lic)|*.lic"
            };

            // ShowDialog returns bool?, so comparing with true treats both cancel (false) and null
            // as no selection, and FilePath then keeps its previous value.
            if (openFileDialog.ShowDialog() == true)
            {
                FilePath = openFileDialog.FileName;
            }
        }

        private void OnOk()
        {
            // The same text goes into the start and error log entries, so both record which file
            // and which install type were involved.
            var message = $"\nФайл лицензии: \"{FilePath}\"" +
                          $"\nТип установки: {(IsForCurrentUser ? "Для текущего пользователя" : "Для всех пользователей")}";

            try
            {
                _log.Info($"Установка лицензии:{message}");
                // Only the file name is kept, so the license lands in the target folder under its
                // original name.
                var filename = Path.GetFileName(FilePath);
                if (IsForCurrentUser)
                {
                    // Overwrite is true, so a license file of the same name in the current user's
                    // folder is replaced.
                    File.Copy(FilePath, Path.Combine(CommonModel.LocalPaths.Instance.CurrentUserLicenses, filename), true);
                }
                else
                {
                    var target = Path.Combine(CommonModel.LocalPaths.Instance.AllUsersLicenses, filename);
                    // Both paths are placed inside double quotes on the cmd command line, where a
                    // quote would end the argument and % starts variable expansion, so a path with
                    // either character is rejected through the catch below.
                    char[] unsafeChars = { '"', '%' };
                    if (FilePath.IndexOfAny(unsafeChars) >= 0 || target.IndexOfAny(unsafeChars) >= 0)
                    {
                        throw new ArgumentException("Путь к файлу лицензии содержит недопустимые символы");
                    }

                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = "cmd.exe";
                        process.StartInfo.Arguments = $"/C copy \"{FilePath}\" \"{target}\"";
                        process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        // The runas verb requests elevation for the copy; if the prompt is
                        // refused, Start throws and the error is reported below.
                        process.StartInfo.Verb = "runas";
                        process.Start();
                    }
                }
                DraleRa.EvtaNix.Util.Utils.ShowInfoMessage("Лицензия установлена!", "Информация");
                _log.Info("Лицензия установлена");
            }
            catch (Exception exp)
            {
                _log.Error($"Ошибка при установке лицензии:{message}", exp);
                DraleRa.EvtaNix.Util.Utils.ShowErrorMessage(exp.Message, "Ошибка при установке лицензии");
                // Returning here skips Close, so the window stays open after a failed install.
                return;
            }

            try
            {
                // A failure of the closing callback is only logged, since the license has already
                // been installed by then.
                Close?.Invoke(true);
            }
            catch (Exception e)
            {
                _log.Error("Ошибка при закрытии окна настроек", e);
            }
        }
    }
}
