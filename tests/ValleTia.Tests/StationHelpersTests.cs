/*
 * Exercises the browser helpers that need no WPF: renaming RAPID data, moving a target to another
 * work object, dropping targets onto a path, attaching components, and the special nodes' children
 * and drops. Each test gets a fresh station with one controller and one task. The task holds two
 * work objects, two robtargets whose targets both sit in wobj1, and a path Path_10 with MoveL to
 * p10 and p20. A main procedure calls Path_10. The constructor makes that station the active
 * project and Dispose clears it, since the host keeps it in a static shared by all tests.
 */
using System;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.AttachmentManager;
using ValleTia.ElementCommands;
using ValleTia.SpecialNodes;
using ValleTia.StationLogic;
using Xunit;

namespace ValleTia.Tests
{
    /// <summary>
    /// The browsers' own non-WPF helpers: RAPID reference updates, drag-drop of targets, attaching
    /// and the special nodes' children and drops.
    /// </summary>
    public class StationHelpersTests : IDisposable
    {
        readonly Station _station = new Station { Name = "HelperCell" };
        readonly RsTask _task = new RsTask { Name = "T_ROB1" };
        readonly RsWorkObject _wobj1 = new RsWorkObject { Name = "wobj1" };
        readonly RsWorkObject _wobj2 = new RsWorkObject { Name = "wobj2" };
        readonly RsRobTarget _p10 = new RsRobTarget { Name = "p10" };
        readonly RsRobTarget _p20 = new RsRobTarget { Name = "p20" };
        /// <summary>
        /// These are set in the constructor because each target needs the wobj1 and robtarget
        /// fields above. Both targets start in wobj1.
        /// </summary>
        readonly RsTarget _t10;
        readonly RsTarget _t20;
        readonly RsPathProcedure _path = new RsPathProcedure { Name = "Path_10" };
        readonly RsPathProcedure _main = new RsPathProcedure { Name = "main" };

        public StationHelpersTests()
        {
            // Only the first call starts the host program; later calls return the window it
            // already made.
            TestHost.Start();
            var controller = new RsIrc5Controller { Name = "Sys" };
            _station.Irc5Controllers.Add(controller);
            controller.Tasks.Add(_task);
            foreach (RsDataDeclaration data in new RsDataDeclaration[] { _wobj1, _wobj2, _p10, _p20 })
                _task.DataDeclarations.Add(data);
            _t10 = new RsTarget(_wobj1, _p10);
            _t20 = new RsTarget(_wobj1, _p20);
            _task.Targets.Add(_t10);
            _task.Targets.Add(_t20);
            _path.Instructions.Add(Move("p10", "wobj1"));
            _path.Instructions.Add(Move("p20", "wobj1"));
            _task.PathProcedures.Add(_path);
            _main.Instructions.Add(new RsPathCallInstruction("Path_10"));
            _task.PathProcedures.Add(_main);
            Project.ActiveProject = _station;
        }

        public void Dispose()
        {
            Project.ActiveProject = null;
        }

        /// <summary>
        /// Builds a MoveL with the three arguments the assertions read by name: ToPoint, Tool and
        /// WObj.
        /// </summary>
        static RsMoveInstruction Move(string point, string wobj)
        {
            var move = new RsMoveInstruction("MoveL");
            move.InstructionArguments.Add("ToPoint", point);
            move.InstructionArguments.Add("Tool", "tool0");
            move.InstructionArguments.Add("WObj", wobj);
            return move;
        }

        /// <summary>
        /// Reads only instructions of _path, by their position in it.
        /// </summary>
        string Arg(int index, string name)
        {
            return _path.Instructions[index].InstructionArguments[name].Value;
        }

        [Fact]
        public void RenameUpdatesMoveInstructionsAndPathCalls()
        {
            // Only the instruction whose ToPoint was p10 is renamed; the p20 move keeps its point.
            NamingManager.UpdateAllMoveInstructions(_p10, "pHome");
            Assert.Equal("pHome", Arg(0, "ToPoint"));
            Assert.Equal("p20", Arg(1, "ToPoint"));

            NamingManager.UpdateAllMoveInstructions(_wobj1, "wobjTable");
            Assert.Equal("wobjTable", Arg(0, "WObj"));
            Assert.Equal("wobjTable", Arg(1, "WObj"));

            // The rename reaches the call in main, which names the procedure only as a string.
            NamingManager.UpdateAllPathCalls(_path, "Path_Pick");
            Assert.Equal("Path_Pick", ((RsPathCallInstruction)_main.Instructions[0]).ProcedureName);

            // The search text is "P20", but the test expects the p20 move to be found, so the
            // match ignores case. It yields that single instruction.
            var found = new FindInstructionsByArgumentValueHelper().GetInstructions(_task, "P20").ToArray();
            Assert.Equal(new[] { _path.Instructions[1] }, found);
        }

        [Fact]
        public void WorkObjectChangeUpdatesOnlyThatTargetsInstructions()
        {
            // The target is moved first. The helper is then told the robtarget and the old and new
            // work object names, and it rewrites only moves to p10 whose WObj equals the old name.
            _t10.WorkObject = _wobj2;
            NamingManager.UpdateAllMoveInstructionsWobjChanged(_task, _p10, "wobj1", "wobj2");
            Assert.Equal("wobj2", Arg(0, "WObj"));
            Assert.Equal("wobj1", Arg(1, "WObj"));

            // Instructions to the target that use another work object stay as they are.
            _path.Instructions.Add(Move("p10", "wobj0"));
            // Moves back from wobj2 to wobj1. The added p10 move with wobj0 does not match the old
            // name, so it stays as it is.
            NamingManager.UpdateAllMoveInstructionsWobjChanged(_task, _p10, "wobj2", "wobj1");
            Assert.Equal("wobj1", Arg(0, "WObj"));
            Assert.Equal("wobj0", Arg(2, "WObj"));
        }

