/*
 * Wires the tag commands and tag menus to the active station. Three buttons share
 * OnUpdateCommandUI and OnExecuteCommand, which branch on the command id. Two button groups build
 * their item lists on display. One group adds selected objects to a tag or removes them, and the
 * other toggles tag visibility. Register must run first, since it attaches every handler and loads
 * the image that marks partly tagged selections.
 */
using System.Drawing;
using System.Linq;
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Environment;
using ABB.Robotics.RobotStudio.Stations;
using ValleTia.GUISupport;
using ValleTia.ProjectBrowser;
using ValleTia.StationLogic;

namespace ValleTia.StationManagement
{
	internal static class TagCommands
	{
		static Image _indeterminateImage;

		/// <summary>
		/// Sets the indeterminate image used by tagListGroup_DisplayCommandGroup.
		/// </summary>
		public static void Register()
		{
			RegisterCommand("CreateTag");
			RegisterCommand("CreateTagCtx");
			RegisterCommand("RemoveFromTag");

			CommandBarButtonGroup tagListGroup = CommandBarButtonGroup.FromID("TagsList");
			tagListGroup.ExecuteCommand += tagListGroup_ExecuteCommand;
			tagListGroup.DisplayCommandGroup += tagListGroup_DisplayCommandGroup;

			CommandBarButtonGroup tagVisibilityGroup = CommandBarButtonGroup.FromID("TagVisibilityList");
			tagVisibilityGroup.ExecuteCommand += tagVisibilityGroup_ExecuteCommand;
			tagVisibilityGroup.DisplayCommandGroup += tagVisibilityGroup_DisplayCommandGroup;

			_indeterminateImage = Images.Indeterminate;
		}

		static bool OnUpdateCommandUI(UpdateCommandUIEventArgs e)
		{
			switch (e.Id)
			{
				case "CreateTagCtx":
					// Enabled only when every selected object can be tagged.
					if (Project.ActiveProject is Station)
						return System.Linq.Enumerable.All(Selection.SelectedObjects, ValleTia.ProjectBrowser.TagTreeModel.CanTag);
					return false;

				case "CreateTag":
					return Project.ActiveProject is Station;

				case "RemoveFromTag":
					Window tagWindow = UIEnvironment.Windows["TagBrowser"];
					TagBrowser tb = tagWindow == null ? null : tagWindow.Control as TagBrowser;
					// Enabled only when the TagBrowser window exists and reports removable items.
					return tb == null ? false : tb.CanRemoveSelectedItems();
			}
			return false;
		}

		static void OnExecuteCommand(ExecuteCommandEventArgs e)
		{
			Station station = Station.ActiveStation;
			switch (e.Id)
			{
				case "CreateTagCtx":
				case "CreateTag":
					ProjectObjectTag t = new ProjectObjectTag();
					// The unique name comes from NamingManager so it doesn't collide with existing
					// tags in the station.
					t.Name = NamingManager.GetUniqueNameForType(typeof(ProjectObjectTag), station);
					station.Tags.Add(t);
					Window.ActiveWindow = UIEnvironment.Windows["TagBrowser"];

					// The context variant puts the current selection into the new tag. The plain
					// variant instead selects the tag itself.
					if (e.Id == "CreateTagCtx")
					{
						t.AddObjects(Selection.SelectedObjects.OfType<ProjectObject>());
					}
					else
					{
						Selection.SelectedObjects.Clear();
						Selection.SelectedObjects.Add(t);
					}
					break;

				case "RemoveFromTag":
					TagBrowser tb = UIEnvironment.Windows["TagBrowser"]?.Control as TagBrowser;
					if (tb != null)
						tb.RemoveSelectedItems();
					break;
			}
		}

		static void tagVisibilityGroup_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
		{
			Station station = Station.ActiveStation;
			if (station == null)
				return;

			foreach (ProjectObjectTag t in station.Tags)
			{
				e.AddItem(t.Name, t, t.Visible);
			}
		}

		static void tagVisibilityGroup_ExecuteCommand(object sender, CommandGroupExecuteCommandEventArgs e)
		{
			ProjectObjectTag t = e.Tag as ProjectObjectTag;
			t.Visible = !t.Visible;
		}

		static void tagListGroup_DisplayCommandGroup(object sender, DisplayCommandGroupEventArgs e)
		{
			Station station = Station.ActiveStation;
			if (station == null)
				return;

			ProjectObject[] objects = Selection.SelectedObjects.OfType<ProjectObject>().ToArray();
			// If any selected object cannot be tagged, the menu stays empty. With nothing
			// selected, every tag is listed unchecked.
			if (!objects.All(ValleTia.ProjectBrowser.TagTreeModel.CanTag))
				return;

			foreach (ProjectObjectTag t in station.Tags.OrderBy(t => t.Name))
			{
				bool any = objects.Any(t.ContainsObject);
				bool all = any && objects.All(t.ContainsObject);
				// Example with three selected objects: if the tag holds one, any is true and all
				// is false, so it shows the indeterminate image unchecked. If it holds all three,
				// it shows checked with no image. If it holds none, it shows unchecked with no
				// image.
				e.AddItem(t.Name, t, any != all ? _indeterminateImage : null, all);
			}
		}

		static void tagListGroup_ExecuteCommand(object sender, CommandGroupExecuteCommandEventArgs e)
		{
			ProjectObjectTag tag = (ProjectObjectTag)e.Tag;
			ProjectObject[] objects = Selection.SelectedObjects.OfType<ProjectObject>().ToArray();
			// Decides the direction of the toggle. If all selected objects are already in the tag,
			// all are removed. Otherwise only the missing ones are added, so with two of three
			// present the third is added.
			bool hasAll = objects.All(po => tag.ContainsObject(po));

			try
			{
				// All changes form one undo step named after the tag. The finally block closes the
				// step even if an add or remove throws.
				Project.UndoContext.BeginUndoStep(tag.Name);
				foreach (ProjectObject po in objects)
				{
					// either add it to the tag or remove it (if all objects are in the tag already)
					bool hasItem = tag.ContainsObject(po);
					if (!hasAll && !hasItem)
					{
						tag.AddObject(po);
					}
					else if (hasAll)
					{
						tag.RemoveObject(po);
					}
				}
			}
			finally
			{
				Project.UndoContext.EndUndoStep();
			}

		}

		static void RegisterCommand(string id)
		{
			CommandBarButton btn = CommandBarButton.FromID(id);
			// Ids with no matching button are skipped without error.
			if (btn != null)
			{
				btn.UpdateCommandUI += delegate (object s, UpdateCommandUIEventArgs e)
				{
					e.Enabled = OnUpdateCommandUI(e);
				};
				btn.ExecuteCommand += delegate (object s, ExecuteCommandEventArgs e)
				{
					OnExecuteCommand(e);
				};
			}
		}
	}
}
