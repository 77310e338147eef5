// Stand-in for the phone's main (UI) thread: one thread, a work queue, its dispatcher and timers.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using Microsoft.Maui.Dispatching;

namespace PelraNor.Device;

/// <summary>
/// The one UI thread. Work posted here runs in order. Async void methods started here report to it
/// (OperationStarted/Completed), so together with the queue and the timers it knows when the app is idle.
/// </summary>
public sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new();
    readonly Thread _thread;
    readonly Action<Exception> _onError;
    readonly Stopwatch _clock = Stopwatch.StartNew();
    int _operations, _pendingTimers, _running;
    long _lastActivity;

    public UiThread(Action<Exception> onError)
    {
        _onError = onError;
        _thread = new Thread(Loop) { Name = "UI thread", IsBackground = true };
        _thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == _thread;

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var (callback, state) in _queue.GetConsumingEnumerable())
        {
            Volatile.Write(ref _running, 1);
            try { callback(state); }
            catch (Exception e) { _onError(e); }
            Touch();
            Volatile.Write(ref _running, 0);
        }
    }

    void Touch() => Interlocked.Exchange(ref _lastActivity, _clock.ElapsedMilliseconds);

    public override void Post(SendOrPostCallback d, object state)
    {
        Touch();
        _queue.Add((d, state));
    }

    public override void Send(SendOrPostCallback d, object state)
    {
        if (IsCurrent)
        {
            d(state);
            return;
        }
        using var done = new ManualResetEventSlim();
        Exception error = null;
        Post(_ =>
        {
            try { d(state); }
            catch (Exception e) { error = e; }
            finally { done.Set(); }
        }, null);
        done.Wait();
        if (error != null)
            ExceptionDispatchInfo.Throw(error);
    }

    public override SynchronizationContext CreateCopy() => this;
    public override void OperationStarted() => Interlocked.Increment(ref _operations);
    public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

    /// <summary>Runs func on the UI thread and returns its result; its exception is rethrown here.</summary>
    public T Invoke<T>(Func<T> func)
    {
        T result = default;
        Send(_ => result = func(), null);
        return result;
    }

    /// <summary>
    /// Waits until nothing is queued or running, no async void method or timer is pending, and
    /// nothing was posted for quietMs. False on timeout.
    /// </summary>
    public bool WaitIdle(TimeSpan timeout, int quietMs = 100)
    {
        if (IsCurrent)
            throw new InvalidOperationException("WaitIdle cannot be called on the UI thread.");
        var until = _clock.Elapsed + timeout;
        while (_queue.Count > 0 || Volatile.Read(ref _running) != 0 || Volatile.Read(ref _operations) > 0
            || Volatile.Read(ref _pendingTimers) > 0
            || _clock.ElapsedMilliseconds - Interlocked.Read(ref _lastActivity) < quietMs)
        {
            if (_clock.Elapsed > until)
                return false;
            Thread.Sleep(10);
        }
        return true;
    }

    // Only the UI thread has a dispatcher, as on a phone.
    IDispatcher IDispatcherProvider.GetForCurrentThread() => IsCurrent ? this : null;

    public bool IsDispatchRequired => !IsCurrent;

    public bool Dispatch(Action action)
    {
        Post(_ => action(), null);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Interlocked.Increment(ref _pendingTimers);
        Task.Delay(delay).ContinueWith(_ =>
        {
            Post(_ => action(), null);
            Interlocked.Decrement(ref _pendingTimers);
        });
        return true;
    }

    public IDispatcherTimer CreateTimer() => new UiTimer(this);

    /// <summary>Ticks on the UI thread. Pending until its first tick, so a repeating timer does not keep the phone busy.</summary>
    sealed class UiTimer : IDispatcherTimer
    {
        readonly UiThread _ui;
        readonly Timer _timer;
        bool _pending;

        public UiTimer(UiThread ui)
        {
            _ui = ui;
            _timer = new Timer(_ => _ui.Post(_ => Fire(), null));
        }

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            if (IsRunning)
                return;
            IsRunning = true;
            SetPending(true);
            _timer.Change(Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            IsRunning = false;
            SetPending(false);
            _timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        void Fire()
        {
            if (!IsRunning)
                return;
            if (!IsRepeating)
                Stop();
            try { Tick?.Invoke(this, EventArgs.Empty); }
            finally { SetPending(false); }
        }

        void SetPending(bool pending)
        {
            if (pending == _pending)
                return;
            _pending = pending;
            Interlocked.Add(ref _ui._pendingTimers, pending ? 1 : -1);
        }
    }
}
