using System;

namespace JalraNix.IVVaultMenu.Spawning
{
    /// <summary>
    /// The preview's life as a pure machine: idle → debounce → loading → showing/blocked.
    /// It does not spawn anything real — every game call goes through the host. Tick it
    /// once per frame; ModelsHeld and Previews count what it holds right now, the Peaks keep
    /// the worst frame.
    /// </summary>
    internal sealed class PreviewMachine
    {
        /// <summary>
        /// A model must stay selected this long before it is requested, so scrolling past models
        /// asks for none of them.
        /// </summary>
        public const int DebounceMs = 300;
        public const int LoadTimeoutMs = 3000;

        private readonly IPreviewHost _host;
        private string _selected;     // model the menu currently points at
        private string _held;         // the model a load was requested for, if any
        private bool _hasPreview;
        private int _changedAt;
        private int _loadStartedAt;

        public PreviewMachine(IPreviewHost host)
        {
            _host = host;
        }

        public PreviewState State { get; private set; }

        public int ModelsHeld
        {
            get { return _held != null ? 1 : 0; }
        }

        public int Previews
        {
            get { return _hasPreview ? 1 : 0; }
        }

        public int PeakModelsHeld { get; private set; }

        public int PeakPreviews { get; private set; }

        /// <summary>Point at another model (or none). Any change restarts the debounce.</summary>
        public void Select(string model, int now)
        {
            // Selecting the current model again, null included, does not restart the debounce.
            if (model == _selected)
                return;
            // Dropping first keeps at most one model and one preview: ModelsHeld and Previews
            // never exceed 1.
            Drop();
            _selected = model;
            _changedAt = now;
            State = model == null ? PreviewState.Idle : PreviewState.Debounce;
        }

        /// <summary>Once per frame.</summary>
        public void Update(int now)
        {
            if (State == PreviewState.Debounce)
            {
                // Selected at 1000, a tick at 1299 still waits and one at 1300 requests.
                if (now - _changedAt < DebounceMs)
                    return;
                _held = _selected;
                PeakModelsHeld = Math.Max(PeakModelsHeld, ModelsHeld);
                _loadStartedAt = now;
                State = PreviewState.Loading;
                _host.RequestModel(_held);
            }

            // Falling through from the request means a model that is already loaded can show in
            // the same frame.
            if (State != PreviewState.Loading)
                return;

            if (_host.IsModelLoaded(_held))
            {
                switch (_host.Show(_held))
                {
                    case ShowOutcome.Shown:
                        _hasPreview = true;
                        PeakPreviews = Math.Max(PeakPreviews, Previews);
                        State = PreviewState.Showing;
                        break;
                    case ShowOutcome.Blocked:
                        // nothing was created; give the model back and let the mark say why
                        ReleaseHeld();
                        State = PreviewState.Blocked;
                        break;
                    default:
                        ReleaseHeld();
                        // Clearing the selection lets the same model be selected again, starting a
                        // fresh debounce.
                        _selected = null;
                        State = PreviewState.Idle;
                        break;
                }
                return;
            }

            if (now - _loadStartedAt >= LoadTimeoutMs)
            {
                // Copied first, since ReleaseHeld clears _held before the host hears of the
                // failure.
                string requested = _held;
                ReleaseHeld();
                State = PreviewState.Blocked;
                _host.LoadFailed(requested);
            }
        }

        /// <summary>The player pressed E: the host already made the car real.</summary>
        public void Confirmed()
        {
            // No DeletePreview here: the preview became the real car.
            _hasPreview = false;
            ReleaseHeld();
            _selected = null;
            State = PreviewState.Idle;
        }

        /// <summary>The host removed the preview.</summary>
        public void PreviewLost()
        {
            // Only the bookkeeping is cleared, since the host already removed the preview.
            _hasPreview = false;
            ReleaseHeld();
            _selected = null;
            State = PreviewState.Idle;
        }

        public void Cancel()
        {
            Drop();
            _selected = null;
            State = PreviewState.Idle;
        }

        private void Drop()
        {
            if (_hasPreview)
            {
                _hasPreview = false;
                _host.DeletePreview();
            }
            ReleaseHeld();
        }

        private void ReleaseHeld()
        {
            if (_held == null)
                return;
            string model = _held;
            // Cleared before the host call, so any later release finds nothing to give back.
            _held = null;
            _host.ReleaseModel(model);
        }
    }
}
