/*
 * Builds the browser tree for a station's controllers, tasks, targets, work objects, paths and
 * instructions. It inserts cached grouping nodes between tasks and their contents, and
 * GetNodeParent and GetNodeChildren map each object to its place in the tree in matching ways. The
 * constructor subscribes to three static events and Dispose removes those handlers. Change
 * notifications invalidate the affected nodes, and rob target edits are collected in a set and
 * handled on the next idle pass. The class also supplies node text, tooltips, icons, overlays,
 * bold state, undoable renaming and drag-and-drop rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ABB.Robotics.RobotStudio.UI;
using ValleTia.ClipboardManager;
using ValleTia.Controller;
using ValleTia.ElementCommands;
using ValleTia.GUISupport;
using ValleTia.SpecialNodes;
using ValleTia.StationLogic;
using RobotStudio.API.Internal;
using RobotStudio.Services.Rapid.Language;

namespace ValleTia.ProjectBrowser
{
	using ProjectBrowser = ValleTia.StationManagement.Browsers.ProjectBrowser;

	/// <summary>
	/// Each grouping node is created once per key and kept in one of the dictionaries below.
	/// Repeated lookups therefore return the same instance, so parent lookups, child lists and
	/// invalidation calls all refer to the node the tree already holds.
	/// </summary>
	internal class PathTreeModel : StationTreeModel, IDisposable
	{
		/// <summary>
		/// Keyed by the targets node of a task rather than by the task itself, so lookups must go
		/// through GetSpecialNodeTargets first.
		/// </summary>
		Dictionary<SpecialNodeTargets, SpecialNodeJointTargets> _specialNodeJointTargetsTable;
		Dictionary<Station, SpecialNodeDefaultElements> _specialNodeDefaultElements;
		/// <summary>
		/// Holds one object-frame node per work object. The node name is set from the work object
		/// name at creation and rewritten in SetNodeText on rename.
		/// </summary>
		Dictionary<RsWorkObject, SpecialNodeWobjObjectFrame> _specialNodeWobjOFrame;
		/// <summary>
		/// This table and the next two hold one grouping node per task. Nothing in this class
		/// removes entries, so nodes stay cached for the model's lifetime.
		/// </summary>
		Dictionary<RsTask, SpecialNodeTargets> _specialNodeTargetsTable;
		Dictionary<RsTask, SpecialNodePaths> _specialNodePathsTable;
		Dictionary<RsTask, SpecialNodeDataDeclarations> _specialNodeDataDeclarationsTable;
		/// <summary>
		/// Holds the rob targets modified since the last idle pass. As a set, it processes a target
		/// edited several times in one burst only once in UIEnvironment_Idle.
		/// </summary>
		HashSet<RsRobTarget> _changedRobTargets = new HashSet<RsRobTarget>();

		/// <summary>
		/// The three handlers attached here are on static events, so the model stays referenced by
		/// them until Dispose detaches the same handlers.
		/// </summary>
		public PathTreeModel(Station stn)
			: base(stn)
		{
			_specialNodeJointTargetsTable = new Dictionary<SpecialNodeTargets, SpecialNodeJointTargets>();
			_specialNodeDefaultElements = new Dictionary<Station, SpecialNodeDefaultElements>();
			_specialNodeWobjOFrame = new Dictionary<RsWorkObject, SpecialNodeWobjObjectFrame>();
			_specialNodeTargetsTable = new Dictionary<RsTask, SpecialNodeTargets>();
			_specialNodePathsTable = new Dictionary<RsTask, SpecialNodePaths>();
			_specialNodeDataDeclarationsTable = new Dictionary<RsTask, SpecialNodeDataDeclarations>();
			RsTarget.WorkObjectChanged += RsTarget_WorkObjectChanged;
			UIEnvironment.Idle += UIEnvironment_Idle;
			Simulator.ActiveConfigurationChanged += Simulator_ActiveConfigurationChanged;
		}


		#region IDisposable Members

		/// <summary>
		/// Base disposal runs first, then the static handlers are removed. The grouping-node caches
		/// are left as they are.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			RsTarget.WorkObjectChanged -= RsTarget_WorkObjectChanged;
			UIEnvironment.Idle -= UIEnvironment_Idle;
			Simulator.ActiveConfigurationChanged -= Simulator_ActiveConfigurationChanged;
		}

		#endregion

		/// <summary>
		/// When the active simulation configuration changes, every task of every controller in the
		/// active station is invalidated. With no active station nothing happens.
		/// </summary>
		private void Simulator_ActiveConfigurationChanged(object sender, EventArgs e)
		{
			var activeStation = Station.ActiveStation;
			if (activeStation != null)
			{
				// SelectMany flattens the task lists of all controllers into one sequence.
				var allTasks = activeStation.Irc5Controllers.SelectMany((ctrl) => ctrl.Tasks);
				foreach (RsTask task in allTasks)
					InvalidateNode(task);
			}
		}

		/// <summary>
		/// Runs the deferred part of rob target updates. For each collected rob target owned by a
		/// task, the helper finds that task's instructions whose arguments use the target's name,
		/// and each one is invalidated. Rob targets not owned by a task are skipped.
		/// </summary>
		private void UIEnvironment_Idle(object sender, EventArgs e)
		{
			if (_changedRobTargets.Count > 0)
			{
				FindInstructionsByArgumentValueHelper helper = new FindInstructionsByArgumentValueHelper();
				foreach (RsRobTarget target in _changedRobTargets)
				{
					var task = target.Parent as RsTask;
					if (task != null)
					{
						foreach (var instruction in helper.GetInstructions(task, target.Name))
						{
							InvalidateNode(instruction);
						}
					}
				}
				// Clearing after the loop means later idle passes return at once until
				// OnProjectObjectChanged adds another modified rob target.
				_changedRobTargets.Clear();
			}
		}


		/// <summary>
		/// A target moved from one work object to another appears under a different frame node,
		/// because GetNodeParent places targets under the frame of their work object. The children
		/// of both the old and the new frame node are therefore refreshed.
		/// </summary>
		private void RsTarget_WorkObjectChanged(object sender, ProjectObjectPropertyChangedEventArgs e)
		{
			RsWorkObject oldWorkObject = e.OldValue as RsWorkObject;
			RsWorkObject newWorkObject = e.NewValue as RsWorkObject;

			if (oldWorkObject != null)
			{
				// GetSpecialNodeWobjObjectFrame creates the node if it is missing, so for a
				// non-null work object a node is always returned.
				SpecialNodeWobjObjectFrame node = GetSpecialNodeWobjObjectFrame(oldWorkObject);
				if (node != null)
					InvalidateNodeChildren(node);
			}
			if (newWorkObject != null)
			{
				SpecialNodeWobjObjectFrame node = GetSpecialNodeWobjObjectFrame(newWorkObject);
				if (node != null)
					InvalidateNodeChildren(node);
			}

			//Update all move instructions
			if (newWorkObject != null && oldWorkObject != null)
			{
				// Move instructions are renamed from the old work object name to the new one only
				// when both exist and the sender is a target. A target whose parent is not a task
				// passes null as the task.
				RsTarget target = sender as RsTarget;
				if (target != null)
				{
					NamingManager.UpdateAllMoveInstructionsWobjChanged(target.Parent as RsTask, target.RobTarget, oldWorkObject.Name, newWorkObject.Name);
				}
			}
		}


		/// <summary>
		/// Base handling runs first. The switch then refreshes the grouping nodes tied to the
		/// changed object. Any exception is logged and swallowed, so a failed refresh does not
		/// propagate out of the change notification.
		/// </summary>
		protected override void OnProjectObjectChanged(ProjectObjectChangedEventArgs e)
		{
			base.OnProjectObjectChanged(e);
			try
			{
				switch (e.ChangeType)
				{
					// A task added as a child gets all four of its grouping nodes refreshed. The
					// getters create any node that does not exist yet.
					case ProjectObjectChangeType.AddChild:
						if (e.ChangedObject is RsTask)
						{
							var child = e.ChangedObject as RsTask;
							InvalidateNodeChildren(GetSpecialNodeDataDeclarations(child));
							InvalidateNodeChildren(GetSpecialNodePaths(child));
							InvalidateNodeChildren(GetSpecialNodeTargets(child));
							// The joint-targets node is keyed by the targets node, hence the
							// nested lookup.
							InvalidateNodeChildren(GetSpecialNodeJointTargets(GetSpecialNodeTargets(child)));
						}
						else if (e.ChangedObject is Station)
						{
							Station stn = e.ChangedObject as Station;
							var node = GetSpecialNodeDefaultElements(stn);
							if (node != null)
								InvalidateNodeChildren(node);
						}
						break;

					// On removal only three grouping nodes are refreshed; the joint-targets node
					// is not.
					case ProjectObjectChangeType.Remove:
						if (e.ChangedObject is RsTask)
						{
							var child = e.ChangedObject as RsTask;
							InvalidateNodeChildren(GetSpecialNodeDataDeclarations(child));
							InvalidateNodeChildren(GetSpecialNodePaths(child));
							InvalidateNodeChildren(GetSpecialNodeTargets(child));
						}
						break;

					// A renamed task is listed under the station-elements node when the station
					// owns it, so that node of the active station is refreshed. This uses the
					// active station, not the task's own parent.
					case ProjectObjectChangeType.Rename:
						if (e.ChangedObject is RsTask)
						{
							Station stn = Station.ActiveStation;
							if (stn != null)
							{
								var node = GetSpecialNodeDefaultElements(stn);
								if (node != null)
									InvalidateNodeChildren(node);
							}
						}
						else if (e.ChangedObject is RsTarget)
						{
							// A renamed target is shown under its work object's frame node, so
							// that frame's children are refreshed. With no work object the getter
							// returns null and nothing happens.
							RsTarget target = e.ChangedObject as RsTarget;
							RsWorkObject wobj = target.WorkObject;
							var node = GetSpecialNodeWobjObjectFrame(wobj);
							if (node != null)
								InvalidateNodeChildren(node);
						}
						break;

					case ProjectObjectChangeType.Modify:
						if (e.ChangedObject is RsWorkObject)
						{
							// The frame node itself, not its children, is invalidated because its
							// text is built from the work object name.
							RsWorkObject wobj = e.ChangedObject as RsWorkObject;
							var node = GetSpecialNodeWobjObjectFrame(wobj);
							if (node != null)
								InvalidateNode(node);
						}
						else if (e.ChangedObject is RsIrc5Controller)
						{
							// A controller change refreshes the station-elements node of the
							// active station, both the node itself and its children.
							var stn = Station.ActiveStation;
							if (stn != null)
							{
								var node = GetSpecialNodeDefaultElements(stn);
								if (node != null)
								{
									InvalidateNode(node);
									InvalidateNodeChildren(node);
								}

							}
						}
						else if (e.ChangedObject is RsTarget)
						{
							// A modified target invalidates the children of the frame node it sits
							// under, as in the rename case.
							RsWorkObject wobj = (e.ChangedObject as RsTarget).WorkObject;
							var node = GetSpecialNodeWobjObjectFrame(wobj);
							if (node != null)
								InvalidateNodeChildren(node);
						}
						else if (
							//when the station layout is updated we need to update the task node as well as the station node
							(e.ChangedObject is RsTask) ||
							(e.ChangedObject is Station))
						{
							InvalidateNodeChildren(e.ChangedObject);
						}
						else if ((e.ChangedObject is RsRobTarget) &&
							(e.ChangedObject.Parent is RsTask))
						{
							// Targets that reference this rob target are redrawn immediately.
							// Instructions that use it by name are found later on the idle pass
							// through _changedRobTargets, which keeps that search out of the
							// notification.
							RsRobTarget rt = e.ChangedObject as RsRobTarget;
							RsTask task = (rt.Parent as RsTask);
							foreach (RsTarget target in task.FindTargetsByRobTarget(rt))
							{
								InvalidateNode(target);
							}
							_changedRobTargets.Add(rt);

						}
						else if ((e.ChangedObject is RsInstructionArgument) &&
							(e.ChangedObject.Parent is RsInstruction))
						{
							// An instruction's tooltip and overlay are built from its arguments,
							// so an argument change redraws the owning instruction.
							InvalidateNode(e.ChangedObject.Parent);
						}
						else if (e.ChangedObject is TaskSimulationConfiguration)
						{
							// A change to a task's simulation configuration invalidates every path
							// procedure of that task. A configuration without a task is ignored.
							var taskSimConf = e.ChangedObject as TaskSimulationConfiguration;
							if (taskSimConf.Task != null)
							{
								foreach (var pathProc in taskSimConf.Task.PathProcedures)
								{
									InvalidateNode(pathProc);
								}
							}
						}
						break;

				}
			}
			catch (Exception err)
			{
				ApplicationLogger.LogException(err, false);
			}
		}

		/// <summary>
		/// Returns the tree parent of an object by sending objects into the grouping nodes: a
		/// target goes to its work object's frame, a path procedure to Paths, tool data to data
		/// declarations, a work object to Targets and a joint target to the joint-targets node.
		/// Objects above the station return null.
		/// </summary>
		protected override object GetNodeParent(object obj)
		{
			if (obj is SpecialNodeBase)
				return (obj as SpecialNodeBase).Parent;

			else if (obj is RsIrc5Controller)
				return (obj as RsIrc5Controller).Parent;

			else if (obj is Station)
				return (obj as Station).Parent;

			else if (obj is RsTask)
			{
				// Unlike other contexts, Path tasks have the station as owner, so we need to
				// return the special node as parent instead of the task.
				RsTask task = obj as RsTask;
				// Tasks owned directly by the station are placed under the station-elements node
				// instead of under the station.
				if (task.Parent is Station)
					return GetSpecialNodeDefaultElements(task.Parent as Station);
				else
					return task.Parent;
			}

			else if (obj is RsTarget)
			{
				// The parent follows the target's current work object, which is why a work object
				// change must refresh both frames.
				RsTarget target = (RsTarget)obj;
				return GetSpecialNodeWobjObjectFrame(target.WorkObject);
			}

			else if (obj is RsPathProcedure)
			{
				// This is a direct cast, so a path procedure whose parent is not a task throws
				// here. Tool data below does the same.
				RsTask task = (RsTask)((RsPathProcedure)obj).Parent;
				return GetSpecialNodePaths(task);
			}

			else if (obj is RsToolData)
			{
				RsTask task = (RsTask)((RsToolData)obj).Parent;
				return GetSpecialNodeDataDeclarations(task);
			}

			else if (obj is RsInstruction)
				return (obj as RsInstruction).Parent;

			else if (obj is RsWorkObject)
			{
				// This is an as cast, so a work object outside a task yields a null task, and
				// GetSpecialNodeTargets then returns a null parent.
				RsTask task = ((RsWorkObject)obj).Parent as RsTask;
				return GetSpecialNodeTargets(task);
			}

			else if (obj is RsJointTarget)
			{
				RsTask task = ((RsJointTarget)obj).Parent as RsTask;
				// When the task is null, both getters pass null along and the result is null.
				return GetSpecialNodeJointTargets(GetSpecialNodeTargets(task));
			}

			else
				// We don't care about nodes before special nodes/station
				return null;
		}
		/// <summary>
		/// Mirrors GetNodeParent from the other side. A null object is the root, whose only child
		/// is the station in _station.
		/// </summary>
		protected override IEnumerable<object> GetNodeChildren(object obj)
		{
			if (obj == null)
				return new object[] { _station };

			else if (obj is Station)
			{
				Station stn = (Station)obj;

				// The station-elements node always comes first, followed by the visible
				// controllers sorted by display name with the natural-order sorter.
				List<object> coll = new List<object>() { GetSpecialNodeDefaultElements(stn) };
				coll.AddRange(GetUIVisibleObjects(stn.Irc5Controllers.OrderBy(o => o.DisplayName, UIServices.NaturalOrderSorter)));
				return coll;
			}

			else if (obj is RsIrc5Controller)
			{
				RsIrc5Controller ctrl = (RsIrc5Controller)obj;
				return GetUIVisibleObjects(ctrl.Tasks);
			}

			else if (obj is RsTask)
			{
				RsTask task = (RsTask)obj;
				SpecialNodeDataDeclarations dataDeclarationsNode = GetSpecialNodeDataDeclarations(task);
				SpecialNodeTargets targetsNode = GetSpecialNodeTargets(task);
				SpecialNodePaths pathsNode = GetSpecialNodePaths(task);

				// Every task shows exactly these three grouping nodes, in this fixed order,
				// whether or not they have content.
				return new object[] { dataDeclarationsNode, targetsNode, pathsNode };
			}

			else if (obj is RsWorkObject)
			{
				RsWorkObject wobj = (RsWorkObject)obj;
				SpecialNodeWobjObjectFrame objectFrameNode = GetSpecialNodeWobjObjectFrame(wobj);

				// A work object always has a single child, its object-frame node, which matches
				// HasNodeChildren returning true.
				return new object[] { objectFrameNode };
			}

			else if (obj is RsPathProcedure)
				return ((RsPathProcedure)obj).Instructions.ToArray();

			else if (obj is SpecialNodeTargets)
			{
				// The joint-targets node is added first, and only when the task declares at least
				// one RsJointTarget. The targets node's own visible children follow.
				var targetsNode = (SpecialNodeTargets)obj;
				RsTask task = targetsNode.Parent as RsTask;

				var children = new List<object>();
				if (task.FindDataDeclarationsByType(typeof(RsJointTarget)).Any())
				{
					children.Add(GetSpecialNodeJointTargets(targetsNode));
				}
				children.AddRange(GetUIVisibleObjects(targetsNode.GetNodeChildren()));
				return children;
			}
			else if (obj is SpecialNodeBase)
				//special nodes
				return GetUIVisibleObjects(((SpecialNodeBase)obj).GetNodeChildren());

			else
				return Enumerable.Empty<object>();
		}

		/// <summary>
		/// Gives expander state without building children. Station, task and work object always
		/// return true because they always produce grouping nodes, and a controller with zero tasks
		/// returns false. Unhandled types fall back to the base class.
		/// </summary>
		protected override bool HasNodeChildren(object obj)
		{
			if (obj is Station)
				// The station always has special nodes as children
				return true;

			else if (obj is RsIrc5Controller)
				return ((RsIrc5Controller)obj).Tasks.Count > 0;

			else if (obj is RsTask)
				return true;

			else if (obj is SpecialNodeBase)
				return ((SpecialNodeBase)obj).HasNodeChildren();

			else if (obj is RsPathProcedure)
				return ((RsPathProcedure)obj).Instructions.Count > 0;

			else if (obj is RsWorkObject)
				return true; // Object frame node

			else
				return base.HasNodeChildren(obj);
		}

		/// <summary>
		/// Type-specific tooltips apply only to project objects that have a parent. A parentless
		/// station shows its file path, other parentless objects show ToString, and anything that
		/// is not a project object goes to the base class.
		/// </summary>
		protected override string GetNodeToolTip(object obj)
		{
			ProjectObject pObj = obj as ProjectObject;
			if (pObj != null)
			{
				ProjectObject parent = pObj.Parent;
				if (parent != null)
				{
					if (obj is RsIrc5Controller)
					{
						var ctrl = (RsIrc5Controller)obj;
						return String.Format(ProjectBrowser.TOOLTIP_SYSTEM_PATH, ctrl.SystemPath);
					}
					else if (obj is RsTarget)
					{
						RsTarget target = (RsTarget)obj;
						RsRobTarget robTarget = target.RobTarget;
						RsWorkObject wObj = target.WorkObject;

						string tooltip;

						if (robTarget != null && wObj != null)
						{
							// A "LOCAL " prefix marks declarations with local scope.
							string localModifier = robTarget.Local ? "LOCAL " : string.Empty;

							// The form is "name <task/module/robtarget, wobj>" with the task
							// segment taken from the rob target parent's ToString. For example,
							// target Target_10 using rob target Target_10 in Module1 and wobj0
							// gives "Target_10 <…/Module1/Target_10, wobj0>".
							tooltip = String.Format("{0}{1} <{2}/{3}/{4}", localModifier, target.Name, robTarget.Parent.ToString(), robTarget.ModuleName, robTarget.Name);
							// The name "wobj0" is matched without regard to case and is shown by
							// name alone. Any other work object is shown as parent/module/name.
							tooltip += (String.Compare(wObj.Name, "wobj0", StringComparison.OrdinalIgnoreCase) == 0) ? String.Format(", {0}>", wObj.Name) :
								String.Format(", {0}/{1}/{2}>", wObj.Parent.ToString(), wObj.ModuleName, wObj.Name);
						}
						else
						{
							// Without a rob target or work object the text is "parent/target", and
							// an empty parent display name yields "/Target_10".
							tooltip = (string.IsNullOrEmpty(parent.DisplayName) ? string.Empty : parent.DisplayName) + "/";
							tooltip += target.DisplayName;
						}
						// Only NoSolutions and NotVerified add a line. A verified status, or any
						// other value, leaves the tooltip unchanged.
						ConfigurationStatus status = GetConfigurationStatus(target);

						if (status != ConfigurationStatus.Verified)
							return tooltip + GetConfigurationStatusToolTipText(status);
						else
							return tooltip;
					}
					else if (obj is RsWorkObject)
					{
						RsWorkObject wobj = (RsWorkObject)obj;
						// The attachment description is appended after the path and is empty when
						// the work object is neither attached nor moved.
						string attachedToText = GetAttachedToText(wobj);
						string localModifier = wobj.Local ? "LOCAL " : string.Empty;

						// Like wobj0 in the target branch, a work object named wobj0 in any case
						// shows just its name, with no LOCAL prefix or attachment text.
						if (String.Compare(wobj.Name, "wobj0", StringComparison.OrdinalIgnoreCase) != 0)
							return String.Format("{0}{1}/{2}/{3} {4}",
								localModifier, wobj.Parent.ToString(), wobj.ModuleName, wobj.Name, attachedToText);
						else
							return String.Format("{0}",
								wobj.Name);
					}
					else if (obj is RsToolData)
					{
						RsToolData tooldata = (RsToolData)obj;
						string localModifier = tooldata.Local ? "LOCAL " : string.Empty;
						// "tool0", compared without regard to case, is likewise shown by name
						// alone.
						if (String.Compare(tooldata.Name, "tool0", StringComparison.OrdinalIgnoreCase) != 0)
							return String.Format("{0}{1}/{2}/{3}",
								localModifier, tooldata.Parent.ToString(), tooldata.ModuleName, tooldata.Name);
						else
							return String.Format("{0}",
								tooldata.Name);
					}
					else if (obj is RsDataDeclaration)
					{
						RsDataDeclaration decl = (RsDataDeclaration)obj;
						string localModifier = decl.Local ? "LOCAL " : string.Empty;
						return String.Format("{0}{1}/{2}/{3}",
							localModifier, decl.Parent.ToString(), decl.ModuleName, decl.Name);
					}
					else if (obj is RsPathProcedure)
					{
						RsPathProcedure proc = (RsPathProcedure)obj;
						string localModifier = proc.Local ? "LOCAL " : string.Empty;
						// proc.Parent is formatted directly, so its ToString supplies the first
						// path segment.
						return String.Format("{0}{1}/{2}/{3}",
							localModifier, proc.Parent, proc.ModuleName, proc.Name);
					}
					else if (obj is RsInstruction)
					{
						RsInstruction instr = (RsInstruction)obj;
						// Starts from the instruction name and appends the formatted argument list
						// when arguments exist.
						string tooltip = instr.Name;
						if (instr.InstructionArguments != null) tooltip = tooltip + " " + ArgumentListFormatter.GetFormattedArgumentList(instr, null);

						if (obj is RsMoveInstruction)
						{
							bool diffModule;
							string argName;
							string wobjNotFound;
							// Runs the same module and work object checks that GetNodeImageOverlay
							// uses, so the tooltip explains the overlay icon.
							ConfigurationStatus cfgStatus = GetConfigurationAndModuleStatus(obj as RsMoveInstruction, out diffModule, out argName, out wobjNotFound);

							if (diffModule)
							{
								tooltip = tooltip + Environment.NewLine + String.Format(ProjectBrowser.TOOLTIP_DIFFERENT_MODULE, argName);
							}
							// A missing work object replaces the configuration line, but a
							// different-module line added just above can still appear with it.
							if (wobjNotFound != null)
							{
								tooltip = tooltip + Environment.NewLine + String.Format(ProjectBrowser.WorkobjectNotFound, wobjNotFound);
							}
							else if (cfgStatus != ConfigurationStatus.Verified)
							{
								tooltip = tooltip + GetConfigurationStatusToolTipText(cfgStatus);
							}
							return tooltip;
						}
						else if (obj is RsActionInstruction)
						{
							// Each trigger-validity flag that is set adds its own line, so several
							// flags produce several lines.
							var trigVal = (obj as RsActionInstruction).TrigValidity;

							if (trigVal.HasFlag(TrigValidity.TrigPlaneOutsidePath))
							{
								tooltip = tooltip + Environment.NewLine + ProjectBrowser.TrigPlaneOutsidePath;
							}
							if (trigVal.HasFlag(TrigValidity.TrigPlaneInsideZone))
							{
								tooltip = tooltip + Environment.NewLine + ProjectBrowser.TrigPlaneInsideZone;
							}
							if (trigVal.HasFlag(TrigValidity.TrigPlaneUnfitAxis))
							{
								tooltip = tooltip + Environment.NewLine + ProjectBrowser.TrigPlaneUnfitAxis;
							}
						}
						return tooltip;
					}
					else if (obj is RsTask)
					{
						// A head reorientator lists both its mechanism and the external axes, as
						// in "T1 <Head, Track>". Other mechanisms show the external axes instead
						// of the mechanism name, as in "T1 <Track>", and show the mechanism only
						// when there are no external axes.
						RsTask task = obj as RsTask;
						Mechanism mech = task.Mechanism;
						if (mech != null)
						{
							string externalAxes = GetExternalAxisNames(task);
							if (mech.MechanismType == MechanismType.HeadReorientator)
							{
								if (externalAxes == string.Empty)
									return string.Format("{0} <{1}>", task.Name, mech.Name);
								else
									return string.Format("{0} <{1}, {2}>", task.Name, mech.Name, externalAxes);
							}
							else
							{
								if (externalAxes == string.Empty)
									return string.Format("{0} <{1}>", task.Name, mech.Name);
								else
									return string.Format("{0} <{1}>", task.Name, externalAxes);
							}
						}
						else
						{
							return task.Name;
						}
					}
					else
					{
						return pObj.Name;
					}
				}
				else if (pObj is Station)
				{
					// A station without a parent shows its full file path, or an empty string
					// while it has no file.
					Station stn = pObj as Station;
					return stn.FileInfo == null ? string.Empty : stn.FileInfo.FullName;
				}
				else
				{
					return pObj.ToString();
				}
			}
			else
				return base.GetNodeToolTip(obj);
		}

		/// <summary>
		/// Returns the key that selects the context menu. The station has a fixed key, and an
		/// action instruction named exactly "SetBrush" (case-sensitive) gets its own key.
		/// Everything else uses the base class.
		/// </summary>
		public override object GetSelectionTypeForObject(object obj)
		{
			if (obj is Station)
			{
				return "ContextMenuStationElementBrowser";
			}
			if ((obj is RsActionInstruction) && (((RsActionInstruction)obj).Name == "SetBrush"))
			{
				return "RsActionInstructionWithGfx";
			}
			return base.GetSelectionTypeForObject(obj);
		}

		/// <summary>
		/// Active objects, as decided by IsActive, are drawn bold.
		/// </summary>
		protected override System.Windows.FontWeight GetNodeFontWeight(object obj)
		{
			if (IsActive(obj))
				return System.Windows.FontWeights.Bold;
			else
				return base.GetNodeFontWeight(obj);
		}

		/// <summary>
		/// True only for the active task of the active station, or for that task's active work
		/// object, tool or path procedure. With no active station, or for any other type, it
		/// returns false.
		/// </summary>
		private bool IsActive(object obj)
		{
			if (obj == null)
				return false;

			Station activeStn = Station.ActiveStation;
			if (activeStn == null)
				return false;

			if (obj is RsTask)
			{
				return activeStn.ActiveTask != null && activeStn.ActiveTask == obj;
			}
			else if (obj is RsWorkObject)
			{
				RsTask activeTask = activeStn.ActiveTask;
				return (activeTask != null && activeTask.ActiveWorkObject == obj);
			}
			else if (obj is RsToolData)
			{
				RsTask activeTask = activeStn.ActiveTask;
				return (activeTask != null && activeTask.ActiveTool == obj);
			}
			else if (obj is RsPathProcedure)
			{
				RsTask activeTask = activeStn.ActiveTask;
				return (activeTask != null && activeTask.ActivePathProcedure == obj);
			}
			return false;
		}


		/// <summary>
		/// Each result starts with a newline so callers can concatenate it directly. Statuses other
		/// than the two listed map to an empty string.
		/// </summary>
		private string GetConfigurationStatusToolTipText(ConfigurationStatus cfg_status)
		{
			switch (cfg_status)
			{
				case ConfigurationStatus.NoSolutions:
					return Environment.NewLine + ProjectBrowser.TOOLTIP_CONFIGURATION_NO_SOLUTIONS;
				case ConfigurationStatus.NotVerified:
					return Environment.NewLine + ProjectBrowser.TOOLTIP_CONFIGURATION_NOT_VERIFIED;
				default:
					return String.Empty;
			}
		}

		/// <summary>
		/// Renames inside one undo step. Every early return still reaches EndUndoStep through
		/// finally. A failure logs an error and discards the step before it is ended.
		/// </summary>
		protected override void SetNodeText(object obj, string text)
		{
			Project.UndoContext.BeginUndoStep(ProjectBrowser.RENAME_OBJECT);
			ProjectObject prjObj;

			try
			{
				// Set new node text
				prjObj = obj as ProjectObject;
				// Returns before anything changes when the node is not a project object.
				if (prjObj == null)
					return; // Not an ProjectObject, or object is now longer valid

				// The comparison is ordinal, so a case-only change such as target_10 to Target_10
				// still goes through the rename.
				if (String.Compare(text, prjObj.Name, StringComparison.Ordinal) == 0)
					return; // Text has not changed

				string oldName = prjObj.Name;
				string newName = text;

				// Declarations, path procedures and targets must be owned by a task and must have
				// a valid RAPID name. Otherwise the rename stops, and only the invalid-name cases
				// log an error.
				if (prjObj is RsDataDeclaration || prjObj is RsPathProcedure || prjObj is RsTarget)
				{
					var task = prjObj.Parent as RsTask;
					if (task == null)
					{
						return;
					}
					if (!RapidLanguageUtils.IsValidRapidName(newName))
					{
						Logger.AddMessage(new LogMessage(String.Format(ProjectBrowser.NON_VALID_RAPID_NAME, newName), LogMessageSeverity.Error));
						return; // Name not valid, do not rename
					}
					// A rename that changes only letter case skips the task-scope uniqueness
					// check. Any other new name must be valid in the task's scope.
					if (!string.Equals(oldName, newName, StringComparison.OrdinalIgnoreCase) &&
						!task.IsValidRapidNameInTaskScope(newName))
					{
						Logger.AddMessage(new LogMessage(String.Format(ProjectBrowser.NON_VALID_RAPID_NAME_IN_TASK_SCOPE,
							newName, task.Name), LogMessageSeverity.Error));
						return;
					}
				}
				if (obj is RsTarget)
				{
					RsTarget target = obj as RsTarget;
					// Every target sharing this rob target gets the new name. Move instructions
					// are then updated while RobTarget.Name still holds the old name, and only
					// afterwards is the rob target itself renamed.
					foreach (var tgt in (target.Parent as RsTask).FindTargetsByRobTarget(target.RobTarget))
					{
						tgt.Name = newName;
					}
					NamingManager.UpdateAllMoveInstructions(target.RobTarget, newName);
					target.RobTarget.Name = newName;
				}
				else if (obj is RsWorkObject)
				{
					RsWorkObject wobj = obj as RsWorkObject;

					// Gets the cached frame node, creating it if needed, so that its stored name
					// matches the new work object name.
					SpecialNodeWobjObjectFrame objectFrameNode = GetSpecialNodeWobjObjectFrame(wobj);
					// The frame node text is rebuilt from the new work object name.
					objectFrameNode.Name = newName + ProjectBrowser.OF;		//modify the name of the ObjectFrame for the wobjs

					NamingManager.UpdateAllMoveInstructions(wobj, newName);
				}
				else if (obj is RsToolData)
				{
					NamingManager.UpdateAllMoveInstructions(obj as RsToolData, newName);
				}
				else if (obj is RsJointTarget)
				{
					NamingManager.UpdateAllMoveInstructions(obj as RsJointTarget, newName);
				}
				else if (obj is RsPathProcedure)
				{
					NamingManager.UpdateAllPathCalls(obj as RsPathProcedure, newName);
				}

				// The renamed object itself is updated last, after all references have been
				// rewritten.
				prjObj.Name = newName;
			}
			catch (Exception err)
			{
				Logger.AddMessage(new LogMessage(ProjectBrowser.RENAME_FAILED, LogMessageSeverity.Error));
				ApplicationLogger.LogException(err, false);
				// CancelUndoStep runs before finally calls EndUndoStep, so the partial rename is
				// discarded.
				Project.UndoContext.CancelUndoStep(CancelUndoStepType.Discard);
			}
			finally
			{
				Project.UndoContext.EndUndoStep();
			}
		}

		#region Special Nodes

		/// <summary>
		/// Gets the special node that represents the UCS
		/// </summary>
		protected override object GetUCSNode()
		{
			// If the station's UCS is a work object's object frame, the cached frame node is
			// returned. TryGetValue does not create a node, so the result is null when that frame
			// has never been shown. Any other UCS is left to the base class.
			RsWorkObject wobj = (_station.UCS != null ? _station.UCS.Parent : null) as RsWorkObject;
			if ((wobj != null) && (_station.UCS == wobj.ObjectFrame))
			{
				SpecialNodeWobjObjectFrame node = null;
				this._specialNodeWobjOFrame.TryGetValue(wobj, out node);
				return node;
			}
			return base.GetUCSNode();
		}





		/// <summary>
		/// Gets the Special Node Joint Target or an new instance, for the specified targets node
		/// </summary>
		internal SpecialNodeJointTargets GetSpecialNodeJointTargets(SpecialNodeTargets nodetargets)
		{
			// A null targets node yields null, which lets callers chain this with
			// GetSpecialNodeTargets(null).
			if (nodetargets == null) return null;

			SpecialNodeJointTargets node;
			if (!_specialNodeJointTargetsTable.TryGetValue(nodetargets, out node))      //  if you can not find the JointTargets node
			{
				node = new SpecialNodeJointTargets(nodetargets);                              //  then create a new node
				node.Name = ProjectBrowser.NODE_JOINT_TARGETS;
				_specialNodeJointTargetsTable.Add(nodetargets, node);           //  and store it in the hash-table
				return node;
			}
			return node;
		}

		/// <summary>
		/// Gets the default station elements node (for the station specified)
		/// </summary>
		internal SpecialNodeDefaultElements GetSpecialNodeDefaultElements(Station stn)
		{
			// Returning null for a null station is why callers check the node before invalidating
			// it.
			if (stn == null)
				return null;

			SpecialNodeDefaultElements node;
			// The node is created on first request, named from a resource string, and reused on
			// every later call.
			if (!_specialNodeDefaultElements.TryGetValue(stn, out node))
			{
				// Create new node if not found in hashtable
				node = new SpecialNodeDefaultElements(stn);
				node.Name = ProjectBrowser.NODE_STATION_ELEMENTS;
				_specialNodeDefaultElements.Add(stn, node);
			}
			return node;
		}


		/// <summary>
		/// Gets the special node Wobj ObjectFrame or an new instance, for the specified Wobj
		/// </summary>
		internal SpecialNodeWobjObjectFrame GetSpecialNodeWobjObjectFrame(RsWorkObject wobj)
		{
			// A null work object yields null. Otherwise the node is always found or created.
			if (wobj == null)
				return null;

			SpecialNodeWobjObjectFrame node;
			if (!_specialNodeWobjOFrame.TryGetValue(wobj, out node))              //  if you can not find the Wobj node
			{
				node = new SpecialNodeWobjObjectFrame(wobj);                  //  then create a new node
				// The name is fixed at creation. SetNodeText refreshes it on rename, and
				// GetNodeText rebuilds the shown text from the work object anyway.
				node.Name = wobj.Name + ProjectBrowser.OF;                 //  ... and insert "OF" in the end of the name
				_specialNodeWobjOFrame.Add(wobj, node);                     //  and store it in the hash-table
			}
			return node;
		}

		/// <summary>
		/// Gets the special node SpecialNodeTargets or an new instance, for the specified task
		/// </summary>
		internal SpecialNodeTargets GetSpecialNodeTargets(RsTask task)
		{
			// This getter and the two below follow the same pattern: null for a null task,
			// otherwise one node per task created on first use with its name taken from a resource
			// string.
			if (task == null)
				return null;

			SpecialNodeTargets node;
			if (!_specialNodeTargetsTable.TryGetValue(task, out node))                //  if you can not find the SpecialNodeTargets node
			{
				node = new SpecialNodeTargets(task);                            //  then create a new node
				node.Name = ProjectBrowser.NODE_WOBJS_TARGETS;
				_specialNodeTargetsTable.Add(task, node);                   //  and store it in the hash-table
			}
			return node;
		}

		/// <summary>
		/// Gets the special node SpecialNodePaths or an new instance, for the specified task
		/// </summary>
		internal SpecialNodePaths GetSpecialNodePaths(RsTask task)
		{
			if (task == null)
				return null;

			SpecialNodePaths node;
			if (!_specialNodePathsTable.TryGetValue(task, out node))                 //  if you can not find the SpecialNodePaths node
			{
				node = new SpecialNodePaths(task);                               //  then create a new node
				node.Name = ProjectBrowser.NODE_PATHS;
				_specialNodePathsTable.Add(task, node);                      //  and store it in the hash-table
			}
			return node;
		}

		/// <summary>
		/// Gets the special node SpecialNodeDataDeclarations or an new instance, for the specified task
		/// </summary>
		internal SpecialNodeDataDeclarations GetSpecialNodeDataDeclarations(RsTask task)
		{
			if (task == null)
				return null;

			SpecialNodeDataDeclarations node;
			if (!_specialNodeDataDeclarationsTable.TryGetValue(task, out node))                 //  if you can not find the SpecialNodeDataDeclarations node
			{
				node = new SpecialNodeDataDeclarations(task);                               //  then create a new node
				node.Name = ProjectBrowser.NODE_DATADECLARATIONS;
				_specialNodeDataDeclarationsTable.Add(task, node);                      //  and store it in the hash-table
			}
			return node;
		}
		#endregion


		/// <summary>
		/// Returns the external axis names for the specified task
		/// </summary>
		private string GetExternalAxisNames(RsTask task)
		{
			// Collects the distinct mechanisms of the task's general external axis and track
			// motion units, joined by ", ". For example, two track units on mechanism Track and
			// one axis on Pos give "Track, Pos". With no task or no such units the result is
			// empty.
			string externalAxes = string.Empty;
			if (task == null)
				return externalAxes;

			var mechUnits = RsIrc5Controller.FindMechanicalUnitsByTask(task);
			if (mechUnits.Length == 0)
				return externalAxes;

			ArrayList coll = new ArrayList(mechUnits.Length);
			foreach (var axis in mechUnits)
			{
				if ((axis.MechanicalUnitType == MechanicalUnitType.GeneralExternalAxis ||
					axis.MechanicalUnitType == MechanicalUnitType.TrackMotion)
					)
				{
					Mechanism mech = axis.Mechanism;
					// The ArrayList acts as a seen set, so a mechanism shared by several units is
					// listed once.
					if (mech != null && !coll.Contains(mech))
					{
						coll.Add(mech);
						if (externalAxes == string.Empty)
							externalAxes += string.Format("{0}", mech.Name);
						else
							externalAxes += string.Format(", {0}", mech.Name);
					}
				}
			}
			return externalAxes;
		}

		/// <summary>
		/// Returns the string representing that a WObj is attached to a specific Mec Unit
		/// </summary>
		private string GetAttachedToText(object obj)
		{
			// The first station attachment whose child is this object and whose parent is set
			// produces the attached-to text. Otherwise a robot-held work object gives the
			// carried-by text with its task's mechanism name, which may be empty. A work object
			// whose user frame is not programmed gives the moved-by text. In all other cases the
			// result is empty.
			Station stn = Station.ActiveStation;
			if (stn != null)
			{
				IEnumerator enumer = stn.Attachments.GetEnumerator();
				while (enumer.MoveNext())
					if (((Attachment)enumer.Current).AttachmentChild == obj && ((Attachment)enumer.Current).AttachmentParent != null)
					{
						Attachment at = (Attachment)enumer.Current;
						return string.Format(ProjectBrowser.TOOLTIP_ATTACHED_TO, at.AttachmentParent.Name);
					}

				//  Check for if the tooltip string is for a WObj which is held by the Device object
				if (obj is RsWorkObject)
				{
					RsWorkObject wobj = obj as RsWorkObject;
					if (wobj.RobotHold)
					{
						Mechanism mech = null;
						RsTask task = wobj.Parent as RsTask;
						if (task != null)
						{
							mech = task.Mechanism;
						}
						string deviceName = mech != null ? mech.Name : string.Empty;
						return string.Format(ProjectBrowser.TOOLTIP_CARRIED_BY, deviceName);
					}
					else
						if (!wobj.UserFrameProgrammed)
							return string.Format(ProjectBrowser.TOOLTIP_MOVED_BY, wobj.UserFrameMechanicalUnit);
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// Resolves the instruction description by instruction name through the owning task. A
		/// missing instruction, procedure, task or move description gives NotDefined.
		/// </summary>
		private MotionType GetMotionType(RsMoveInstruction moveInstr)
		{
			if (moveInstr == null)
				return MotionType.NotDefined;

			RsPathProcedure pathProc = moveInstr.Parent as RsPathProcedure;
			if (pathProc == null)
				return MotionType.NotDefined;

			RsTask task = pathProc.Parent as RsTask;
			if (task == null)
				return MotionType.NotDefined;

			RsMoveInstructionDescription moveInstrDesc = task.InstructionDescriptions[moveInstr.Name] as RsMoveInstructionDescription;
			if (moveInstrDesc == null)
				return MotionType.NotDefined;

			return moveInstrDesc.MotionType;
		}

		/// <summary>
		/// A move instruction gets a joint or circular icon, and every other motion type,
		/// NotDefined included, falls to the linear icon. A procedure or path call counts as a path
		/// only when the procedure contains at least one move instruction, and a path call whose
		/// procedure cannot be found uses the plain procedure icon.
		/// </summary>
		public override string GetNodeImageKey(object obj)
		{
			if (obj is RsMoveInstruction)
			{
				MotionType motionType = GetMotionType(obj as RsMoveInstruction);
				if (motionType == MotionType.Joint)
				{
					return "RsMoveInstructionJ";
				}
				else if (motionType == MotionType.Circular)
				{
					return "RsMoveInstructionC";
				}
				else
				{
					return "RsMoveInstructionL";
				}
			}
			else if (obj is RsPathProcedure)
			{
				RsPathProcedure pathProc = obj as RsPathProcedure;
				if (pathProc.Instructions.Any(i => i is RsMoveInstruction))
				{
					return "RsPathProcedure";
				}
				else
				{
					return "RapidProcedure";
				}
			}
			else if (obj is RsPathCallInstruction)
			{
				var pathCall = obj as RsPathCallInstruction;
				var pathProc = pathCall.FindPathProcedure();
				if (pathProc != null)
				{
					if (pathProc.Instructions.Any(i => i is RsMoveInstruction))
					{
						return "RsPathProcedure";
					}
				}
				return "RapidProcedure";
			}
			return base.GetNodeImageKey(obj);
		}


		/// <summary>
		/// Starts from the base overlay and ORs in flags. A controller that is not running gets
		/// Stopped. A target gets Error for NoSolutions or Warning for NotVerified. A path call
		/// always gets PathDependency.
		/// </summary>
		public override TreeImageOverlay GetNodeImageOverlay(object obj)
		{
			TreeImageOverlay imageOverlay = base.GetNodeImageOverlay(obj);
			if (obj is RsIrc5Controller)
			{
				if ((obj as RsIrc5Controller).SystemState != SystemState.Running)
				{
					imageOverlay |= TreeImageOverlay.Stopped;
				}
			}
			else if (obj is RsTarget)
			{
				RsTarget rstarget = obj as RsTarget;
				ConfigurationStatus status = GetConfigurationStatus(rstarget);

				if (status == ConfigurationStatus.NoSolutions)
				{
					imageOverlay |= TreeImageOverlay.Error;
				}
				if (status == ConfigurationStatus.NotVerified)
				{
					imageOverlay |= TreeImageOverlay.Warning;
				}
			}
			else if (obj is RsMoveInstruction)
			{
				RsMoveInstruction moveInstr = obj as RsMoveInstruction;
				// Parentless move instructions are skipped because GetConfigurationAndModuleStatus
				// reads the parent procedure and task before its try block.
				if (moveInstr.Parent != null)
				{
					bool diffModule;
					string argName;
					string wobjNotFound;
					ConfigurationStatus status = GetConfigurationAndModuleStatus(moveInstr, out diffModule, out argName, out wobjNotFound);

					// A missing work object excludes the other flags. Otherwise a different-module
					// argument is shown as an error just like NoSolutions.
					if (wobjNotFound != null)
					{
						imageOverlay |= TreeImageOverlay.WorkobjectNotFound;
					}
					else
					{
						if (status == ConfigurationStatus.NoSolutions || diffModule)
						{
							imageOverlay |= TreeImageOverlay.Error;
						}
						if (status == ConfigurationStatus.NotVerified)
						{
							imageOverlay |= TreeImageOverlay.Warning;
						}
					}
				}
			}
			else if (obj is RsPathCallInstruction)
			{
				imageOverlay |= TreeImageOverlay.PathDependency;
			}
			return imageOverlay;
		}

		/// <summary>
		/// A drag of more than one object is refused when any of them already has the target as its
		/// parent. A single object is not subject to this check.
		/// </summary>
		protected override DropTargetFeedback GetDropTargetFeedback(object target, object[] draggedObjects, bool copy)
		{
			//When we drag a set of instructions, we do not want to drop them back where they started
			//(then they will not move)
			if ((draggedObjects.Length > 1) && draggedObjects.Any((obj) => GetNodeParent(obj) == target))
			{
				return DropTargetFeedback.None;
			}

			//As base class method but we do not want to allow drag/copy
			//of correlated instructions
			if (ProjectObjectClipboardHandler.CanPaste(draggedObjects, target, copy, false))
			{
				// When pasting is allowed, dropping only instructions onto an instruction replaces
				// it. Every other allowed combination copies to the target.
				if (draggedObjects.All((obj) => obj is RsInstruction) &&
					target is RsInstruction)
				{
					return DropTargetFeedback.ReplaceExisting;
				}
				else
				{
					return DropTargetFeedback.CopyToTarget;
				}
			}
			return DropTargetFeedback.None;
		}

		/// <summary>
		/// Only a move, not a copy, that DragDropCreateMoveInstruction accepts takes the
		/// create-instruction route. Everything else goes through the base drop.
		/// </summary>
		protected override void Drop(object target, object[] draggedObjects, bool copy)
		{
			//A move operation may not result in instructions being dropped after move 
			//to a non MoveInstructionsNode node
			if (!copy && DragDropCreateMoveInstruction.CanCreateMoveInstruction(draggedObjects, target))
			{
				DragDropCreateMoveInstruction.DoCreateMoveInstruction(draggedObjects, target);
			}
			else
			{
				base.Drop(target, draggedObjects, copy);
			}
		}

		/// <summary>
		/// A frame node's text is rebuilt from its work object's name on each call, so it follows
		/// renames. A frame node without a work object parent falls through to the base class.
		/// </summary>
		protected override string GetNodeText(object obj)
		{
			if (obj is SpecialNodeWobjObjectFrame)
			{
				RsWorkObject wobj = (obj as SpecialNodeWobjObjectFrame).Parent as RsWorkObject;
				if (wobj != null)
				{
					return wobj.Name + ProjectBrowser.OF;
				}
			}
			else if (obj is RsIrc5Controller)
			{
				return VcUtils.GetSystemNameFromController(obj as RsIrc5Controller);
			}
			else if (obj is Station)
			{
				Station stn = (Station)obj;
				FileInfo fiStn = stn.FileInfo;
				string text = "";
				// An unsaved station shows a bracketed placeholder instead of a file name.
				if (fiStn == null)
				{
					return "[" + ProjectBrowser.UNSAVED_STATION + "]";
				}
				// The file name without its extension gets the read-only label in parentheses,
				// then "*" when the station is dirty. For example, file Cell, read-only and dirty,
				// shows "Cell (…)*".
				text = Path.GetFileNameWithoutExtension(fiStn.FullName);
				if (stn.ReadOnly)
				{
					text = text + " (" + Strings.ReadOnly + ")";
				}
				if (stn.IsDirty)
				{
					text = text + "*";
				}
				return text;
			}
			else if (obj is RsTask)
			{
				RsTask task = (RsTask)obj;
				if (task.Parent is Station)
				{
					// The station's default task shows a fixed label. Other tasks show their
					// mechanism name, or the task name when there is no mechanism.
					if (((Station)task.Parent).DefaultTask == task)
					{
						return ProjectBrowser.STATION_DEFAULT_TASK;
					}
					else
					{
						if (task.Mechanism != null)
							return task.Mechanism.Name;
						else
							return task.Name;
					}
				}
				else
				{
					return task.Name;    // shouldn't happen
				}
			}
			else if (obj is RsPathProcedure)
			{
				RsPathProcedure proc = (RsPathProcedure)obj;
				string text = proc.DisplayName;
				RsTask task = proc.Parent as RsTask;
				// The entry-point marker is added when the procedure name equals the task's entry
				// point exactly, using a case-sensitive == comparison.
				if (task != null && proc.Name == task.EntryPoint)
				{
					text += " " + ProjectBrowser.EntryPoint;
				}
				return text;
			}
			return base.GetNodeText(obj);
		}


		#region RobTarget Configuration


		/// <summary>
		/// A missing target or rob target counts as NotVerified, so it shows a warning overlay
		/// rather than no flag.
		/// </summary>
		private ConfigurationStatus GetConfigurationStatus(RsTarget target)
		{
			if (target == null)
				return ConfigurationStatus.NotVerified;

			RsRobTarget robtarget = target.RobTarget;
			if (robtarget == null)
				return ConfigurationStatus.NotVerified;

			return robtarget.ConfigurationStatus;
		}


		/// <summary>
		/// Returns the RobTarget configuration status for a specific move type and specific Robotarget
		/// </summary>
		private ConfigurationStatus GetConfigurationAndModuleStatus(RsMoveInstruction moveInstr, out bool wrongModule, out string argName, out string wobjNotFound)
		{
			wrongModule = false;
			wobjNotFound = null;
			argName = string.Empty;
			// These casts run before the try block, so the instruction must sit in a path
			// procedure owned by a task.
			RsPathProcedure proc = moveInstr.Parent as RsPathProcedure;
			RsTask task = proc.Parent as RsTask;

			ConfigurationStatus status = ConfigurationStatus.NotVerified;
			try
			{
				RsInstructionArgument toPointArg = moveInstr.GetToPointArgument();
				if (toPointArg != null)
				{
					argName = toPointArg.Value;
					RsDataDeclaration argumentDeclaration = task.FindDataDeclarationFromModuleScope(argName, proc.ModuleName);
					if (argumentDeclaration != null)
					{
						RsRobTarget robTargetArgument = argumentDeclaration as RsRobTarget;
						if (robTargetArgument != null)
							status = robTargetArgument.ConfigurationStatus;
					}
					else
					{
						wrongModule = true;
					}
				}
				else
				{
					RsInstructionArgument jointPosArg = moveInstr.GetToJointPosArgument();
					if (jointPosArg != null)
					{
						argName = jointPosArg.Value;
						status = ConfigurationStatus.Verified;
						if (task.FindDataDeclarationFromModuleScope(argName, proc.ModuleName) == null)
						{
							wrongModule = true;
						}
					}
				}
				RsInstructionArgument wobjArg = moveInstr.GetWObjArgument();
				if (wobjArg != null && !string.IsNullOrEmpty(wobjArg.Value) && task.FindDataDeclarationFromModuleScope(wobjArg.Value, proc.ModuleName) == null)
				{
					wobjNotFound = wobjArg.Value;
				}
			}
			catch (Exception error)
			{
				// Exceptions are logged and the outputs keep whatever values were set before the
				// failure.
				ApplicationLogger.LogException(error);
			}
			return status;
		}
		#endregion


	}





}