        [Fact]
        public void DropCreatesAMoveInstructionPerTargetAfterTheAnchor()
        {
            var joint = new RsJointTarget { Name = "jHome" };
            _task.DataDeclarations.Add(joint);
            // Dragged in this order, the items are inserted after the anchor at index 0 in the
            // same order: p20 at index 1, MoveAbsJ jHome at 2 and p10 at 3. The original p20 move
            // shifts to index 4, giving 5 instructions.
            object[] dragged = { _t20, joint, _t10 };
            RsInstruction anchor = _path.Instructions[0];

            Assert.True(DragDropCreateMoveInstruction.CanCreateMoveInstruction(dragged, anchor));
            DragDropCreateMoveInstruction.DoCreateMoveInstruction(dragged, anchor);
            Assert.Equal(5, _path.Instructions.Count);
            Assert.Equal("p20", Arg(1, "ToPoint"));
            Assert.Equal("MoveAbsJ", _path.Instructions[2].Name);
            Assert.Equal("jHome", Arg(2, "ToJointPos"));
            Assert.Equal("p10", Arg(3, "ToPoint"));
            Assert.Equal("wobj1", Arg(3, "WObj"));

            // One undo removes all three new moves, so the whole drop is a single undo step.
            Assert.True(Project.UndoContext.Undo());
            Assert.Equal(2, _path.Instructions.Count);

            // Targets of another task, and other objects, are refused.
            var otherTask = new RsTask { Name = "T_ROB2" };
            ((RsIrc5Controller)_task.Parent).Tasks.Add(otherTask);
            // This target uses the same work object and robtarget, but it belongs to T_ROB2, and
            // that alone gets it refused.
            var foreign = new RsTarget(_wobj1, _p10);
            otherTask.Targets.Add(foreign);
            Assert.False(DragDropCreateMoveInstruction.CanCreateMoveInstruction(new object[] { foreign }, _path));
            Assert.False(DragDropCreateMoveInstruction.CanCreateMoveInstruction(new object[] { _wobj1 }, _path));
        }

        [Fact]
        public void AttachRefusesACycleAndReplacesTheOldParent()
        {
            var robot = new Mechanism { Name = "Robot" };
            var gripper = new Part { Name = "Gripper" };
            var table = new Part { Name = "Table" };
            _station.GraphicComponents.Add(robot);
            _station.GraphicComponents.Add(gripper);
            _station.GraphicComponents.Add(table);

            AttachHandler.DoAttach(new object[] { gripper }, robot, false);
            Assert.Same(robot, AttachmentSupport.GetAttachment(gripper).AttachmentParent);

            // The gripper already hangs on the robot, so attaching the robot to the gripper would
            // close a cycle. It is refused, and DoAttach then leaves the robot unattached.
            Assert.False(AttachHandler.CanAttach(robot, gripper));
            AttachHandler.DoAttach(new object[] { robot }, gripper, false);
            Assert.Null(AttachmentSupport.GetAttachment(robot));
            Assert.False(AttachHandler.CanAttach(gripper, gripper));

            // Attaching to a new parent replaces the old attachment instead of adding a second
            // one.
            AttachHandler.DoAttach(new object[] { gripper }, table, false);
            Assert.Single(_station.Attachments);
            Assert.Same(table, AttachmentSupport.GetAttachment(gripper).AttachmentParent);
            Assert.Equal(new object[] { gripper }, AttachmentSupport.GetFirstLevelAttachments(table));
        }

        [Fact]
        public void SpecialNodesListTheirChildrenAndTakeDrops()
        {
            var targets = new SpecialNodeTargets(_task);
            // The targets node lists the task's work objects in declaration order. The joint
            // targets node has no children because the fixture declares no joint targets.
            Assert.Equal(new object[] { _wobj1, _wobj2 }, targets.GetNodeChildren());
            Assert.Empty(new SpecialNodeJointTargets(targets).GetNodeChildren());
            Assert.Equal(new object[] { _t10, _t20 }, new SpecialNodeWobjObjectFrame(_wobj1).GetNodeChildren());
            // wobj2 holds no target, because the work object change only happens in another test.
            Assert.False(new SpecialNodeWobjObjectFrame(_wobj2).HasNodeChildren());

            var a = new Part { Name = "A" };
            var b = new Part { Name = "B" };
            _station.GraphicComponents.Add(a);
            _station.GraphicComponents.Add(b);
            var set = new CollisionSet { Name = "Set" };
            _station.CollisionSets.Add(set);
            var groupA = new SpecialNodeCollisionObjects(set, CollisionSetObjectType.A);
            Assert.False(groupA.HasNodeChildren());
            // Dropping on the A node fills the set's FirstGroup and leaves SecondGroup empty.
            Assert.True(groupA.DropObjects(new object[] { a, b }, false));
            Assert.Equal(new[] { a, b }, set.FirstGroup);
            Assert.Empty(set.SecondGroup);
            // A part already in the group cannot be dropped again.
            Assert.False(groupA.CanDrop(new object[] { a }, false));
            Assert.Equal(2, groupA.GetNodeChildren().Length);
        }
    }
}
