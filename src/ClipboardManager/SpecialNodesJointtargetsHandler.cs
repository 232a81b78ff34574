/*
 * Handles pasting joint targets onto the joint-targets node, which sits under a targets node owned
 * by a task. Both public methods first require the paste target to be a SpecialNodeJointTargets.
 * They then apply per-item private overloads that walk up from the node to the targets node and
 * then to the task. A joint target is accepted only for its own task, or when it has no parent. A
 * copy is renamed uniquely before it is added to the task's DataDeclarations.
 */
using System;
using System.Collections.Generic;
using ValleTia.SpecialNodes;
using ValleTia.StationLogic;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport.Clipboard;

namespace ValleTia.ClipboardManager
{
    internal class SpecialNodesJointtargetsHandler : IEditAction
    {
        #region IEditAction Members

        /// <summary>
        /// Always false; Delete throws NotSupportedException.
        /// </summary>
        public bool CanDelete(List<object> objectsToDelete)
        {
            return false;
        }

        public bool CanPaste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            SpecialNodeJointTargets targetNode = pasteTarget as SpecialNodeJointTargets;
            if (targetNode == null)
            {
                return false;
            }

            foreach (PasteObjectData item in objectsToPaste)
            {
                // Items that are not RsJointTarget become null here and fail the private check.
                if (!CanPaste(item.Object as RsJointTarget, targetNode, pasteInfo.Copy))
                {
                    return false;
                }
            }

            // An empty paste list is refused even though no item failed the loop.
            return (objectsToPaste.Count > 0);
        }

        public void Delete(bool isMoving, List<object> objectsToDelete)
        {
            throw new NotSupportedException();
        }

        public void Paste(List<PasteObjectData> objectsToPaste, object pasteTarget, PasteInfo pasteInfo)
        {
            SpecialNodeJointTargets targetNode = pasteTarget as SpecialNodeJointTargets;
            if (targetNode == null)
            {
                return;
            }

            foreach (PasteObjectData item in objectsToPaste)
            {
                Paste(item.Object as RsJointTarget, targetNode, pasteInfo.Copy);
            }
        }

        #endregion

        /// <summary>
        /// Only ownership decides, and the copy flag does not change the result. Example: a joint
        /// target in task A pasted on the node under task A gives true, while one from task B gives
        /// false.
        /// </summary>
        private bool CanPaste(RsJointTarget jtgt, SpecialNodeJointTargets target, bool copy)
        {
            if (jtgt == null || target == null)
            {
                return false;
            }
            SpecialNodeTargets targets = target.Parent as SpecialNodeTargets;
            if (targets == null)
            {
                return false;
            }
            return ((targets.Parent as RsTask) == jtgt.Parent || jtgt.Parent == null);
        }

        private void Paste(RsJointTarget jtgt, SpecialNodeJointTargets target, bool copy)
        {
            if (target == null)
            {
                return;
            }
            SpecialNodeTargets targets = target.Parent as SpecialNodeTargets;
            if (targets == null)
            {
                return;
            }
            // Each step of the parent chain returns without error if it finds the wrong type, so
            // nothing is added.
            RsTask newTask = targets.Parent as RsTask;
            if (newTask == null)
            {
                return;
            }
            if (copy == true)
            {
                RsJointTarget newTgt = jtgt.Copy() as RsJointTarget;
                // The copy gets a name unique for RsJointTarget within the destination task before
                // it is added.
                newTgt.Name = NamingManager.GetUniqueNameForType(typeof(RsJointTarget), newTask);
                newTask.DataDeclarations.Add(newTgt);
            }
            else
            {
                // A move adds the same instance to the destination task's declarations.
                newTask.DataDeclarations.Add(jtgt);
            }
        }
    }
}
