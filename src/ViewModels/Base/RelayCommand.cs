/*
 * ICommand built from delegates. The parameterless form wraps its actions so they ignore the
 * parameter, and RelayCommand<T> casts the parameter to T instead. Subscribers are kept locally
 * and also on CommandManager.RequerySuggested, so WPF's own requery and an explicit
 * RaiseCanExecute both refresh the command state. When called from another thread, RaiseCanExecute
 * hops to the subscribers' context.
 */
using System;
using System.Threading;
using System.Windows.Input;

namespace LostAlphaConfigurator.ViewModels.Base
{
    public class RelayCommand : ICommand
    {
        private readonly Action<object> m_execute;
        private readonly Func<object, bool> m_canExecute;
        private EventHandler m_canExecuteChanged;
        private SynchronizationContext m_context;

        public RelayCommand(Action p_execute, Func<bool> p_canExecute = null)
            : this(p_parameter => p_execute(), p_canExecute == null ? (Func<object, bool>)null : p_parameter => p_canExecute())
        {
        }

        protected RelayCommand(Action<object> p_execute, Func<object, bool> p_canExecute)
        {
            m_execute = p_execute;
            m_canExecute = p_canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Keeps the synchronization context that was current at the first subscription.
                m_context = m_context ?? SynchronizationContext.Current;
                m_canExecuteChanged += value;
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                m_canExecuteChanged -= value;
                CommandManager.RequerySuggested -= value;
            }
        }

        public bool CanExecute(object p_parameter)
        {
            // With no predicate, the command is always enabled.
            return m_canExecute?.Invoke(p_parameter) ?? true;
        }

        public void Execute(object p_parameter)
        {
            m_execute(p_parameter);
        }

        public void RaiseCanExecute()
        {
            var l_handler = m_canExecuteChanged;
            if (l_handler == null)
            {
                return;
            }

            if (m_context == null || m_context == SynchronizationContext.Current)
            {
                l_handler(this, EventArgs.Empty);
            }
            else
            {
                m_context.Post(p_state => l_handler(this, EventArgs.Empty), null);
            }
        }
    }

    public class RelayCommand<T> : RelayCommand
    {
        public RelayCommand(Action<T> p_execute, Func<T, bool> p_canExecute = null)
            : base(p_parameter => p_execute(Cast(p_parameter)),
                   p_canExecute == null ? (Func<object, bool>)null : p_parameter => p_canExecute(Cast(p_parameter)))
        {
        }

        private static T Cast(object p_parameter)
        {
            // Null or a parameter of the wrong type gives default(T); for example, passing the
            // string "5" to a RelayCommand<int> yields 0.
            return p_parameter is T l_value ? l_value : default(T);
        }
    }
}
