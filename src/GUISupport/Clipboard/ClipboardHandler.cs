using System;
using System.Collections.Generic;
using System.Linq;
using ABB.Robotics.RobotStudio;

namespace ValleTia.GUISupport.Clipboard
{
    /// <summary>
    /// The application's object clipboard and the registry of edit actions per object type.
    /// Cut objects stay where they are, marked as cut, until they are pasted (moved, i.e. added
    /// under a parent again), deleted, or the clipboard gets other objects; ObjectCut is raised
    /// (sender = the object) whenever an object's cut mark changes. Paste actions are looked up
    /// by the paste target's type, delete actions by the deleted object's type.
    /// </summary>
    public static class ClipboardHandler
    {
        private static readonly Dictionary<Type, IEditAction> s_actions = new Dictionary<Type, IEditAction>();
        private static readonly List<PasteObjectData> s_clipboard = new List<PasteObjectData>();
        private static readonly HashSet<object> s_cut = new HashSet<object>();

        static ClipboardHandler()
        {
            ProjectObject.ProjectObjectChanged += ProjectObject_ProjectObjectChanged;
        }

        public static event EventHandler ObjectCut;

        /// <summary>
        /// True when the clipboard holds cut objects: pasting them moves them.
        /// </summary>
        public static bool ClipboardKeepsObjects { get; private set; }

        public static void RegisterAction(Type type, IEditAction action)
        {
            s_actions[type] = action;
        }

        public static bool IsEditActionRegistered(object obj)
        {
            return GetAction(obj) != null;
        }

        /// <summary>
        /// The action registered for the object's type or, failing that, its nearest base type.
        /// </summary>
        internal static IEditAction GetAction(object obj)
        {
            if (obj == null)
                return null;
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                IEditAction action;
                if (s_actions.TryGetValue(type, out action))
                    return action;
            }
            return null;
        }

        public static bool IsCut(object obj)
        {
            return obj != null && s_cut.Contains(obj);
        }

        public static PasteObjectData[] GetClipboardObjects()
        {
            return s_clipboard.ToArray();
        }

        /// <summary>
        /// An object with an edit action may be cut when the action would let it be removed;
        /// other project objects are left to the edit handler's own rules.
        /// </summary>
        public static bool CanCutObject(object obj)
        {
            if (obj == null)
                return false;
            IEditAction action = GetAction(obj);
            return action != null ? action.CanDelete(new List<object> { obj }) : obj is ProjectObject;
        }

        public static bool CanCopyObject(object obj)
        {
            return obj != null && (GetAction(obj) != null || obj is ProjectObject);
        }

        public static bool CanDeleteObject(object obj)
        {
            IEditAction action = GetAction(obj);
            return action != null && action.CanDelete(new List<object> { obj });
        }

        public static void CutSelectionAndMoveToClipboard(IEnumerable<object> selection)
        {
            SetClipboard(selection, true);
        }

        public static void CopySelectionAndMoveToClipboard(IEnumerable<object> selection)
        {
            SetClipboard(selection, false);
        }

        /// <summary>
        /// Pasting is decided by the action registered for the paste target's type.
        /// </summary>
        public static bool CanPaste(PasteObjectData objectToPaste, object target, PasteInfo pasteInfo)
        {
            IEditAction action = GetAction(target);
            return action != null && objectToPaste != null && action.CanPaste(new List<PasteObjectData> { objectToPaste }, target, pasteInfo);
        }

        public static void PasteObject(PasteObjectData objectToPaste, object target, PasteInfo pasteInfo)
        {
            IEditAction action = GetAction(target);
            if (action != null)
                action.Paste(new List<PasteObjectData> { objectToPaste }, target, pasteInfo);
            if (pasteInfo.FromClipboard && !pasteInfo.Copy)
                Forget(objectToPaste.Object);
        }

