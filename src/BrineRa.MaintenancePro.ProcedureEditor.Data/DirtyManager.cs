/*
 * Keeps one process-wide unsaved-changes flag in static state. Setting IsDirty raises
 * IsDirtyChanged with a null sender, but only when the value actually flips. Reset clears the flag
 * through the same path.
 */
using System;

namespace BrineRa.MaintenancePro.ProcedureEditor.Data
{
    public static class DirtyManager
    {
        private static bool _isDirty;

        public static bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    OnIsDirtyChanged();
                }
            }
        }

        public static event EventHandler IsDirtyChanged;

        private static void OnIsDirtyChanged()
        {
            if (IsDirtyChanged != null)
                IsDirtyChanged(null, EventArgs.Empty);
        }

        public static void Reset()
        {
            IsDirty = false;
        }
    }
}
