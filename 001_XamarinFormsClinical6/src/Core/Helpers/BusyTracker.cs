/*
 * Busy state for pages and commands. ActionTracker runs an action as a command, marks itself
 * busy while it runs and hands any failure to its error handler, keeping the error texts a page
 * shows.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.Forms.Clinical6.Core.Helpers
{
    public class BusyTracker : ObservableObject
    {
        /// <summary>
        /// Starts at false, so a new subscriber gets the current state at once; it is pushed after
        /// every count change.
        /// </summary>
        readonly BehaviorSubject<bool> _isBusyChanges = new BehaviorSubject<bool>(false);
        /// <summary>
        /// The number of SetIsBusy handles not yet disposed, so overlapping operations keep the
        /// tracker busy until the last one ends.
        /// </summary>
        int _busyCount;

        public virtual bool IsBusy => _busyCount > 0;

        /// <summary>
        /// Repeats are dropped: with one handle open, a second SetIsBusy pushes true again, but
        /// subscribers see only the first true.
        /// </summary>
        public IObservable<bool> IsBusyChanges => _isBusyChanges.DistinctUntilChanged();

        // Marks the tracker busy until the returned object is disposed.
        public IDisposable SetIsBusy()
        {
            ChangeBusy(1);
            // Makes Dispose take effect once: disposing the same handle twice lowers the count by
            // one, not two.
            var done = false;
            return new Disposer(() =>
            {
                if (!done)
                {
                    done = true;
                    ChangeBusy(-1);
                }
            });
        }

        void ChangeBusy(int delta)
        {
            // Clamped at zero, so the count can't go negative.
            _busyCount = Math.Max(0, _busyCount + delta);
            // Raised on every change, even 2 to 1, where IsBusy stays true.
            OnPropertyChanged(nameof(IsBusy));
            _isBusyChanges.OnNext(IsBusy);
        }

        class Disposer : IDisposable
        {
            readonly Action _dispose;

            public Disposer(Action dispose) { _dispose = dispose; }

            public void Dispose() => _dispose();
        }
    }

    /// <summary>
    /// Busy while its own count is above zero or any tracker it was given is busy, e.g. a page
    /// tracker combined with each command's tracker.
    /// </summary>
    public class MultiBusyTracker : BusyTracker
    {
        readonly BusyTracker[] _trackers;

        public MultiBusyTracker(params BusyTracker[] trackers)
        {
            _trackers = trackers;
            // Forwards each inner tracker's IsBusy change as this tracker's own, so a binding to
            // IsBusy here is refreshed.
            foreach (var tracker in trackers)
                tracker.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == nameof(IsBusy))
                        OnPropertyChanged(nameof(IsBusy));
                };
        }

        public override bool IsBusy => base.IsBusy || _trackers.Any(t => t.IsBusy);
    }

    public class ActionTracker<T> : BusyTracker
    {
        // An error handler that swallows the error.
        public static readonly Func<Exception, Task> IgnoreErrors = ex => Task.CompletedTask;

        readonly Func<T, Task> _action;
        readonly Func<T, bool> _canExecute;
        readonly Func<Exception, Task> _onError;
        readonly Func<Task> _onCompleted;
        string _errorTitle;
        string _errorMessage;
        string _errorImage;

        public ActionTracker(Func<T, Task> action, Func<T, bool> canExecute = null, Func<Exception, Task> onError = null, Func<Task> onCompleted = null)
        {
            _action = action;
            _canExecute = canExecute;
            _onError = onError;
            _onCompleted = onCompleted;
            // Executing the command awaits Run; with no canExecute the command can always run.
            Command = new Command<T>(async p => await Run(p), p => _canExecute == null || _canExecute(p));
        }

        public ICommand Command { get; }

        /// <summary>
        /// Setting the title or message also raises HasError, since HasError is derived from both.
        /// </summary>
        public string ErrorTitle { get => _errorTitle; set { SetProperty(ref _errorTitle, value); OnPropertyChanged(nameof(HasError)); } }

        public string ErrorMessage { get => _errorMessage; set { SetProperty(ref _errorMessage, value); OnPropertyChanged(nameof(HasError)); } }

        public string ErrorImage { get => _errorImage; set => SetProperty(ref _errorImage, value); }

        public bool HasError => !string.IsNullOrEmpty(ErrorTitle) || !string.IsNullOrEmpty(ErrorMessage);

        public async Task Run(T parameter)
        {
            // Clears the last run's error first, so a page shows no stale error while the action
            // is running.
            ErrorTitle = ErrorMessage = ErrorImage = null;
            // The using ends the busy state on success and on failure, including the early return
            // below.
            using (SetIsBusy())
            {
                try
                {
                    await _action(parameter);
                }
                catch (Exception ex)
                {
                    Console.WriteLine($"ActionTracker error: {ex}");
                    // With no handler, the error becomes a localized friendly title plus the
                    // exception's message, which HasError then reports.
                    if (_onError == null)
                    {
                        ErrorTitle = AppHelpers.Localized("ErrorMessageFriendly");
                        ErrorMessage = ex.Message;
                    }
                    else
                    {
                        await _onError(ex);
                    }
                    // A failed run skips onCompleted.
                    return;
                }
            }
            // Runs only after a successful action, once the busy state has already ended.
            if (_onCompleted != null)
                await _onCompleted();
        }
    }

    /// <summary>
    /// Adapts parameterless delegates: the command parameter is dropped before action and
    /// canExecute are called.
    /// </summary>
    public class ActionTracker : ActionTracker<object>
    {
        public ActionTracker(Func<Task> action, Func<bool> canExecute = null, Func<Exception, Task> onError = null, Func<Task> onCompleted = null)
            : base(p => action(), canExecute == null ? (Func<object, bool>)null : p => canExecute(), onError, onCompleted)
        {
        }

        /// <summary>
        /// Runs with a null parameter, which the wrapped action ignores.
        /// </summary>
        public Task Run() => Run(null);
    }
}
