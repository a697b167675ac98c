using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.PlugIns;
using UserScript;

///<summary>
///<para>Every RhinoCommon .rhp assembly must have one and only one PlugIn-derived</para>
///<para>class. DO NOT create instances of this class yourself. It is the</para>
///<para>responsibility of Rhino to create an instance of this class.</para>
///</summary>
public class CompilerPlugin : PlugIn
{
  /// <summary>
  /// Only load the library scripts once
  /// </summary>
  private static bool librariesLoaded = false;

  /// <summary>
  /// Called at the start of every command so the shared library script runs before any command
  /// script.
  /// </summary>
  internal static void LoadLibraries()
  {
    if( librariesLoaded )
      return;
    // Set before loading, so a failed load is never retried.
    librariesLoaded = true;

    Library_byRhinoGadgetFunctions.LoadLibrary();
  }

  protected override LoadReturnCode OnLoad(ref string errorMessage)
  {
    LoadReturnCode rc = base.OnLoad(ref errorMessage);
    string log = string.Empty;
    if (!string.IsNullOrWhiteSpace(log))
      RhinoApp.WriteLine(log);
    return rc;
  }
}
