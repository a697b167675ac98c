using System;
using System.IO;
using System.Text.RegularExpressions;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Xunit;

/// <summary>
/// Loads CompilerPlugin.rhp and runs its commands by name, as Rhino does. The tree ships the
/// ScriptCode resources empty, so every command takes its missing-script path.
/// </summary>
public class CommandTests
{
  static readonly RhinoDoc m_doc = LoadPlugIn();

  static RhinoDoc LoadPlugIn()
  {
    Guid id;
    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompilerPlugin.rhp");
    Assert.Equal(LoadPlugInResult.Success, PlugIn.LoadPlugIn(path, out id));
    return RhinoDoc.CreateHeadless(null);
  }

  /// <summary>
  /// Runs the command and returns what it wrote to the command history.
  /// </summary>
  static string Run(string name, out Result result)
  {
    int start = RhinoApp.CommandHistoryWindowText.Length;
    result = RhinoApp.ExecuteCommand(m_doc, name);
    return RhinoApp.CommandHistoryWindowText.Substring(start);
  }

  [Theory]
  [InlineData("PipeSmooth")]
  [InlineData("Rotate3DIntersect")]
  [InlineData("SetPtLinear")]
  [InlineData("SetPtLinear3D")]
  [InlineData("SlideBackward")]
  [InlineData("SlideForward")]
  [InlineData("SubLayersByGroup")]
  [InlineData("SymmetricDiagonalSrf")]
  [InlineData("UnrollCrv")]
  [InlineData("UntrimAllP")]
  [InlineData("WorksessionMerge")]
  [InlineData("AlignPointsFitPlane")]
  [InlineData("BooleanDifferenceMulti")]
  [InlineData("BooleanUnionMulti")]
  [InlineData("CirclesAlong2Crvs")]
  [InlineData("Copy2Pts")]
  [InlineData("ExportEachLayer")]
  [InlineData("ExtendExtrusions")]
  [InlineData("ExtractJoinedRenderMeshByGroup")]
  [InlineData("Farthest2PtsInCrv")]
  [InlineData("FitCrvLength")]
  [InlineData("FullRoundCrv")]
  [InlineData("GradientObjectColor")]
  [InlineData("ImportFilesInFolder")]
  public void RunScriptCommandWithoutItsScriptFailsOnEveryRun(string name)
  {
    for (int run = 0; run < 2; run++)
    {
      Result result;
      string written = Run(name, out result);
      Assert.Equal(Result.Failure, result);
      Assert.Contains("The script code for " + name + " could not be retrieved from the plugin resources.", written);
    }
  }

  [Theory]
  [InlineData("AddLayouts")]
  [InlineData("ArrowsByCrvs")]
  [InlineData("BackgroundColor")]
  public void PythonCommandWithoutItsScriptFailsInDecryptString(string name)
  {
    Result result;
    string written = Run(name, out result);
    Assert.Equal(Result.Failure, result);
    Assert.Contains(typeof(ArgumentNullException).FullName, written);
  }

  [Fact]
  public void MissingLibraryIsReportedOnceForTheWholeSession()
  {
    Result result;
    Run("PipeSmooth", out result);
    Run("AddLayouts", out result);
    string library = "The library code for byRhinoGadgetFunctions could not be retrieved from the plugin resources.";
    Assert.Single(Regex.Matches(RhinoApp.CommandHistoryWindowText, Regex.Escape(library)));
  }
}
