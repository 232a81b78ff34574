/*
 * Supplies the children of the graphics tree: the station alone at the root, and under the station
 * its markups, viewpoints (cameras), lights, clip planes, particle systems and point clouds. Each
 * group goes through AddVisibleChildren with a resource label, and any other node has no children
 * here.
 */
using ABB.Robotics.RobotStudio.Stations;
using RobotStudio.API.Internal;
using System;
using System.Collections.Generic;
using ABB.Robotics.RobotStudio.Stations.Forms;
using Res = ValleTia.StationManagement.Resources;

namespace ValleTia.ProjectBrowser
{
  class GraphicTreeModel : StationTreeModel
  {
    public GraphicTreeModel(Station stn) : base(stn) { }


    protected override IEnumerable<Object> GetNodeChildren(Object parent)
    {
      // A null parent is the tree root, which holds only the station field inherited from the base
      // model.
      if (parent == null)
        return new Object[] { _station };
      else if (parent is Station )
      {
        var stn = (Station)parent;
        var list = new List<Object>();

        AddVisibleChildren(list, stn.Markups, Res.Markups);

        AddVisibleChildren(list, stn.Cameras, Res.Viewpoints);
        // Lights are listed only when the graphics control reports support for advanced lighting.
        if (GraphicControl.Capabilities.SupportsAdvancedLighting)
        {
          AddVisibleChildren(list, stn.Lights, Res.Lights);
        }
        AddVisibleChildren(list, stn.ClipPlanes, Res.ClipPlanes);
        AddVisibleChildren(list, stn.ParticleSystems, Res.ParticleSystems);
        AddVisibleChildren(list, stn.PointClouds, Res.PointClouds);

        return list.ToArray();
      }

      return new List<Object>();
    }

    protected override String GetNodeText(Object obj)
    {
      return base.GetNodeText(obj);
    }
  }
}
