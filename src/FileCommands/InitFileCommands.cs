/*
 * Registers the open and close station command handlers, then, only when the configured feature
 * level is Full, runs further initialization through a licensing runtime call, swallowing any
 * exception it throws.
 */
using System;

namespace ValleTia.FileCommands
{
  public class InitFileCommands
  {
    public static void Initialize()
    {
      OpenStationCommandHandler.Register();
      CloseStationCommandHandler.Register();
      if (ValleTia.GUISupport.AppConfiguration.FeatureLevel != ValleTia.GUISupport.FeatureLevel.Full)
        return;
      try
      {
        InitFileCommands.InitializeFull();
      }
      catch
      {
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void InitializeFull()
    {
      Microsoft.Licensing.SLMRuntime.ExecuteMethod((object) null, "A3F7D72F88D947FDADC28741C4D83976", "", new object[0], (Type[]) null, (Type[]) null);
    }
  }
}