        /// <summary>
        /// Pastes the clipboard through the registered actions, when every object has one and
        /// every action accepts its objects. False (nothing done) otherwise.
        /// </summary>
        public static bool TryPasteClipboard(object target, PasteInfo pasteInfo)
        {
            PasteObjectData[] objects = GetClipboardObjects();
            if (!TryPaste(objects, target, pasteInfo))
                return false;
            if (!pasteInfo.Copy)
            {
                foreach (PasteObjectData pod in objects)
                    Forget(pod.Object);
            }
            return true;
        }

        public static bool TryMoveObjects(object[] objects, object target)
        {
            return TryPaste(objects.Select(o => new PasteObjectData(o, ParentOf(o))).ToArray(), target, new PasteInfo(false, false));
        }

        public static bool TryCopyObjects(object[] objects, object target)
        {
            return TryPaste(objects.Select(o => new PasteObjectData(o, ParentOf(o))).ToArray(), target, new PasteInfo(true, false));
        }

        /// <summary>
        /// Deletes the objects through their actions, one call per action; objects without an
        /// action are left alone.
        /// </summary>
        public static void Delete(bool isMoving, List<object> objects)
        {
            foreach (var group in objects.Where(o => GetAction(o) != null).GroupBy(GetAction).ToList())
            {
                group.Key.Delete(isMoving, group.ToList());
                foreach (object obj in group)
                    Forget(obj);
            }
        }

        public static void RemoveObject(bool isMoving, object obj)
        {
            IEditAction action = GetAction(obj);
            if (action != null)
                action.Delete(isMoving, new List<object> { obj });
            Forget(obj);
        }

        /// <summary>
        /// Asks the user to confirm deleting the selection.
        /// </summary>
        public static bool AcknowledgeDelete()
        {
            return ShellTaskDialog.ShowQuestionYesNo("Do you want to delete the selected objects?") == System.Windows.Forms.DialogResult.Yes;
        }

        /// <summary>
        /// Pastes the objects through the target's action when it accepts all of them.
        /// </summary>
        private static bool TryPaste(PasteObjectData[] objects, object target, PasteInfo pasteInfo)
        {
            IEditAction action = GetAction(target);
            if (action == null || objects.Length == 0)
                return false;

            List<PasteObjectData> list = objects.ToList();
            if (!action.CanPaste(list, target, pasteInfo))
                return false;
            action.Paste(list, target, pasteInfo);
            return true;
        }

        private static void SetClipboard(IEnumerable<object> selection, bool cut)
        {
            if (selection == null)
                return;

            List<object> objects = selection.Where(o => o != null).Distinct().ToList();
            object[] uncut = s_cut.ToArray();
            s_cut.Clear();
            s_clipboard.Clear();
            s_clipboard.AddRange(objects.Select(o => new PasteObjectData(o, ParentOf(o))));
            ClipboardKeepsObjects = cut;

            foreach (object obj in uncut)
                OnObjectCut(obj);
            if (cut)
            {
                foreach (object obj in objects)
                {
                    s_cut.Add(obj);
                    OnObjectCut(obj);
                }
            }
        }

        /// <summary>
        /// Takes a moved or deleted object off the clipboard and clears its cut mark.
        /// </summary>
        private static void Forget(object obj)
        {
            s_clipboard.RemoveAll(pod => Equals(pod.Object, obj));
            if (s_clipboard.Count == 0)
                ClipboardKeepsObjects = false;
            if (s_cut.Remove(obj))
                OnObjectCut(obj);
        }

        private static void ProjectObject_ProjectObjectChanged(object sender, ProjectObjectChangedEventArgs e)
        {
            if (e.ChangeType == ProjectObjectChangeType.AddChild && s_cut.Contains(e.ChangedObject))
                Forget(e.ChangedObject);
        }

        private static object ParentOf(object obj)
        {
            ProjectObject po = obj as ProjectObject;
            return po != null ? po.Parent : null;
        }

        private static void OnObjectCut(object obj)
        {
            EventHandler handler = ObjectCut;
            if (handler != null)
                handler(obj, EventArgs.Empty);
        }
    }
}
