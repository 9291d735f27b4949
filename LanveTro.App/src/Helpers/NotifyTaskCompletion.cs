using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace LanveTro.App.Helpers
{
    /// <summary>
    /// Watches a task for bindings. When the task ends it raises, in this order, IsCompleted and IsNotCompleted,
    /// then IsSuccessfullyCompleted and Result (or IsFaulted, ErrorMessage and HasErrorMessage). A task that has
    /// already ended when it is handed in raises nothing.
    /// </summary>
    public class NotifyTaskCompletion<TResult> : INotifyPropertyChanged
    {
        public NotifyTaskCompletion(Task<TResult> task)
        {
            Task = task;
            if (!task.IsCompleted)
            {
                var _ = WatchTaskAsync(task);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Task<TResult> Task { get; }

        public TResult Result => Task.Status == TaskStatus.RanToCompletion ? Task.Result : default(TResult);

        public bool IsCompleted => Task.IsCompleted;

        public bool IsNotCompleted => !Task.IsCompleted;

        public bool IsSuccessfullyCompleted => Task.Status == TaskStatus.RanToCompletion;

        public bool IsFaulted => Task.IsFaulted;

        public string ErrorMessage => Task.Exception?.InnerException?.Message;

        public bool HasErrorMessage => ErrorMessage != null;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private async Task WatchTaskAsync(Task task)
        {
            try
            {
                await task;
            }
            catch
            {
                // The outcome is reported through the properties below.
            }

            var names = task.IsFaulted
                ? new[] { nameof(IsFaulted), nameof(ErrorMessage), nameof(HasErrorMessage) }
                : task.IsCanceled ? new string[0] : new[] { nameof(IsSuccessfullyCompleted), nameof(Result) };
            foreach (var name in new[] { nameof(IsCompleted), nameof(IsNotCompleted) }.Concat(names))
            {
                OnPropertyChanged(name);
            }
        }
    }

    /// <summary>
    /// A task watcher for a list whose Items are the result passed through Filter and sorted by Order.
    /// </summary>
    public class NotifyTaskCompletionList<TList, T> : NotifyTaskCompletion<TList> where TList : IEnumerable<T>
    {
        private Func<T, bool> _filter;
        private Func<T, object> _order;

        public NotifyTaskCompletionList(Task<TList> task) : base(task)
        {
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Result))
                    OnPropertyChanged(nameof(Items));
            };
        }

        public Func<T, bool> Filter
        {
            get => _filter;
            set
            {
                _filter = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public Func<T, object> Order
        {
            get => _order;
            set
            {
                _order = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public List<T> Items
        {
            get
            {
                if (Result == null)
                    return new List<T>();
                var items = Filter == null ? Result : Result.Where(Filter);
                return (Order == null ? items : items.OrderBy(Order)).ToList();
            }
        }
    }
}
