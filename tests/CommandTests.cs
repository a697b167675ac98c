/*
 * Runs the plug-in's commands in a headless document and checks their failure results and the
 * messages they write to the command history. A static field loads the plug-in once and creates
 * the document that every test shares. Run returns only the history text added by one command,
 * because it records the history length before the call. Tests cover commands with no script
 * resource, satellite resources whose script fails to decode under a switched UI culture, a group
 * that fails with ArgumentNullException, and a library message reported once per session.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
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
  /// <summary>
  /// The static initializer runs before any test uses m_doc, so the plug-in loads only once. If the
  /// load assertion throws, the type initializer fails and every test in the class fails with it.
  /// </summary>
  static readonly RhinoDoc m_doc = LoadPlugIn();

  static RhinoDoc LoadPlugIn()
  {
    Guid id;
    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CompilerPlugin.rhp");
    // Only the Success result is checked. The returned plug-in id is never used.
    Assert.Equal(LoadPlugInResult.Success, PlugIn.LoadPlugIn(path, out id));
    return RhinoDoc.CreateHeadless(null);
  }

  /// <summary>
  /// Runs the command and returns what it wrote to the command history.
  /// </summary>
  static string Run(string name, out Result result)
  {
    // The history builds up across all tests, so the substring taken after this start offset holds
    // just this command's output, as long as the history is not trimmed during the command.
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
    // Running twice checks that the second attempt fails with the same message as the first, not a
    // different outcome.
    for (int run = 0; run < 2; run++)
    {
      Result result;
      string written = Run(name, out result);
      Assert.Equal(Result.Failure, result);
      Assert.Contains("The script code for " + name + " could not be retrieved from the plugin resources.", written);
    }
  }

  /// <summary>
  /// Writes a satellite assembly beside the .rhp whose ScriptCode resources, for the culture
  /// given, hold a script for name that is not base64 and so does not decrypt.
  /// </summary>
  static void WriteUndecryptableScript(string cultureName, string name)
  {
    string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, cultureName);
    Directory.CreateDirectory(dir);
    AssemblyName assemblyName = new AssemblyName("CompilerPlugin.resources");
    assemblyName.CultureInfo = new CultureInfo(cultureName);
    // Saving into the culture-named subfolder beside the .rhp puts the satellite where the
    // resource manager looks for that culture, for example fr/CompilerPlugin.resources.dll.
    AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Save, dir);
    ModuleBuilder module = assembly.DefineDynamicModule("CompilerPlugin.resources.dll", "CompilerPlugin.resources.dll");
    // The name ScriptCode.<culture>.resources, such as ScriptCode.de.resources, is the ScriptCode
    // base name with the culture suffix, which is what a culture-specific lookup expects.
    IResourceWriter writer = module.DefineResource("ScriptCode." + cultureName + ".resources", "", ResourceAttributes.Public);
    writer.AddResource(name, "not a script");
    assembly.Save("CompilerPlugin.resources.dll");
  }

  // A satellite stays loaded once read, so each case writes its own culture.
  [Theory]
  [InlineData("fr", "PipeSmooth")]
  [InlineData("de", "AlignPointsFitPlane")]
  public void RunScriptCommandWhoseScriptDoesNotDecryptFailsOnEveryRun(string cultureName, string name)
  {
    WriteUndecryptableScript(cultureName, name);
    CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
    // Switching the UI culture makes resource lookups prefer the satellite just written. The
    // finally block restores the old culture so later tests are not affected.
    Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureName);
    try
    {
      for (int run = 0; run < 2; run++)
      {
        Result result;
        string written = Run(name, out result);
        Assert.Equal(Result.Failure, result);
        // The check matches the exception's full type name, System.FormatException, anywhere in
        // this run's output rather than a fixed message.
        Assert.Contains(typeof(FormatException).FullName, written);
      }
    }
    finally
    {
      Thread.CurrentThread.CurrentUICulture = culture;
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
    // These commands fail with ArgumentNullException instead of the missing-script message, and
    // each is run only once.
    Assert.Contains(typeof(ArgumentNullException).FullName, written);
  }

  [Fact]
  public void MissingLibraryIsReportedOnceForTheWholeSession()
  {
    Result result;
    Run("PipeSmooth", out result);
    Run("AddLayouts", out result);
    string library = "The library code for byRhinoGadgetFunctions could not be retrieved from the plugin resources.";
    // The whole history is searched, so runs from earlier tests count too. Assert.Single then
    // requires exactly one occurrence no matter how many commands have run before.
    Assert.Single(Regex.Matches(RhinoApp.CommandHistoryWindowText, Regex.Escape(library)));
  }
}
