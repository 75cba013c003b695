/*
 * Holds the selected objects in one list, setting IsSelected on each as it enters or leaves.
 * CurrentSelection hands out that list itself, so changes made through it skip IsSelected and the
 * event.
 */
using System;
using System.Collections.Generic;

namespace DiagramDesigner
{
    /// <summary>
    /// The selected items and connections of one DesignerCanvas. Keeps ISelectable.IsSelected in
    /// step and raises SelectedObjectsChanged after every change.
    /// </summary>
    public class SelectionService
    {
        private readonly List<ISelectable> currentSelection = new List<ISelectable>();

        public event EventHandler SelectedObjectsChanged;

        public List<ISelectable> CurrentSelection
        {
            get { return currentSelection; }
        }

        /// <summary>
        /// Clear raises no event, so replacing the selection raises SelectedObjectsChanged once,
        /// from AddToSelection.
        /// </summary>
        public void SelectItem(ISelectable item)
        {
            Clear();
            AddToSelection(item);
        }

        /// <summary>
        /// There is no duplicate check, so adding an object already listed puts it in twice.
        /// </summary>
        public void AddToSelection(ISelectable item)
        {
            item.IsSelected = true;
            currentSelection.Add(item);
            OnSelectedObjectsChanged();
        }

        /// <summary>
        /// The event is raised even when the object was not listed.
        /// </summary>
        public void RemoveFromSelection(ISelectable item)
        {
            item.IsSelected = false;
            currentSelection.Remove(item);
            OnSelectedObjectsChanged();
        }

        public void ClearSelection()
        {
            Clear();
            OnSelectedObjectsChanged();
        }

        public bool ContainsSelection(ISelectable item)
        {
            return currentSelection.Contains(item);
        }

        /// <summary>
        /// Raises no event; callers raise it once the change is complete.
        /// </summary>
        private void Clear()
        {
            currentSelection.ForEach(item => item.IsSelected = false);
            currentSelection.Clear();
        }

        private void OnSelectedObjectsChanged()
        {
            if (SelectedObjectsChanged != null)
                SelectedObjectsChanged(this, EventArgs.Empty);
        }
    }
}
