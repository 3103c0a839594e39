// Part of the small replacement for the menu library (NativeUI): the delegates items raise.
namespace NativeUI
{
    public static class EventHandler
    {
        public delegate void ClickEventHandler();
        public delegate void SelectedIndexChangedEventHandler(int index);
        public delegate void CheckedChangedEventHandler(bool isChecked);
    }
}
