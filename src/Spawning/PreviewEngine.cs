/*
 * States, outcomes and host calls for a model preview, plus the marker data shown with it. The
 * host requests, checks and releases models by name, shows or deletes the preview and reports
 * failed loads, while MarkerView carries a colour, footprint, height range and reason text.
 */
namespace JalraNix.IVVaultMenu.Spawning
{
    internal enum PreviewState
    {
        Idle = 0,
        Debounce = 1,
        Loading = 2,
        Showing = 3,
        Blocked = 4,
    }

    internal enum ShowOutcome
    {
        Shown = 0,
        Blocked = 1,
        Consumed = 2,
    }

    internal interface IPreviewHost
    {
        void RequestModel(string model);
        bool IsModelLoaded(string model);
        void ReleaseModel(string model);
        ShowOutcome Show(string model);
        void DeletePreview();
        void LoadFailed(string model);
    }

    internal enum MarkerColor
    {
        Checking = 0,
        Safe = 1,
        Water = 2,
        Blocked = 3,
    }

    internal struct MarkerView
    {
        public MarkerColor Color;
        public Footprint Footprint;
        public float Z;
        public float Height;
        public string Reason;
    }
}
