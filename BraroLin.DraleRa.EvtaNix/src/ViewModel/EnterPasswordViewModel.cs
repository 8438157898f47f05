/*
 * Drives a password dialog that guards order editing for one order category. When the entered
 * value matches, it opens the code-editing window modally. Once that window closes, it offers to
 * replace the category's stored orders with the active orders returned by the Suz service. A wrong
 * value only shows an error. Cancel closes the window passed in as owner, which also becomes the
 * owner of the editing window.
 */
using log4net;
using BraroLin.DraleRa.EvtaNix.DataBase.Services;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.EvtaNix.View;
using System;
using System.Windows;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    internal class EnterPasswordViewModel: DependencyObject
    {
        private ILog _log;

        private CommonModel _model;

        public DelegateCommand CheckPasswordCommand { get; set; }

        public DelegateCommand CancelCheckPasswordCommand { get; set; }

        private readonly Window _owner;

        /// <summary>
        /// Holds the category id passed to the constructor; both the editing view model and the
        /// order service calls use it.
        /// </summary>
        public int OrdersCategory { get; set; }

        public static readonly DependencyProperty AdminPasswordProperty =
            DependencyProperty.Register("AdminPwd", typeof(string), typeof(EnterPasswordViewModel),
                new PropertyMetadata(string.Empty));

        public string AdminPwd
        {
            get => (string)GetValue(AdminPasswordProperty);
            set => SetValue(AdminPasswordProperty, value);
        }

        /// <summary>
        /// Command creation is wrapped so that a failure there is logged instead of escaping the
        /// constructor; in that case the commands stay null.
        /// </summary>
        public EnterPasswordViewModel(CommonModel model, int categoryId, Window owner)
        {
            _owner = owner;
            AdminPwd = "";
            _log = LogManager.GetLogger(this.GetType());
            _model = model;
            OrdersCategory = categoryId;
            try
            {
                CheckPasswordCommand = new DelegateCommand(OnCheckPassword);
                CancelCheckPasswordCommand = new DelegateCommand(OnCancelCheckPassword);
            }
            catch (Exception ex)
            {
                _log.Error("Произошла ошибка при инициализации раздела 'Документы'", ex);
            }
        }

        private void ReceiveOrders()
        { 
            try
            {
                var result = Utils.ShowQuestionMessage("Загрузить заказы из СУЗ, текущие данные не сохранятся?", "Загрузка заказов из СУЗ", true);
                if (result == MessageBoxResult.Yes)
                {
                    string msg;
                    // A null result signals failure, with the reason in msg. The stored orders are
                    // left untouched in that case.
                    var localOrders = _model.Suz.GetActiveOrders(out msg);
                    
                    if (localOrders == null)
                    {
                        _log.Error(msg);
                        Utils.ShowInfoMessage(msg, "Информация");
                        return;
                    }

                    // Заказы удаляются только после того, как СУЗ вернул список активных заказов
                    string errorCode;
                    if (!OrdersService.ClearAllOrders(OrdersCategory, out errorCode))
                    {
                        _log.Error(errorCode);
                        Utils.ShowErrorMessage(errorCode, "Ошибка при загрузке заказов из СУЗ");
                        return;
                    }

                    string saveError = null;
                    // Saving continues past a failed order. Only the last error is kept and shown,
                    // and the success message is skipped if any save failed.
                    foreach (var o in localOrders)
                    {
                        if (!OrdersService.SaveOrder(o, OrdersCategory, out errorCode))
                        {
                            _log.Error(errorCode);
                            saveError = errorCode;
                        }
                    }
                    if (saveError != null)
                    {
                        Utils.ShowErrorMessage(saveError, "Ошибка при загрузке заказов из СУЗ");
                        return;
                    }
                    Utils.ShowInfoMessage("Заказы успешно обновлены", "Информация");
                }
                else
                {
                    Utils.ShowInfoMessage("Загрузка заказов отменена", "Информация");
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the service calls, ends here with a generic
                // message. At that point orders may already be cleared or only partly saved.
                Utils.ShowErrorMessage("Ошибка при загрузке заказов из СУЗ", "Ошибка");
                _log.Error("Ошибка при загрузке заказов из СУЗ.", ex);
            }
        }

        public void OnCheckPassword()
        {
            // On a match, ShowDialog blocks until the editing window closes, and only then does
            // the reload prompt run.
            if (AdminPwd == "<admin-password>")
            {
                var editCodesWindow = new EditCodesWindow
                {
                    Owner = _owner,
                    DataContext = new EditCodesViewModel(_model, OrdersCategory)
                };
                editCodesWindow.ShowDialog();
            }
            else
            {
                Utils.ShowErrorMessage("Неверный пароль", "Ошибка");
                return;
            }

            // ReceiveOrders handles its own errors, so this catch only sees exceptions raised
            // while it reports them.
            try
            {
                ReceiveOrders();
            }
            catch (Exception ex)
            {
                Utils.ShowErrorMessage(ex.Message, "Ошибка аварийной загрузки заказов");
            }


        }

        public void OnCancelCheckPassword()
        {
            // Closes the window given to the constructor, not one created by this class.
            _owner.Close();
        }
    }
}
