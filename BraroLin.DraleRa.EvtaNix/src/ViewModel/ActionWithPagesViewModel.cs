/*
 * View model for a page range shared by a set of named actions. Each ActionWrapper wraps a
 * delegate that receives the start and end page numbers. The range is kept in sync both ways.
 * Setting StartNumber or EndNumber here pushes the value to every wrapper through the
 * dependency-property callbacks, and a wrapper's own change comes back through PropertyChanged and
 * is then pushed to the others. The loop ends because both sides act only when a value really
 * changes. IsAvailable is recomputed on CommandManager.RequerySuggested, but only if some wrapper
 * has an availability check.
 */
using log4net;
using BraroLin.DraleRa.EvtaNix.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace BraroLin.DraleRa.EvtaNix.ViewModel
{
    class ActionWithPagesViewModel : DependencyObject
    {
        private ILog _log;
        /// <summary>
        /// Both range properties default to 0. A value of 0 or less is treated as unset by
        /// ActionWrapper.OnExecuteAction.
        /// </summary>
        public static readonly DependencyProperty StartNumberProperty = DependencyProperty.Register("StartNumber", typeof(int), typeof(ActionWithPagesViewModel), new PropertyMetadata(0, OnStartNumberChanged));
        public static readonly DependencyProperty EndNumberProperty = DependencyProperty.Register("EndNumber", typeof(int), typeof(ActionWithPagesViewModel), new PropertyMetadata(0, OnEndNumberChanged));
        /// <summary>
        /// This stays true forever when no wrapper has a CanExecuteAction, because the requery
        /// handler is never attached in that case.
        /// </summary>
        public static readonly DependencyProperty IsAvailableProperty = DependencyProperty.Register("IsAvailable", typeof(bool), typeof(ActionWithPagesViewModel), new PropertyMetadata(true));
        public static readonly DependencyProperty ActionsProperty = DependencyProperty.Register("Actions", typeof(List<ActionWrapper>), typeof(ActionWithPagesViewModel), new PropertyMetadata(null));

        public int StartNumber
        {
            get => (int)GetValue(StartNumberProperty);
            set => SetValue(StartNumberProperty, value);
        }
        public int EndNumber
        {
            get => (int)GetValue(EndNumberProperty);
            set => SetValue(EndNumberProperty, value);
        }
        public bool IsAvailable
        {
            get => (bool)GetValue(IsAvailableProperty);
            set => SetValue(IsAvailableProperty, value);
        }
        public List<ActionWrapper> Actions
        {
            get => (List<ActionWrapper>)GetValue(ActionsProperty);
            set => SetValue(ActionsProperty, value);
        }

        public ActionWithPagesViewModel(params ActionWrapper[] actions)
        {
            _log = LogManager.GetLogger(GetType());

            // Actions is set before any range value changes. The change callbacks call
            // Actions.ForEach, so they would fail on the null default.
            Actions = actions.ToList();
            Actions.ForEach(a => a.PropertyChanged += OnRangeChanged);

            if (Actions.Any(a => a.CanExecuteAction != null))
                CommandManager.RequerySuggested += OnCommandManagerRequerySuggested;
        }


        /// <summary>
        /// For example, count 12 gives the range 1..12 here and, through the callbacks, in every
        /// wrapper. Count 0 gives 1..0, which OnExecuteAction later turns into 1..1.
        /// </summary>
        internal void SetPageCount(int count)
        {
            StartNumber = 1;
            EndNumber = count;
        }
        /// <summary>
        /// The sender is assumed to be an ActionWrapper. Copying its value here fires the matching
        /// callback, which writes the value to all wrappers. The sender already holds that value,
        /// so it raises no new event.
        /// </summary>
        private void OnRangeChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "StartNumber")
            {
                StartNumber = (sender as ActionWrapper).StartNumber;
            }
            else if (e.PropertyName == "EndNumber")
            {
                EndNumber = (sender as ActionWrapper).EndNumber;
            }
        }

        private void OnCommandManagerRequerySuggested(object sender, EventArgs e)
        {
            try
            {
                // The result is true if any wrapper can run. A wrapper without a check counts as
                // available. If a check throws, the error is logged and IsAvailable keeps its
                // previous value.
                IsAvailable = Actions.Any(a => a.CanExecuteAction?.Invoke() ?? true);
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка при вызове делегата проверяющего доступность элемента управления", ex);
            }
        }

        /// <summary>
        /// WPF calls this only when the effective value changes, which is part of what stops the
        /// two-way sync from looping.
        /// </summary>
        private static void OnStartNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
             (d as ActionWithPagesViewModel).Actions.ForEach(a => a.StartNumber = (int)e.NewValue);
        }
        private static void OnEndNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ActionWithPagesViewModel).Actions.ForEach(a => a.EndNumber = (int)e.NewValue);
        }

        public class ActionWrapper : INotifyPropertyChanged
        {
            private readonly ILog _log;
            private readonly Action<int, int> _action;
            private int _startNumber;
            private int _endNumber;

            public Func<bool> CanExecuteAction { get; set; }
            public string ActionName { get; set; }
            public int StartNumber
            {
                get => _startNumber;
                set 
                {
                    // PropertyChanged is raised only when the value differs, which ends the sync
                    // round trip with the parent view model.
                    var hasChanged = _startNumber != value;
                    _startNumber = value; 
                    if (hasChanged)
                        OnPropertyChanged("StartNumber");
                }
            }
            public int EndNumber
            {
                get => _endNumber;
                set
                {
                    var hasChanged = _endNumber != value;
                    _endNumber = value;
                    if (hasChanged)
                        OnPropertyChanged("EndNumber");
                }
            }
            public DelegateCommand ActionCommand { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;

            public ActionWrapper(string actionName, Action<int, int> action, Func<bool> canExecuteAction = null)
            {
                _log = LogManager.GetLogger(GetType());
                _action = action;
                CanExecuteAction = canExecuteAction;
                ActionName = actionName;
                // The command receives the delegate instance held at construction. Reassigning
                // CanExecuteAction later changes what the parent checks for IsAvailable, but not
                // what the command checks.
                ActionCommand = new DelegateCommand(OnExecuteAction, CanExecuteAction);
            }

            private void OnExecuteAction()
            {
                try
                {
                    // Ranges are normalized before the action runs. (0,0) is an error, (0,5)
                    // becomes 1..5, (3,0) becomes 3..3 and (7,2) is swapped to 2..7. Negative
                    // values take the same branches as 0. Each assignment raises PropertyChanged,
                    // so the parent and the other wrappers adopt the corrected range.
                    if(StartNumber < 1 && EndNumber < 1)
                    {
                        throw new Exception($"Указан неверный диапозон (от {StartNumber} до {EndNumber}).");
                    }
                    else if (StartNumber < 1 && EndNumber > 0)
                    {
                        StartNumber = 1;
                    }
                    else if (StartNumber > 0 && EndNumber < 1)
                    {
                        EndNumber = StartNumber;
                    }
                    else if (StartNumber > EndNumber)
                    {
                        var temp = StartNumber;
                        StartNumber = EndNumber;
                        EndNumber = temp;
                    }
                    _action.Invoke(StartNumber, EndNumber);
                }
                catch(Exception ex)
                {
                    // Errors from the range check and from the action itself are both logged and
                    // shown, with ActionName as the caption.
                    _log.Error($"Ошибка при выполнении действия \"{ActionName}\"", ex);
                    Utils.ShowErrorMessage(ex.Message, ActionName);
                }
            }

            private void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
