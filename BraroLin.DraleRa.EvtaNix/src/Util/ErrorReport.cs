/*
 * Builds a diagnostic zip on demand: CreateReport writes system details and a list of which files
 * were found into ReportInfo.txt. It packs the log, the settings file and the last-used
 * nomenclature and marking-code files, saves the archive to the temp folder, then moves it to
 * where the user picks in a save dialog. The two Last* properties are shared static state that
 * other code sets before a report is requested; unset or stale paths are reported as missing. Any
 * failure is logged, shown to the user and gives a false result.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using Ionic.Zip;
using log4net;
using Microsoft.Win32;
using static BraroLin.DraleRa.EvtaNix.Model.CommonModel;

namespace BraroLin.DraleRa.EvtaNix.Util
{
    internal static class ErrorReport
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ErrorReport));

        /// <summary>
        /// Path of the last user nomenclature file; null or a path that no longer exists makes the
        /// report note its absence instead of packing it.
        /// </summary>
        public static string LastNomenclaturesFile { get; set; }

        public static string LastMarkingCodesFile { get; set; }

        /// <summary>
        /// Создает отчет о работе приложения
        /// </summary>
        /// <returns></returns>
        internal static bool CreateReport()
        {
            try
            {
                _log.Info("Создание отчета о работе приложения");

                // информация о системе
                var infoSb = new StringBuilder();
                infoSb.AppendLine(string.Format("Отчёт о работе CSM версии {0}", VersionConsts.CommonVersion));
                infoSb.AppendLine();
                infoSb.AppendLine("ИНФОРМАЦИЯ О СИСТЕМЕ========================================");
                infoSb.AppendLine("Операционная система: " + Environment.OSVersion.VersionString + " (" +
                                  Environment.OSVersion.ServicePack + ")");
                // IntPtr is 8 bytes only in a 64-bit process, so this reports the bitness of the
                // running process, not of the operating system.
                infoSb.AppendLine("Процесс 64-битный: " + (IntPtr.Size == 8 ? "да" : "нет"));
                infoSb.AppendLine("Имя узла: " + Environment.MachineName);
                infoSb.AppendLine("Имя пользователя: " + Environment.UserName);
                infoSb.AppendLine(string.Format("CLR Runtime: {0}", Environment.Version));
                infoSb.AppendLine("Текущий каталог: " + Environment.CurrentDirectory);
                infoSb.AppendLine("Путь запуска: " + LocalPaths.Instance.ExeDirectory);

                // UTF-8 for entry names keeps Cyrillic file names readable inside the archive.
                using (var zip = new ZipFile(Encoding.UTF8))
                {
                    zip.AlternateEncoding = Encoding.UTF8;

                    // упаковка файлов отчета
                    infoSb.AppendLine();
                    infoSb.AppendLine("СТРУКТУРА ОТЧЁТА============================================");

                    if (File.Exists(LocalPaths.Instance.LogFile))
                    {
                        infoSb.AppendLine("Файл лога: " + LocalPaths.Instance.LogFile);
                        // An empty directory path puts the file at the zip root, so all packed
                        // files sit side by side with ReportInfo.txt.
                        zip.AddFile(LocalPaths.Instance.LogFile, string.Empty);
                    }
                    else
                    {
                        infoSb.AppendLine("Отсутствует файл лога");
                    }

                    if (File.Exists(LocalPaths.Instance.SettingsFile))
                    {
                        infoSb.AppendLine("Файл настроек: " + LocalPaths.Instance.SettingsFile);
                        zip.AddFile(LocalPaths.Instance.SettingsFile, string.Empty);
                    }
                    else
                    {
                        infoSb.AppendLine("Отсутствует файл настроек");
                    }

                    // File.Exists returns false for null, so an unset property takes the missing
                    // branch rather than throwing.
                    if (File.Exists(LastNomenclaturesFile))
                    {
                        infoSb.AppendLine("Файл пользовательского справочника: " + LastNomenclaturesFile);
                        zip.AddFile(LastNomenclaturesFile, string.Empty);
                    }
                    else
                    {
                        infoSb.AppendLine("Отсутствует файл пользовательского справочника");
                    }

                    if (File.Exists(LastMarkingCodesFile))
                    {
                        infoSb.AppendLine("Файл КМ: " + LastMarkingCodesFile);
                        zip.AddFile(LastMarkingCodesFile, string.Empty);
                    }
                    else
                    {
                        infoSb.AppendLine("Отсутствует файл КМ ");
                    }

                    // Added after every file check so the text describes everything decided above.
                    zip.AddEntry("ReportInfo.txt", infoSb.ToString(), Encoding.UTF8);
                    // Timestamp down to the second keeps repeated reports from colliding in the
                    // temp folder and doubles as the dialog's default name.
                    var reportFileName = $"CsmReport_{DateTime.Now:yyyy-MM-dd__HH-mm-ss}.zip";

                    var tempFilePath = Path.Combine(Path.GetTempPath(), reportFileName);
                    zip.Save(tempFilePath);

                    var saveFileDialog = new SaveFileDialog
                                         {
                                             Title = "Сохранить отчёт",
                                             FileName = reportFileName,
                                             Filter = "Zip-архив (*.zip)|*.zip"
                                         };
                    var result = saveFileDialog.ShowDialog();
                    if (result == true)
                    {
                        // File.Move fails when the destination exists, so a file the user chose to
                        // overwrite is removed first.
                        if (File.Exists(saveFileDialog.FileName))
                        {
                            File.Delete(saveFileDialog.FileName);
                        }
                        File.Move(tempFilePath, saveFileDialog.FileName);
                    }
                    else
                    {
                        // Cancelled or closed dialog: the temp archive is removed so nothing is
                        // left behind.
                        File.Delete(tempFilePath);
                    }
                    // ShowDialog returns a nullable bool; null counts as not saved and gives
                    // false.
                    return result.GetValueOrDefault();
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при создании отчёта о работе приложения", ex);
                Utils.ShowErrorMessage(ex.Message, "Ошибка при создании отчёта");
                return false;
            }
        }
    }
}
