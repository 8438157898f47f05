/*
 * Runs the marking workflow. Before any printing it checks the printer, the licence and the
 * marking parameters. It starts and stops a weighing-scale session and prints codes directly.
 * Three background listeners (a TCP client, a scanner and a stream scanner) receive scanned codes
 * and set each one to status 2. In MarkingMode 2 they also group unit codes into packages.
 * _isAutoMarking keeps the scale loop alive, _token ends the listener loops, and
 * AggregatedMarkingCodes holds pending unit codes between scans. Listener work that touches the
 * lists is marshalled to the UI thread with Dispatcher.Invoke.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.EvtaNix.Util.Licensing;
using BraroLin.DraleRa.EvtaNix.Util.Scale;
using Application = System.Windows.Forms.Application;
using CommonModel = BraroLin.DraleRa.CrptConnector.CommonModel;
using MessageBox = System.Windows.MessageBox;
using static BraroLin.DraleRa.EvtaNix.DataBase.Services.OrdersService;
using static BraroLin.DraleRa.EvtaNix.Model.Settings;
using ProductCategory = BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.ProductCategory;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    /// <summary>
    /// Основной класс бизнес-логики.
    /// </summary>
    public partial class DemoMilkViewModel : DependencyObject, INotifyPropertyChanged
    {

        #region Private Methods

        /// <summary>
        /// Метод включения/выключения автоматической маркировки.
        /// </summary>
        private void OnAutoMarking()
        {
            // The checks run in a fixed order: printer name, then the printer and licence probe,
            // then the marking parameters, then the licence result. Any failure shows a message
            // and returns before the session state is touched, and an exception during the checks
            // is only logged.
            try
            {
                _log.Debug("Пользователь нажал \"Печать\"");

                if (string.IsNullOrEmpty(Settings.Instance.SelectedPrinterName))
                {
                    Utils.ShowInfoMessage(
                        "Не задан принтер. Укажите имя принтера в настройках.",
                        "Информация"
                    );
                    return;
                }

                // Both flags are overwritten by GetLicenseStatus. printerRecognized comes back
                // through an out parameter, together with the licence type text that the error
                // message uses.
                bool printerRecognized = false;
                bool licenseFounded = false;
                
                _log.Debug("GetLicenseStatusStart");

                // The return value tells whether a licence was found, and printer recognition is
                // reported separately. EthernetPrinterIp from settings is passed along for the
                // probe.
                licenseFounded = LicensingService.GetLicenseStatus(
                    _log, 
                    out printerRecognized,
                    out var licenseTypeText, 
                    Settings.Instance.EthernetPrinterIp);
                
                _log.Debug("GetLicenseStatusFinish");

                // Printer recognition is checked before the product parameters and the licence. A
                // missing printer is therefore reported even when no product is selected.
                if (!printerRecognized)
                {
                    Utils.ShowErrorMessage(
                        "Не удалось найти подключеный принтер поддерживаемый решением.",
                        "Ошибка"
                    );
                    return;
                }

                // CheckMarkingParams shows its own message on failure, so this line only returns.
                if (!CheckMarkingParams()) return;

                if (!licenseFounded)
                {
                    _log.Warn("Не найдено ни одной подходящей лицензии.");
                    // licenseTypeText from the probe is inserted into Consts.NoLicenseTextFormat,
                    // so the message names the licence type that was looked for.
                    Utils.ShowErrorMessage(
                        String.Format(
                            Consts.NoLicenseTextFormat,
                            licenseTypeText
                        ),
                        "Не найдена лицензия для подключенного принтера"
                    );
                    return;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка включения режима автомаркировки", ex);
                return;
            }

            // In auto-marking mode the button toggles a weighing session. Otherwise it prints the
            // requested count straight away.
            if (IsAutoMarkingMode)
            {
                // The non-short-circuit & evaluates both operands. A session starts only when none
                // is running and MarkingMode is 0. Every other combination, including a running
                // session or a nonzero mode, goes to the stop branch.
                if (!_isAutoMarking & MarkingMode == 0)
                {
                    try
                    {
                        AutoMarkingButtonText = "Завершить сеанс печати";
                        IsAutoMarking = true;
                        // The task is only created here. It starts after _isAutoMarking is true
                        // and _casScale exists, because ScaleThreadProc loops on _isAutoMarking
                        // and reads _casScale on every pass.
                        _scaleTask = new Task(ScaleThreadProc);
                        _isAutoMarking = true;
                        _casScale = new CasScale(
                            ScaleComPort, 
                            Settings.Instance.ScaleTypeId);
                        _scaleTask.Start();
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Ошибка автоматической маркировки", ex);
                    }
                }
                else
                {
                    // The stop branch clears IsAutoMarking and closes the scale port before
                    // reloading the codes. Only the reload and the button text are protected by
                    // the try.
                    IsAutoMarking = false;
                    _casScale.ClosePort();
                    try
                    {
                        AutoMarkingButtonText = "Начать сеанс печати";
                        LoadMarkingCodesByProduct();
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Ошибка автомаркировки", ex);
                    }
                }

                
            }
            else
            {
                // Printing goes ahead when the requested count fits in the free codes. For
                // example, 10 requested with 12 free prints, while 13 requested with 12 free shows
                // ToMachCodesToPrint. SSCC marking skips this comparison.
                if (CountToPrint <= FreeCodesCount || IsSSCCMarking)
                { OnPrepareToPrint(); }
                else
                {
                    Utils.ShowErrorMessage(Consts.ToMachCodesToPrint, "Ошибка");

                }

            }

        }

        /// <summary>
        /// Метод включения/выключения автоматической маркировки.
        /// </summary>
        private bool OnAutoMarkingGroup()
        {
            // Runs the same checks and actions as OnAutoMarking but reports the outcome. The
            // listeners call it when a package is full and drop the pending unit codes when it
            // returns false.
            try
            {
                _log.Debug("Пользователь нажал \"Печать\"");

                if (string.IsNullOrEmpty(Settings.Instance.SelectedPrinterName))
                {
                    Utils.ShowInfoMessage(
                        "Не задан принтер. Укажите имя принтера в настройках.",
                        "Информация"
                    );
                    return false;
                }

                // These starting values are overwritten by the GetLicenseStatus call below.
                bool printerRecognized=true;
                bool licenseFounded = true;

                licenseFounded = LicensingService.GetLicenseStatus(
                    _log,
                    out printerRecognized,
                    out var licenseTypeText,
                    Settings.Instance.EthernetPrinterIp);

                if (!printerRecognized)
                {
                    Utils.ShowErrorMessage(
                        "Не удалось найти подключеный принтер поддерживаемый решением.",
                        "Ошибка"
                    );
                    return false;
                }

                if (!CheckMarkingParams()) return false;

                if (!licenseFounded)
                {
                    _log.Warn("Не найдено ни одной подходящей лицензии.");
                    Utils.ShowErrorMessage(
                        String.Format(
                            Consts.NoLicenseTextFormat,
                            licenseTypeText
                        ),
                        "Не найдена лицензия для подключенного принтера"
                    );
                    return false;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка включения режима автомаркировки", ex);
                return false;
            }

            // From here on, false comes only from the free-code check. Starting or stopping a
            // session still ends in true.
            if (IsAutoMarkingMode)
            {
                if (!_isAutoMarking & MarkingMode == 0)
                {
                    try
                    {
                        AutoMarkingButtonText = "Завершить сеанс печати";
                        IsAutoMarking = true;
                        _scaleTask = new Task(ScaleThreadProc);
                        _isAutoMarking = true;
                        _casScale = new CasScale(
                            ScaleComPort,
                            Settings.Instance.ScaleTypeId);
                        _scaleTask.Start();
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Ошибка автоматической маркировки", ex);
                    }
                }
                else
                {
                    IsAutoMarking = false;
                    _casScale.ClosePort();
                    try
                    {
                        AutoMarkingButtonText = "Начать сеанс печати";
                        LoadMarkingCodesByProduct();
                    }
                    catch (Exception ex)
                    {
                        _log.Error("Ошибка автомаркировки", ex);
                    }
                }
            }
            else
            {
                if (CountToPrint <= FreeCodesCount || IsSSCCMarking)
                { OnPrepareToPrint(); }
                else
                {
                    Utils.ShowErrorMessage(Consts.ToMachCodesToPrint, "Ошибка");
                    // A false result here makes the calling listener clear its pending unit codes,
                    // so the package has to be scanned again.
                    return false;

                }
            }
            // True is also returned when starting or stopping the session logged an exception,
            // because those catch blocks do not return.
            return true;
        }

        /// <summary>
        /// Метод закрытия приложения.
        /// </summary>
        private void OnWindowClosing()
        {
            // The token is cancelled first so the listener loops see it on their next pass. Each
            // shutdown step has its own try, so one failure does not keep the other ports or the
            // listener open. Errors only go to the console.
            try
            {
                _cancelTokenSource.Cancel();
            }
            catch { Console.WriteLine("Ошибка закрытия окна"); }

            try
            {
                _scaner?.ClosePort();
            }
            catch { Console.WriteLine("Ошибка отключения сканера"); }

            try
            {
                _streamScaner?.ClosePort();
            }
            catch { Console.WriteLine("Ошибка отключения поточного сканера"); }

            try
            {
                // Stopping the listener makes a pending AcceptTcpClient in TcpThreadProc throw.
                // That thread then leaves through its catch and finally blocks.
                _tcpServer?.Stop();
            }
            catch { Console.WriteLine("Ошибка закрытия tcp сервера"); }

        }

        /// <summary>
        ///  Метод остановки автоматической маркировки.
        /// </summary>
        private void OnStopAutoMarking()
        {
            // The scale port is closed first. Then every code still in status 2 is moved to status
            // 3 and saved one at a time; the error text from each save is not read. The list is
            // reloaded at the end.
            IsAutoMarking = false;
            _casScale.ClosePort();
            try
            {
                foreach (var markingCode in MarkingCodes)
                {
                    if (markingCode.StatusId == 2)
                    {
                        markingCode.StatusId = 3;
                        string errorMessage;
                        UpdateMarkingCode(markingCode, out errorMessage);
                    }
                }
                LoadMarkingCodesByProduct();
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка автомаркировки", ex);
            }
        }

        /// <summary>
        /// Метод проверки контрола TextBox на ввод только числовых значений.
        /// </summary>
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digit characters. Input containing one is marked
            // handled and so blocked: "7" gets through, "7a" or "-" does not.
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// Метод чтения данных с подключенного к COM весового терминала.
        /// </summary>
        public void ScaleThreadProc()
        {
            try
            {
                // The loop polls for as long as _isAutoMarking is true. Each new reading is copied
                // into ScaleWeight and the flag is reset, so the same reading is not applied
                // twice. The raw string is written to the log first.
                while (_isAutoMarking)
                {
                    if (_casScale._isNewValue)
                    {
                        _log.Error("Прочитанные данные: " + _casScale._stringValue);
                        ScaleWeight = _casScale._value;
                        _casScale._isNewValue = false;

                    }
                }

            }
            catch (Exception ex)
            {
                // An exception ends the loop. The message box is shown from this background
                // thread, and no further weights are read until a new session starts.
                MessageBox.Show("Не удается прочитать данные!");
                _log.Error("Не удается прочитать данные", ex);
            }
            Thread.Sleep(100);
        }

        /// <summary>
        /// Метод прослушивания tcp порта.
        /// </summary>
        public void TcpThreadProc()
        {
            String recievedCode;
            try
            {
                // The listener is started by this thread itself, and the first AcceptTcpClient
                // blocks until a client connects or the listener is stopped.
                _tcpServer.Start();

                // One client is served at a time. When it disconnects, the next one is accepted.
                TcpClient client = _tcpServer.AcceptTcpClient();

                NetworkStream tcpStream = client.GetStream();
                while (true)
                {
                    // Cancellation is checked at the top of each pass. Because Read blocks, it
                    // takes effect only after the current read returns.
                    if (_token.IsCancellationRequested)
                    {
                        client.Close();
                        tcpStream.Close();
                        _tcpServer?.Stop();

                        return;
                    }

                    if (client.Connected)
                    {
                        if (_token.IsCancellationRequested)
                        {
                            client.Close();
                            tcpStream.Close();
                            _tcpServer?.Stop();
                            return;
                        }
                        // Each Read result is treated as one complete code, up to 1024 bytes.
                        // Nothing joins or splits data across reads.
                        Byte[] recievedBytes = new byte[1024];
                        int bytesRead = tcpStream.Read(recievedBytes, 0, recievedBytes.Length);
                        // Read returns 0 once the client has disconnected. The next accept waits
                        // like the first one, until OnWindowClosing stops the listener.
                        if (bytesRead == 0)
                        {
                            client.Close();
                            tcpStream.Close();
                            client = _tcpServer.AcceptTcpClient();
                            tcpStream = client.GetStream();
                            continue;
                        }
                        Console.Write(Encoding.Default.GetString(recievedBytes, 0, bytesRead));
                        recievedCode = Encoding.Default.GetString(recievedBytes, 0, bytesRead);
                        recievedCode = recievedCode.Replace("\r", "");
                        recievedCode = recievedCode.Replace("\u0002", "");
                        recievedCode = recievedCode.Replace("#", "");
                        Console.Write(recievedCode);
                        string errorMsg;
                        // A true result means the code was found and set to status 2. On false,
                        // only the "not found" line goes to DemoMarkingLog and the loop keeps
                        // reading.
                        if (SetMarkingCodeStatus(recievedCode, 2, out errorMsg))
                        {
                            DemoMarkingLog = "Код " + recievedCode + " прошел валидацию";
                            // Invoke blocks this thread until the UI-thread work is done, so the
                            // next read waits for the grouping and the reload.
                            this.Dispatcher.Invoke(() =>
                            {
                                // In mode 2, a code whose GTIN equals the product's TradeGtin is a
                                // unit code that joins the pending list. A code whose GTIN equals
                                // Gtin is handled as the package code below.
                                if (MarkingMode == 2)
                                {
                                    // A unit code is taken only if it is not already pending and
                                    // fewer than Multiplier codes are pending. With Multiplier 6
                                    // and 5 pending, it becomes the sixth; with 6 pending, further
                                    // unit codes are skipped.
                                    if (GS1.Parse2Gtin(recievedCode) == SelectedAviableProduct.TradeGtin && !AggregatedMarkingCodes.ToList().Where(amk => amk.MarkingCode == recievedCode).Any() && AggregatedMarkingCodes.Count() < Multiplier)
                                    {
                                        var tempMarkingCode = GetMarkingCodeByMk(recievedCode, out errorMsg);
                                        // A code that already has a non-empty parent id is not
                                        // added, and the log says it is already in a package.
                                        if (tempMarkingCode.ParentMarkingCodeId == null || tempMarkingCode.ParentMarkingCodeId == "")
                                        {
                                            AggregatedMarkingCodes.Add(tempMarkingCode);
                                        }
                                        else
                                        {

                                            DemoMarkingLog = "Код " + recievedCode + " уже в агрегате";
                                        }
                                        // The parent candidate is the first status-0 code in
                                        // MarkingCodes. It is picked before the package-full
                                        // check, on every accepted unit code.
                                        var parentMarkingCode = MarkingCodes.Where(x => x.StatusId == 0).FirstOrDefault();
                                        // When the package becomes full, OnAutoMarkingGroup runs
                                        // its checks and starts printing or toggles the session.
                                        // If it fails, the pending codes are dropped and the
                                        // lambda returns, skipping the reload.
                                        if (AggregatedMarkingCodes.Count == Multiplier)
                                        {
                                            if (!OnAutoMarkingGroup())
                                            {
                                                AggregatedMarkingCodes.Clear();
                                                return;
                                            }
                                            GroupParameters.Status = 1;

                                        }
                                        // Every pending unit code gets the chosen parent's
                                        // MarkingCodeId, the whole set is saved in one call and
                                        // the pending list is cleared for the next package. With
                                        // no status 0 code the codes stay pending until a scanned
                                        // package code takes them below.
                                        if (AggregatedMarkingCodes.Count == Multiplier && parentMarkingCode != null)
                                        {
                                            GroupParameters.Status = 2;

                                            foreach (var amk in AggregatedMarkingCodes)
                                            {
                                                amk.ParentMarkingCodeId = parentMarkingCode.MarkingCodeId;
                                            }
                                            UpdateMarkingCodes(AggregatedMarkingCodes.ToList(), out errorMsg);
                                            AggregatedMarkingCodes.Clear();
                                        }
                                        // Status goes back to 0 on every pass through this branch,
                                        // so values 1 and 2 only last within this one callback.
                                        GroupParameters.Status = 0;
                                    }
                                    // A package code is used only while exactly Multiplier unit
                                    // codes are pending. Otherwise it was set to status 2 above
                                    // and nothing more happens.
                                    if (GS1.Parse2Gtin(recievedCode) == SelectedAviableProduct.Gtin)
                                    {
                                        if (AggregatedMarkingCodes.Count == Multiplier)
                                        {
                                            GroupParameters.Status = 2;
                                            // The scanned package code is set to status 2 again.
                                            // Its MarkingCodeId becomes the parent of every
                                            // pending unit code.
                                            SetMarkingCodeStatus(recievedCode, 2, out errorMsg);
                                            foreach (var amk in AggregatedMarkingCodes)
                                            {
                                                // The lookup of the scanned code runs once per
                                                // pending unit code.
                                                var parentMarkingCode = GetMarkingCodeByMk(recievedCode, out errorMsg);
                                                amk.ParentMarkingCodeId = parentMarkingCode.MarkingCodeId;
                                            }
                                            UpdateMarkingCodes(AggregatedMarkingCodes.ToList(), out errorMsg);
                                            AggregatedMarkingCodes.Clear();
                                        }
                                        GroupParameters.Status = 0;
                                    }
                                }
                                // The list is reloaded after every found code in any mode, unless
                                // the package check above made the lambda return.
                                LoadMarkingCodesByProduct();
                            });
                        }
                        else { DemoMarkingLog = "Код " + recievedCode + " не найден"; }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, including the one raised when OnWindowClosing stops the listener
                // during an accept, ends TCP listening until the thread is started again.
                _log.Error("Ошибка процесса прослушивания tcp!", ex);
                return;
            }
            finally
            {
                // The finally block stops the listener on every exit path, including the returns
                // taken on cancellation.
                _tcpServer?.Stop();
            }
        }

        /// <summary>
        /// Метод прослушивания неонового сканера.
        /// </summary>
        public void ScanerThreadProc()
        {
            try
            {
                // The loop polls the scanner flag with no delay between passes and stops only on
                // cancellation or an exception. The code is taken from _scaner._stringValue, and
                // the found, grouping and reload steps match the TCP listener.
                while (true)
                {
                    if (_token.IsCancellationRequested)
                    {
                        return;
                    }
                    if (_scaner._isNewValue)
                    {
                        string errorMsg;
                        if (SetMarkingCodeStatus(_scaner._stringValue, 2, out errorMsg))
                        {
                            DemoMarkingLog = "Код " + _scaner._stringValue + " прошел валидацию";
                            // The lambda reads _scaner._stringValue directly each time it needs
                            // the code, rather than a copy taken when the flag was seen.
                            this.Dispatcher.Invoke(() =>
                            {
                                if (MarkingMode == 2)
                                {
                                    if (GS1.Parse2Gtin(_scaner._stringValue) == SelectedAviableProduct.TradeGtin && !AggregatedMarkingCodes.ToList().Where(amk => amk.MarkingCode == _scaner._stringValue).Any() && AggregatedMarkingCodes.Count() < Multiplier)
                                    {
                                        var tempMarkingCode = GetMarkingCodeByMk(_scaner._stringValue, out errorMsg);
                                        if (tempMarkingCode.ParentMarkingCodeId == null || tempMarkingCode.ParentMarkingCodeId == "")
                                        {
                                            AggregatedMarkingCodes.Add(tempMarkingCode);
                                        }
                                        else
                                        {
                                            DemoMarkingLog =
                                                "Код " + _scaner._stringValue + " уже в агрегате";
                                        }
                                        var parentMarkingCode = MarkingCodes.Where(x => x.StatusId == 0).FirstOrDefault();

                                        if (AggregatedMarkingCodes.Count == Multiplier)
                                        {
                                            if (!OnAutoMarkingGroup())
                                            {
                                                AggregatedMarkingCodes.Clear();
                                                // This return leaves only the lambda. The outer loop
                                                // still resets the scanner flag and keeps polling.
                                                return;
                                            }

                                            GroupParameters.Status = 1;
                                        }

                                        if (AggregatedMarkingCodes.Count == Multiplier && parentMarkingCode != null)
                                        {
                                            GroupParameters.Status = 2;

                                            foreach (var amk in AggregatedMarkingCodes)
                                            {
                                                amk.ParentMarkingCodeId = parentMarkingCode.MarkingCodeId;
                                            }

                                            UpdateMarkingCodes(AggregatedMarkingCodes.ToList(), out errorMsg);
                                            AggregatedMarkingCodes.Clear();
                                        }

                                        GroupParameters.Status = 0;
                                    }

                                    if (GS1.Parse2Gtin(_scaner._stringValue) == SelectedAviableProduct.Gtin)
                                    {
                                        if (AggregatedMarkingCodes.Count == Multiplier)
                                        {
                                            GroupParameters.Status = 2;
                                            SetMarkingCodeStatus(_scaner._stringValue, 2, out errorMsg);
                                            foreach (var amk in AggregatedMarkingCodes)
                                            {
                                                var parentMarkingCode = GetMarkingCodeByMk(_scaner._stringValue, out errorMsg);
                                                amk.ParentMarkingCodeId = parentMarkingCode.MarkingCodeId;
                                            }

                                            UpdateMarkingCodes(AggregatedMarkingCodes.ToList(), out errorMsg);
                                            AggregatedMarkingCodes.Clear();
                                        }

                                        GroupParameters.Status = 0;
                                    }
                                }
                                LoadMarkingCodesByProduct();
                            });
                        }
                        else { DemoMarkingLog = "Код " + _scaner._stringValue + " не найден"; }

                        // The flag is reset only after the UI-thread work has finished, so the
                        // next scanner value is processed after this one is fully handled.
                        _scaner._isNewValue = false;

                    }
                }
            }
            catch (Exception ex)
            {
                // After this message, the loop has ended and the scanner is no longer polled.
                MessageBox.Show("Не удается прочитать данные!");
                _log.Error("Не удается прочитать данные", ex);
            }
        }

        /// <summary>
        /// Метод прослушивания файла неонового потокового сканера. Файл маппится в оперативную память.
        /// </summary>
        public void StreamScanerThreadProc()
        {
            try
            {
                // Follows the same polling and grouping flow as ScanerThreadProc, with
                // _streamScaner as the source of codes and of the new-value flag.
                while (true)
                {
                    if (_token.IsCancellationRequested)
                    {
                        return;
                    }
                    if (_streamScaner._isNewValue)
                    {
                        string errorMsg;
                        if (SetMarkingCodeStatus(_streamScaner._stringValue, 2, out errorMsg))
                        {
                            DemoMarkingLog = "Код " + _streamScaner._stringValue + " прошел валидацию";
                            this.Dispatcher.Invoke(() =>
                            {
                                if (MarkingMode == 2)
                                {
                                    if (GS1.Parse2Gtin(_streamScaner._stringValue) ==
                                        SelectedAviableProduct.TradeGtin &&
                                        !AggregatedMarkingCodes.ToList().Where(
                                            amk => amk.MarkingCode == _streamScaner._stringValue).Any() &&
                                        AggregatedMarkingCodes.Count() < Multiplier)
                                    {
                                        var tempMarkingCode = GetMarkingCodeByMk(_streamScaner._stringValue, out errorMsg);
                                        if (tempMarkingCode.ParentMarkingCodeId == null ||
                                            tempMarkingCode.ParentMarkingCodeId == "")
                                        {
                                            AggregatedMarkingCodes.Add(tempMarkingCode);
                                        }
                                        else
                                        {
                                            DemoMarkingLog =
                                                "Код " + _streamScaner._stringValue +
                                                " уже в агрегате";
                                        }

                                        var parentMarkingCode =
                                            MarkingCodes.Where(x => x.StatusId == 0).FirstOrDefault();

                                        if (AggregatedMarkingCodes.Count == Multiplier)
                                        {
                                            if (!OnAutoMarkingGroup())
                                            {
                                                AggregatedMarkingCodes.Clear();
                                                // As in the other listeners, a failed package check
                                                // clears the pending codes and leaves only the
                                                // lambda.
                                                return;
                                            }

                                            GroupParameters.Status = 1;
                                        }

                                        if (AggregatedMarkingCodes.Count == Multiplier && parentMarkingCode != null)
                                        {
                                            GroupParameters.Status = 2;

                                            foreach (var amk in AggregatedMarkingCodes)
                                            {
                                                amk.ParentMarkingCodeId = parentMarkingCode.MarkingCodeId;
                                            }

                                            UpdateMarkingCodes(AggregatedMarkingCodes.ToList(), out errorMsg);
                                            AggregatedMarkingCodes.Clear();
                                        }

                                        GroupParameters.Status = 0;
                                    }


                                    if (GS1.Parse2Gtin(_streamScaner._stringValue) == SelectedAviableProduct.Gtin)
                                    {
                                        if (AggregatedMarkingCodes.Count == Multiplier)
                                        {
                                            GroupParameters.Status = 2;
                                            SetMarkingCodeStatus(_streamScaner._stringValue, 2, out errorMsg);
                                            foreach (var amk in AggregatedMarkingCodes)
                                            {
                                                var parentMarkingCode =
                                                    GetMarkingCodeByMk(_streamScaner._stringValue, out errorMsg);
                                                amk.ParentMarkingCodeId = parentMarkingCode.MarkingCodeId;
                                            }

                                            UpdateMarkingCodes(AggregatedMarkingCodes.ToList(), out errorMsg);
                                            AggregatedMarkingCodes.Clear();
                                        }

                                        GroupParameters.Status = 0;
                                    }
                                }

                                LoadMarkingCodesByProduct();
                            });
                        }
                        else
                        {
                            DemoMarkingLog = "Код " + _streamScaner._stringValue + " не найден";
                        }

                        // Resetting the flag last keeps the next stream value from being handled
                        // while this one is still in progress.
                        _streamScaner._isNewValue = false;

                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the stream listener for good, after a message box shown from
                // the background thread.
                MessageBox.Show("Не удается прочитать данные!");
                _log.Error("Не удается прочитать данные", ex);
            }
        }

        /// <summary>
        /// Метод проверки параметров маркировки.
        /// </summary>
        private bool CheckMarkingParams()
        {
            // The checks stop at the first failure, each with its own message. The product check
            // comes first because the later checks read SelectedAviableProduct and
            // SelectedCategory properties.
            if (SelectedAviableProduct == null)
            {
                Utils.ShowErrorMessage(Consts.ProductNotSelected, "Ошибка");
                return false;
            }

            // For category ids 4, 5 and 7, the expiry date must not be earlier than the current
            // date and time.
            if ((SelectedCategory.Id == 4 || SelectedCategory.Id == 5 || SelectedCategory.Id == 7) &&
                ProductExpireDate < DateTime.Now)
            {
                Utils.ShowErrorMessage(Consts.IncorrectExpireDate, "Ошибка");
                return false;
            }

            // A category 4 product with IsVarQuantity "ДА" and Multiplier 1 is allowed only in
            // auto-marking mode, where ScaleWeight is fed from the scale.
            if (SelectedCategory.Id == 4
                && SelectedAviableProduct.NomenclatureItem.IsVarQuantity == "ДА"
                && SelectedAviableProduct.Multiplier == 1
                && !IsAutoMarkingMode)
            {
                Utils.ShowErrorMessage("Маркировка весового товара без указания веса запрещена", "Ошибка");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Метод запуска обновления номенклатуры.
        /// </summary>
        private void OnUpdateNomenclature()
        {
            try
            {
                // For every CrptProductCategory value, the nomenclature is fetched, the stored
                // products are cleared and the new list is saved. SaveProducts runs only if
                // ClearProducts succeeded, because || short-circuits. The first failure shows a
                // message and stops the loop, so categories already processed keep their new data.
                foreach (CommonModel.CrptProductCategory category in Enum.GetValues(typeof(CommonModel.CrptProductCategory)).Cast<CommonModel.CrptProductCategory>())
                {
                    // _crptNomenclatures is overwritten on each pass and keeps only the last
                    // category's list.
                    _crptNomenclatures = _model.Ismp.GetTrueCrptNomenclatures(category).ToList();
                    string errorMessage;
                    if (!ProductsService.ClearProducts(category, out errorMessage)
                        || !ProductsService.SaveProducts(_crptNomenclatures, category, out errorMessage))
                    {
                        _log.Error("Ошибка обновления номенклатуры: " + errorMessage);
                        Utils.ShowErrorMessage(errorMessage, "Ошибка обновления номенклатуры");
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged and shows the user nothing. Categories before the
                // failing one stay updated.
                _log.Error("Ошибка обновления номенклатуры", ex);
            }
        }

        /// <summary>
        /// Метод загрузки списка категорий.
        /// </summary>
        private void LoadCategories()
        {
            try
            {
                string errorMessage;
                // The categories are appended to the existing collection. The errorMessage output
                // is never read, so only an exception gets logged.
                foreach (ProductCategory category in OrdersService.GetProductCategories(out errorMessage))
                {
                    Categories.Add(category);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка получения категорий", ex);
            }
        }

        #endregion
    }
}
